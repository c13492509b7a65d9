// Stand-in for the Unity engine (not the engine): TextMeshPro text and dropdown state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public float characterSpacing { get; set; }
        public float lineSpacing { get; set; }
        public Vector4 margin { get; set; }
        public TextAlignmentOptions alignment { get; set; }

        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData(string text) => this.text = text;
        }

        public class DropdownEvent : UnityEvent<int> { }

        int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        // Clamped to the options; a change raises onValueChanged.
        public int value
        {
            get => current;
            set
            {
                int v = Limit(value);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetValueWithoutNotify(int input) => current = Limit(input);
        public void ClearOptions()
        {
            options.Clear();
            current = 0;
        }
        public void AddOptions(List<string> labels) => options.AddRange(labels.ConvertAll(l => new OptionData(l)));
        public void RefreshShownValue() { }

        int Limit(int v) => Mathf.Clamp(v, 0, Mathf.Max(0, options.Count - 1));
    }
}
