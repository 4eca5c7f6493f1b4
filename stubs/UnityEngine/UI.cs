// Stand-in for Unity's UI (UnityEngine.UI, .EventSystems, .Events) and the UnityEngine.SocialPlatforms namespace.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange()
        {
        }
    }

    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }
}

namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope
    {
        Today,
        Week,
        AllTime
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Selectable : UIBehaviour
    {
        private Image _image;

        public bool interactable = true;

        // Unity's target graphic: by default the Image of the same object.
        public Image image
        {
            get { return _image ?? GetComponent<Image>(); }
            set { _image = value; }
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class InputField : Selectable
    {
        private string _text = "";

        public Text textComponent;

        // As Unity: setting the text updates the Text that shows it.
        public string text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (textComponent != null)
                    textComponent.text = value;
            }
        }
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// A plain field here: setting it fires no value-changed event and updates no graphic.
        /// Unity's isOn property does both.
        /// </summary>
        public bool isOn;
    }

    public class Dropdown : Selectable
    {
        private int _value;

        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public class OptionData
        {
            public string text;
        }

        // As Unity: a value other than the current one (with options) is clamped to the options and
        // reported to the listeners.
        public int value
        {
            get { return _value; }
            set
            {
                if (value == _value || options.Count == 0)
                    return;
                _value = System.Math.Max(0, System.Math.Min(value, options.Count - 1));
                onValueChanged.Invoke(_value);
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
        }
    }
}
