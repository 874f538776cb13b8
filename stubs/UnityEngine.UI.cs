// A stand-in of the Unity engine's UI and event system parts, so the scripts in src/ build and run
// outside Unity. It holds only the members that are called; the host draws and clicks them.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI {

    public class Image : MonoBehaviour {
        public Sprite sprite;
        public float fillAmount = 1.0f;
    }

    public class Text : MonoBehaviour {
        string value = "";

        /// <summary>
        /// Null is kept as an empty text.
        /// </summary>
        public string text { get { return value; } set { this.value = value ?? ""; } }
    }

    public class Button : MonoBehaviour {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent {
        }
    }
}

namespace UnityEngine.EventSystems {

    public enum EventTriggerType {
        PointerClick = 4,
    }

    public class BaseEventData {
    }

    public class EventTrigger : MonoBehaviour {
        public List<Entry> triggers = new List<Entry>();

        public class TriggerEvent : UnityEvent<BaseEventData> {
        }

        public class Entry {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
    }
}
