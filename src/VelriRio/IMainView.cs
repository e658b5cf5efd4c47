/*
 * Main window operations: set the title, show panels, and load or save the session selection.
 */
namespace VelriRio {
    public interface IMainView {
        void UpdateTitle(string title);
        void ShowSummaryAndFeatures(bool value);
        void ShowWifiTransfer(bool value);
        void LoadSessionSelection();
        void SaveSessionSelection();
    }
}
