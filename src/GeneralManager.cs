using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fetches the legal text from URL into persistentDataPath/legal.txt and lets ImpressManager show it.
/// </summary>
public class GeneralManager : MonoBehaviour {
    [SerializeField]
    private string URL = "";

    public void DownloadLegalText () {
        StartCoroutine(DownloadLegalTextRoutine());
    }

    /// <summary>
    /// On a failure the old legal.txt stays, so the text shown does not change.
    /// </summary>
    private IEnumerator DownloadLegalTextRoutine () {
        if (string.IsNullOrEmpty(URL)) {
            Debug.LogWarning("no URL for the legal text set");
            yield break;
        }

        using (UnityWebRequest request = UnityWebRequest.Get(URL)) {
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success) {
                Debug.LogWarning("legal text download failed: " + request.error);
                yield break;
            }

            File.WriteAllText(Application.persistentDataPath + "/legal.txt", request.downloadHandler.text);
        }

        ImpressManager impressManager = FindObjectOfType<ImpressManager>();
        if (impressManager) {
            impressManager.ReloadImpress();
        }
    }
}
