/*
 * Keeps a session's name, description and looping flag in sync between an ICommonInfoView and the
 * static CurrentSessionModel. The public properties carry model values to the view, on Init and on
 * each SessionLoadedEvent. The Set methods carry view input to the model.
 */
using UnityEngine;

namespace VelriRio {
    public class CommonInfoViewModel {
        private bool _shouldLoop;
        public string Description {
            get => _description;
            set {
                _description = value;
                if (commonInfoView != null) {
                    commonInfoView.SetDescription(value);
                }
            }
        }

        public string Name {
            get => _name;
            set {
                _name = value;
                if (commonInfoView != null) {
                    commonInfoView.SetName(value);
                }
            }
        }
        public bool ShouldLoop {
            get => _shouldLoop;
            set {
                _shouldLoop = value;
                if (commonInfoView != null) {
                    commonInfoView.SetIsLooping(value);
                }
            }
        }
        private ICommonInfoView commonInfoView;
        private string _name;
        private string _description;

        /// <summary>
        /// Reads the current session right away, so a session must exist before this is called.
        /// </summary>
        public void Init(ICommonInfoView commonInfoView) {
            EventBus.Instance.Register(this);

            this.commonInfoView = commonInfoView;

            ShouldLoop = CurrentSessionModel.IsLooping;
            Name = CurrentSessionModel.Title;
            Description = CurrentSessionModel.Description;
        }
        /// <summary>
        /// Writes the backing field instead of Name, so the value is not pushed back to the view it
        /// came from; the model's Title setter marks the session unsaved.
        /// </summary>
        public void SetName(string inputNameText) {
            _name = inputNameText;
            CurrentSessionModel.Title = _name;
        }

        public void SetDescription(string inputDescriptionText) {
            _description = inputDescriptionText;
            CurrentSessionModel.Description = _description;
        }
        public void SetIsLooping(bool toggleLoopingIsOn) {
            _shouldLoop = toggleLoopingIsOn;
            CurrentSessionModel.IsLooping = _shouldLoop;
        }

        /// <summary>
        /// Only a load refreshes these fields; SessionUpdatedEvent is not handled here.
        /// </summary>
        public void OnEvent(CurrentSessionModel.SessionLoadedEvent e)
        {
            ShouldLoop = CurrentSessionModel.IsLooping;
            Name = CurrentSessionModel.Title;
            Description = CurrentSessionModel.Description;
        }
    }
}
