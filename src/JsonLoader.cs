using System;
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
