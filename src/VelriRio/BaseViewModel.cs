using UnityEngine;

namespace VelriRio {
    /// <summary>
    /// Empty class with a parameterless constructor and no state or behaviour.
    /// </summary>
    public class BaseViewModel {
        public BaseViewModel() {}
    }
}
