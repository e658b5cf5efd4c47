/*
 * Binds the name, description and looping controls to a CommonInfoViewModel created in Start. The
 * On… handlers pass the user's edits to the model. The Set… methods, which come from
 * ICommonInfoView, write values back into the controls. OnDestroy unregisters the model from
 * EventBus.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VelriRio {
    public class CommonInfoViewFlat : MonoBehaviour, ICommonInfoView {
        [SerializeField] private TMP_InputField inputName = default;
        [SerializeField] private TMP_InputField inputDescription = default;
        [SerializeField] private Toggle toggleLooping = default;

        private CommonInfoViewModel commonInfoViewModel;

        void Start() {
            commonInfoViewModel = new CommonInfoViewModel();
            commonInfoViewModel.Init(this);
        }

        /// <summary>
        /// If Start never ran, this passes null, which EventBus.Unregister simply fails to find.
        /// </summary>
        void OnDestroy() {
            EventBus.Instance.Unregister(commonInfoViewModel);
        }

        public void OnNameEndEdit(string value) {
            commonInfoViewModel.SetName(value);
        }

        public void OnDescriptionEndEdit(string value) {
            commonInfoViewModel.SetDescription(value);
        }

        public void OnLoopingToggled(bool value) {
            commonInfoViewModel.SetIsLooping(value);
        }

        /// <summary>
        /// Writes the field directly; this is separate from the end-edit handler above.
        /// </summary>
        public void SetName(string value) {
            inputName.text = value;
        }

        public void SetDescription(string value) {
            inputDescription.text = value;
        }

        public void SetIsLooping(bool value) {
            toggleLooping.isOn = value;
        }
    }
}
