// Stand-in for the Unity engine (not the engine): UI state (graphics, selectables, canvas groups); nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    // Its object is made with a RectTransform (new GameObject(name, typeof(RectTransform))), as UI objects are.
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Selectable : Behaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; } = true;

        public void SetIsOnWithoutNotify(bool value) => isOn = value;
    }

    public class Slider : Selectable
    {
        float current;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }

        // Clamped to the range (rounded with wholeNumbers).
        public float value
        {
            get => current;
            set => current = Limit(value);
        }

        public void SetValueWithoutNotify(float input) => current = Limit(input);

        float Limit(float v)
        {
            v = Mathf.Clamp(v, minValue, maxValue);
            return wholeNumbers ? (float)System.Math.Round(v) : v;
        }
    }
}
