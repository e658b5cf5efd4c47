// Stand-in for the Unity engine's UnityEngine.UI widgets, as components holding their state:
// Text (text), Button (interactable, onClick), Image (sprite, color), Toggle (isOn).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn { get; set; }
    }
}
