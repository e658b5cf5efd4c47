/*
 * Unity component for the main window that implements IMainView for a MainViewModel. Start hides
 * the summary, features and Wi-Fi panels and then creates the view model. Button handlers forward
 * to the view model, which calls back to switch panels, set the title or open the file dialogs.
 * Both dialogs start in PreferencesModel.SessionPath, offer "torrador" files and store the chosen
 * folder before passing the path on.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using _Project.SessionMaker;
using VelriRio;

namespace VelriRio {
    public class MainViewFlat : MonoBehaviour, IMainView {

        [SerializeField] private Text titleText = default;
        [SerializeField] private GameObject SummaryRoot = default;
        [SerializeField] private GameObject featuresRoot = default;
        [SerializeField] private GameObject wifiRoot = default;
        [SerializeField] private FeaturesTabManager featuresTabManager = default;

        private MainViewModel mainViewModel;

        // Start is called before the first frame update
        void Start() {
            // The panels stay hidden until the view model shows them, which it does on
            // SessionLoadedEvent.
            SummaryRoot.SetActive(false);
            featuresRoot.SetActive(false);
            wifiRoot.SetActive(false);
            mainViewModel = new MainViewModel();
            mainViewModel.Init(this);
        }
        public void OnButtonNewSession() {
            mainViewModel.OnButtonNewSession();
        }
        public void OnButtonLoadSession() {
            mainViewModel.OnButtonLoadSession();
        }

        public void OnButtonSaveSession() {
            mainViewModel.OnButtonSaveSession();
        }
        public void OnButtonSaveAs() {
            mainViewModel.OnButtonSaveAs();
        }
        public void OnButtonWirelessTransferSession() {
            mainViewModel.OnButtonWirelessTransferSession();
        }

        public void UpdateTitle(string title) {
            titleText.text = title;
        }

        public void ShowSummaryAndFeatures(bool value) {
            SummaryRoot.SetActive(value);
            featuresRoot.SetActive(value);
            // The tab is reset to GENERAL on every call, also when the panels are hidden.
            featuresTabManager.SetTab(FeaturesTabManager.FeatureTab.GENERAL);
        }

        public void ShowWifiTransfer(bool value) {
            wifiRoot.SetActive(value);
        }

        public void LoadSessionSelection() {
            var path = PreferencesModel.SessionPath;

            // Opens in the last used directory and only offers ".torrador" files. The chosen folder
            // is remembered for the next dialog.
            NativeFileDialog.OpenFilePanel("Load Session", path, new[] { "torrador" }, (canceled, filePath) =>
            {
                if (canceled)
                {
                    Debug.Log("[Open File] Canceled");
                    return;
                }
                Debug.Log("[Open File] Selected file: " + filePath);
                PreferencesModel.SessionPath = Path.GetDirectoryName(filePath);
                mainViewModel.LoadSessionAtPath(filePath);
            });
        }

        public void SaveSessionSelection() {
            var path = PreferencesModel.SessionPath;

            // Cancel only logs; otherwise the folder is stored and the chosen path becomes the
            // session's save path.
            NativeFileDialog.SaveFilePanel("Save file Title", "Type here your message...", path, "New Session", new[] { "torrador" }, (canceled, filePath) =>
            {
                if (canceled)
                {
                    Debug.Log("[Save File] Canceled");
                    return;
                }
                PreferencesModel.SessionPath = Path.GetDirectoryName(filePath);
                mainViewModel.SaveSessionAtPath(filePath);
            });
        }
    }
}
