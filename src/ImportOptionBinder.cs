using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Shows one ImportOptionsManager.ImportOption: its description and button texts, and a button
/// that invokes the option's event.
/// </summary>
public class ImportOptionBinder : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private TextMeshProUGUI buttonText;
    [SerializeField]
    private Button button;

    private UnityAction buttonAction;

    public void SetOption (ImportOptionsManager.ImportOption option) {
        descriptionText.text = option.Description;
        buttonText.text = option.ButtonText;

        // Only the latest option's event is invoked, so a binder set twice never fires both.
        if (buttonAction != null) {
            button.onClick.RemoveListener(buttonAction);
        }
        UnityEvent buttonEvent = option.ButtonEvent;
        buttonAction = () => {
            if (buttonEvent != null) {
                buttonEvent.Invoke();
            }
        };
        button.onClick.AddListener(buttonAction);
    }
}
