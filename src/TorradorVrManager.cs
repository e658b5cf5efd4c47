using UnityEngine;

/// <summary>
/// Shows or hides the VR controller objects and puts the quality level back to its default.
/// </summary>
public class TorradorVrManager : MonoBehaviour {
    [SerializeField]
    private GameObject[] controllers = new GameObject[0];
    // "Ultra", the highest of Unity's six default quality levels.
    [SerializeField]
    private int defaultQualityLevel = 5;

    public void ShowControllers (bool show) {
        foreach (GameObject controller in controllers) {
            if (controller != null) {
                controller.SetActive(show);
            }
        }
    }

    public void resetQuality () {
        QualitySettings.SetQualityLevel(defaultQualityLevel);
    }
}
