namespace VelriRio {
    /// <summary>
    /// Shows the session's title, description, audio length and looping flag, again on every
    /// session load or update.
    /// </summary>
    public class SummaryViewModel {
        private ISummaryView summaryView;

        public void Init(ISummaryView summaryView) {
            this.summaryView = summaryView;
            EventBus.Instance.Register(this);
            ReloadFromSession();
        }

        public void Shutdown() {
            EventBus.Instance.Unregister(this);
            summaryView = null;
        }

        public void OnEvent(CurrentSessionModel.SessionLoadedEvent e) {
            ReloadFromSession();
        }

        public void OnEvent(CurrentSessionModel.SessionUpdatedEvent e) {
            ReloadFromSession();
        }

        private void ReloadFromSession() {
            // The model getters throw while no session exists.
            if (summaryView == null || !CurrentSessionModel.hasSession()) { return; }
            summaryView.SetTitle(CurrentSessionModel.Title);
            summaryView.SetDescription(CurrentSessionModel.Description);
            summaryView.SetLength(SessionUtils.getLengthFormatted(CurrentSessionModel.AudioFileLength));
            summaryView.SetLooping(CurrentSessionModel.IsLooping);
        }
    }
}
