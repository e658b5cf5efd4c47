/*
 * Drives the main window through an IMainView: the title, and whether the session panels or the
 * Wi-Fi transfer panel is shown. Each property setter forwards to the view once Init has stored
 * it. Buttons either change the model or ask the view to open a file dialog, whose result comes
 * back through LoadSessionAtPath or SaveSessionAtPath. A SessionLoadedEvent always shows the
 * session panels and hides Wi-Fi.
 */
using UnityEngine;

namespace VelriRio {
    public class MainViewModel {

        private IMainView mainView;
        private string _title;
        private bool _showSummaryAndFeatures;
        private bool _showWifiTransfer;

        private string Title {
            get => _title;
            set {
                _title = value;
                if (mainView != null) {
                    mainView.UpdateTitle(Title);
                }
            }
        }

        public bool ShowSummaryAndFeatures {
            get => _showSummaryAndFeatures;
            set {
                _showSummaryAndFeatures = value;
                if (mainView != null) {
                    mainView.ShowSummaryAndFeatures(value);
                }
            }
        }
        public bool ShowWifiTransfer {
            get => _showWifiTransfer;
            set {
                _showWifiTransfer = value;
                if (mainView != null) {
                    mainView.ShowWifiTransfer(value);
                }
            }
        }

        public void Init(IMainView mainViewFlat) {
            EventBus.Instance.Register(this);
            mainView = mainViewFlat;

            // For example, a product named "App" with version "1.2" gives "App (v1.2)".
            Title = Application.productName + " (v" + Application.version + ")";
        }

        public void OnButtonNewSession() {
            CurrentSessionModel.Reinitialize();
        }

        public void OnButtonLoadSession() {
            mainView.LoadSessionSelection();
        }

        public void OnButtonSaveSession() {
            // Writes to the stored session path without asking for one.
            CurrentSessionModel.SaveSessionFile();
        }

        public void OnButtonSaveAs() {
            mainView.SaveSessionSelection();
        }

        public void OnButtonWirelessTransferSession()
        {
            // Closing Wi-Fi restores the session panels only when a session exists; opening it
            // hides them.
            if(ShowWifiTransfer == true) {
                ShowWifiTransfer = false;
                if(CurrentSessionModel.hasSession()) {
                    ShowSummaryAndFeatures = true;
                }
                return;
            }

            ShowWifiTransfer = true;
            ShowSummaryAndFeatures = false;
        }

        public void LoadSessionAtPath(string filePath) {
            CurrentSessionModel.LoadSessionFile(filePath);
        }

        public void SaveSessionAtPath(string filePath) {
            CurrentSessionModel.SaveSessionFileAs(filePath);
        }

        public void OnEvent(CurrentSessionModel.SessionLoadedEvent e) {
            ShowSummaryAndFeatures = true;
            ShowWifiTransfer = false;
        }
    }
}
