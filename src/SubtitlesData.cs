/*
 * Stores subtitle cues as an asset. Each cue has a start time, a duration and a localization key.
 * The list is exposed read-only in authored order, which SubtitlesPlayer walks forward, so cues
 * must be ordered by ascending start time.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public sealed class SubtitleData
{
    [SerializeField]
    private float _time;

    [SerializeField]
    private float _duration;

    [SerializeField]
    [LocalizedTextKey]
    private string _textLocKey;

    public float Time
    {
        get { return _time; }
    }

    public float Duration
    {
        get { return _duration; }
    }

    public string TextLocKey
    {
        get { return _textLocKey; }
    }
}

[CreateAssetMenu(fileName = "SubtitlesData", menuName = "Hades/SubtitlesData", order = 2510)]
public sealed class SubtitlesData : ScriptableObject
{
    public IReadOnlyList<SubtitleData> Subtitles
    {
        get { return _subtitles; }
    }

    [SerializeField]
    private List<SubtitleData> _subtitles = new List<SubtitleData>();
}
