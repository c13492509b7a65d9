using System;

namespace Game.Core
{
    /// <summary>
    /// Settings/player_settings.json; keys absent from the file keep these defaults.
    /// </summary>
    [Serializable]
    public class PlayerSettingsData
    {
        public int ostVolume = 100;
        public float sceneBrightness = 1f;
        public bool fullBrightScene;
        public string memoActionName = "Memo";
        public string hintActionName = "Hint";
        public string cancelActionName = "Cancel";
    }
}
