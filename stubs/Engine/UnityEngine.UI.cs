// Stand-in for Unity's UI (UnityEngine.UI): only what the scripts call. Setting what the player
// would see prints a line that names the object.
using System;

namespace UnityEngine.UI
{
    public class Text : Component
    {
        string value;

        public string text
        {
            get { return value; }
            set
            {
                this.value = value;
                Debug.Log("[screen] " + gameObject.name + ": " + value?.Replace("\n", " / "));
            }
        }
    }

    public class Image : Component
    {
        Sprite value;

        public Sprite sprite
        {
            get { return value; }
            set
            {
                this.value = value;
                Debug.Log("[screen] " + gameObject.name + ": sprite " + value?.name);
            }
        }
    }

    public class Button : Component
    {
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();
        /// <summary>
        /// Unity returns the button's targetGraphic as an Image; here it is the object's first
        /// Image.
        /// </summary>
        public Image image { get { return GetComponent<Image>(); } }

        public class ButtonClickedEvent
        {
            Action listeners;

            public void AddListener(Action listener)
            {
                listeners += listener;
            }

            public void Invoke()
            {
                listeners?.Invoke();
            }
        }
    }

    public class InputField : Component
    {
        /// <summary>
        /// A plain field here; Unity's InputField.text setter also fires onValueChanged.
        /// </summary>
        public string text;
    }
}
