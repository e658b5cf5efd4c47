using System.IO;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the legal text, preferring a downloaded copy over the bundled one, then asks
/// GeneralManager to fetch a newer copy.
/// </summary>
public class ImpressManager : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI targetText;

    // Use this for initialization
    void Start() {
        // Reads before the download starts, so something is shown at once; ReloadImpress refreshes
        // it once a new file exists.
        ReadFromFile();

        GeneralManager gManager = FindObjectOfType<GeneralManager>();
        if (gManager) {
            gManager.DownloadLegalText();
        }
    }

    private void ReadFromFile() {
        string downloadPath = Application.persistentDataPath + "/legal.txt";

        // A downloaded legal.txt in persistent data wins over the bundled Resources/legal/legal.txt,
        // which is loaded through Resources, since the asset path exists only in the editor.
        if (!File.Exists(downloadPath)) {
            targetText.text = Resources.Load<TextAsset>("legal/legal").text;
            return;
        }

        StreamReader reader = new StreamReader(downloadPath);
        string legalText = reader.ReadToEnd();
        targetText.text = legalText;
        reader.Close();
    }


    public void ReloadImpress() {
        ReadFromFile();
    }

}
