// Stand-in for TextMesh Pro's TextMeshProUGUI and TMP_InputField, as components holding their text
// (an input's background is the Image on its object).
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class TMP_InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
