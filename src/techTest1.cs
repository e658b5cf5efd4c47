/*
 * Locks the spiral effect to the head when enabled.
 */
using UnityEngine;

public class techTest1 : MonoBehaviour
{
    private void OnEnable()
    {
        GetComponent<FxPositionManager>().LockSpiralToHead();
    }
}
