/*
 * Holds only one serialized GameObject reference and defines no behaviour.
 */
using UnityEngine;

public class TorradorGvrManager : MonoBehaviour {
    [SerializeField]
    private GameObject cardboardModeChoiceGameObject;
}
