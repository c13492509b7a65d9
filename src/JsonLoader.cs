using System;
using System.IO;
using UnityEngine;

/// <summary>
/// UI 텍스트를 JSON 외부 파일에서 로드할 수 있도록 데이터 구조 추가
/// </summary>
[Serializable]
public class UiLocalizationData
{
    /// <summary>
    /// A null array makes the whole load fail and is logged.
    /// </summary>
    public UiLocalizedEntry[] entries;
}

[Serializable]
public class UiLocalizedEntry
{
    public string key;
    public string ko;
    public string en;
    public string ja;
}

public static class JsonLoader
{
    /// <summary>
    /// Reads StreamingAssets/relativePath with JsonUtility; null when the file is missing or
    /// unreadable, and the caller logs.
    /// </summary>
    public static T LoadJson<T>(string relativePath) where T : class
    {
        try
        {
            string json = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, relativePath));
            return JsonUtility.FromJson<T>(json);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
