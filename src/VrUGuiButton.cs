using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that can be disabled; IsDisabled sets the Button on the same object not interactable.
/// </summary>
[RequireComponent(typeof(Button))]
public class VrUGuiButton : MonoBehaviour {
    private bool isDisabled;

    public bool IsDisabled {
        get { return isDisabled; }
        set {
            isDisabled = value;
            Button button = GetComponent<Button>();
            if (button != null) {
                button.interactable = !value;
            }
        }
    }
}
