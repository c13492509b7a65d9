// Stand-in for the Unity engine (not the engine): TextMeshPro text and dropdown state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Center }
    public enum TextOverflowModes { Overflow }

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

        int current;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        // Clamped to the options.
        public int value
        {
            get => current;
            // Setting the value notifies no listener, as this dropdown has no onValueChanged
            // event, unlike TMP_Dropdown, whose setter raises it on a change.
            set => current = Limit(value);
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
