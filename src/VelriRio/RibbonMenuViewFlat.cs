/*
 * Implements IRibbonMenuView over six Unity Buttons. Start creates a RibbonMenuViewModel and hands
 * this view to its Init. OnDestroy unregisters that model from EventBus.Instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VelriRio {
    /// <summary>
    /// The buttons' clicks go to MainViewFlat; this view only sets which of them are interactable.
    /// </summary>
    public class RibbonMenuViewFlat : MonoBehaviour, IRibbonMenuView {
        /// <summary>
        /// Each button must be assigned in the inspector, because a field left null makes its
        /// setter throw.
        /// </summary>
        [SerializeField] private Button buttonNewSession = default;
        [SerializeField] private Button buttonLoadSession = default;
        [SerializeField] private Button buttonSaveSession = default;
        [SerializeField] private Button buttonSaveAs = default;
        [SerializeField] private Button buttonTransferWireless = default;
        [SerializeField] private Button buttonFinalizeSession = default;

        private RibbonMenuViewModel ribbonMenuViewModel;

        void Start() {
            ribbonMenuViewModel = new RibbonMenuViewModel();
            ribbonMenuViewModel.Init(this);
        }

        /// <summary>
        /// If Start never ran, Unregister receives null and does nothing.
        /// </summary>
        void OnDestroy() {
            EventBus.Instance.Unregister(ribbonMenuViewModel);
        }

        /// <summary>
        /// A non-interactable Unity Button stays visible but ignores clicks.
        /// </summary>
        public void SetNewSessionEnabled(bool value) {
            buttonNewSession.interactable = value;
        }

        public void SetLoadSessionEnabled(bool value) {
            buttonLoadSession.interactable = value;
        }

        public void SetSaveSessionEnabled(bool value) {
            buttonSaveSession.interactable = value;
        }

        public void SetSaveAsEnabled(bool value) {
            buttonSaveAs.interactable = value;
        }

        public void SetTransferWirelessEnabled(bool value) {
            buttonTransferWireless.interactable = value;
        }

        public void SetFinalizeSessionEnabled(bool value) {
            buttonFinalizeSession.interactable = value;
        }
    }
}
