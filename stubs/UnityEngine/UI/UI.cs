// Stand-in for the game engine's UI widgets: they hold what would be drawn, nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Slider : Selectable
    {
        float _value;
        public SliderEvent onValueChanged = new SliderEvent();

        // Setting another value calls the listeners, as dragging the slider would.
        public float value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }

        public class SliderEvent : UnityEvent<float>
        {
        }
    }

    public class InputField : Selectable
    {
        public string text = string.Empty;
    }
}
