/*
 * Writes the product name and version into the label once at start, for example "X (v1.2)".
 */
using TMPro;
using UnityEngine;

public class MainAppTitleBuilder : MonoBehaviour {
    
    [SerializeField] private TextMeshProUGUI targetLabel;

    void Start() {
        if (targetLabel == null) {
            return;
        }
        
        targetLabel.text = Application.productName + " (v" + Application.version + ")";
    }
}
