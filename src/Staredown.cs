using UnityEngine;

/// <summary>
/// Gaze selection; SetActive turns it on or off together with its reticle.
/// </summary>
public class Staredown : MonoBehaviour {
    [SerializeField]
    private GameObject reticle;

    public void SetActive (bool active) {
        enabled = active;
        if (reticle != null) {
            reticle.SetActive(active);
        }
    }
}
