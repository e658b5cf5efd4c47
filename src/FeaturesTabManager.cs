using UnityEngine;

namespace _Project.SessionMaker {
    /// <summary>
    /// Shows the root of the selected feature tab and hides the others.
    /// </summary>
    public class FeaturesTabManager : MonoBehaviour {
        public enum FeatureTab { GENERAL }

        [SerializeField] private GameObject generalTab = default;

        public void SetTab(FeatureTab tab) {
            generalTab.SetActive(tab == FeatureTab.GENERAL);
        }
    }
}
