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
        string fileName = "Assets/Resources/legal/legal.txt";
        string downloadPath = Application.persistentDataPath + "/legal.txt";

        // A downloaded legal.txt in persistent data wins over the asset path.
        if (File.Exists(downloadPath)) {
            fileName = downloadPath;
        }

        StreamReader reader = new StreamReader(fileName);
        string legalText = reader.ReadToEnd();
        targetText.text = legalText;
        reader.Close();
    }


    public void ReloadImpress() {
        ReadFromFile();
    }

}
