using UnityEngine;

/// <summary>
/// Marks where a content scene wants the camera; SetupCamera moves the main camera there.
/// </summary>
public class TorradorCameraConfig : MonoBehaviour {
    public void SetupCamera () {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) {
            Debug.LogWarning("no main camera to set up");
            return;
        }

        mainCamera.transform.position = transform.position;
        mainCamera.transform.rotation = transform.rotation;
    }
}
