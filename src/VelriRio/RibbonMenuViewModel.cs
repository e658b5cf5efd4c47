/*
 * Holds the enabled state of six ribbon buttons and pushes each change to an IRibbonMenuView. Init
 * sets the state for when no session is open, and the two event handlers update it as sessions are
 * loaded, edited and saved. Save is turned on only by the unsaved-changes flag.
 */
using UnityEngine;

namespace VelriRio {
    public class RibbonMenuViewModel {
        private bool _newSessionEnabled;
        private bool _loadSessionEnabled;
        private bool _saveSessionEnabled;
        private bool _saveAsEnabled;
        private bool _transferWirelessEnabled;
        private bool _finalizeSessionEnabled;
        /// <summary>
        /// Setters push to this view only after Init has stored it.
        /// </summary>
        private IRibbonMenuView ribbonMenuView;

        private bool NewSessionEnabled {
            get => _newSessionEnabled;
            set {
                _newSessionEnabled = value;
                if (ribbonMenuView != null) {
                    ribbonMenuView.SetNewSessionEnabled(value);
                }
            }
        }

        public bool LoadSessionEnabled {
            get => _loadSessionEnabled;
            set {
                _loadSessionEnabled = value;
                if (ribbonMenuView != null) {
                    ribbonMenuView.SetLoadSessionEnabled(value);
                }
            }
        }

        private bool SaveSessionEnabled {
            get => _saveSessionEnabled;
            set {
                _saveSessionEnabled = value;
                if (ribbonMenuView != null) {
                    ribbonMenuView.SetSaveSessionEnabled(value);
                }
            }
        }

        private bool SaveAsEnabled {
            get => _saveAsEnabled;
            set {
                _saveAsEnabled = value;
                if (ribbonMenuView != null) {
                    ribbonMenuView.SetSaveAsEnabled(value);
                }
            }
        }

        private bool TransferWirelessEnabled {
            get => _transferWirelessEnabled;
            set {
                _transferWirelessEnabled = value;
                if (ribbonMenuView != null) {
                    ribbonMenuView.SetTransferWirelessEnabled(value);
                }
            }
        }

        private bool FinalizeSessionEnabled {
            get => _finalizeSessionEnabled;
            set {
                _finalizeSessionEnabled = value;
                if (ribbonMenuView != null) {
                    ribbonMenuView.SetFinalizeSessionEnabled(value);
                }
            }
        }
        public void Init(IRibbonMenuView ribbonMenuView) {
            // The view is stored before the flags are set, so the initial states reach it.
            this.ribbonMenuView = ribbonMenuView;

            NewSessionEnabled = true;
            LoadSessionEnabled = true;
            // With no session open, only New, Load and Wireless transfer are enabled.
            SaveSessionEnabled = false;
            SaveAsEnabled = false;
            TransferWirelessEnabled = true;
            FinalizeSessionEnabled = false;

            EventBus.Instance.Register(this);
        }

        /// <summary>
        /// Reinitialize posts this event too, so a new empty session also enables Save As and
        /// Finalize.
        /// </summary>
        public void OnEvent (CurrentSessionModel.SessionLoadedEvent e) {
            NewSessionEnabled = true;
            LoadSessionEnabled = true;
            // Save starts disabled after a load and is enabled by the next change to the session.
            SaveSessionEnabled = false;
            SaveAsEnabled = true;
            TransferWirelessEnabled = true;
            FinalizeSessionEnabled = true;
        }

        public void OnEvent (CurrentSessionModel.SessionUpdatedSaveStatusEvent e) {
            // Save follows the unsaved flag, which is set by every model setter and cleared by a
            // save.
            SaveSessionEnabled = CurrentSessionModel.HasUnsavedChanges;
        }
    }
}
