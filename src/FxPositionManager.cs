using UnityEngine;

public class FxPositionManager : MonoBehaviour {
    [SerializeField]
    private Transform spiral;

    /// <summary>
    /// Parents the spiral to the main camera, so it follows the head from now on.
    /// </summary>
    public void LockSpiralToHead () {
        Camera head = Camera.main;
        if (head == null || spiral == null) {
            Debug.LogWarning("no main camera or spiral to lock to the head");
            return;
        }

        spiral.SetParent(head.transform);
    }
}
