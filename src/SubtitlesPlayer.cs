/*
 * Shows subtitle cues over a video by polling the player's time each frame. StartSubtitles
 * attaches the player, and Update does nothing until the player and all serialized references are
 * set and valid. While playing, Update advances past every cue whose start has been reached and
 * hides the shown cue once its duration ends. Pausing freezes the display, and stopping clears it.
 */
using LansaLix;
using LansaLix.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class SubtitlesPlayer : MonoBehaviour
{
    [SerializeField]
    private Image _subtitleBackground;

    [SerializeField]
    private TMP_Text _subtitleLabel;

    [SerializeField]
    private SubtitlesData _subtitlesData;

    private IVideoPlayer _videoPlayer;
    /// <summary>
    /// Index of the last cue shown, or -1 before any. It only moves forward, so seeking backwards
    /// does not replay earlier cues.
    /// </summary>
    private int _curSubtitleIndex = -1;

    public void StartSubtitles(IVideoPlayer player)
    {
        _videoPlayer = player;
        if (!IsValid())
        {
            Log.Error(LogGroups.UI, "Subtitles won't be shown because not all fields are set for " + GameObjectUtil.GetPath(gameObject));
        }
    }

    private void Start()
    {
        ClearSubtitle();
    }

    private void Update()
    {
        if (!IsValid())
        {
            return;
        }

        if (!_videoPlayer.IsPlaying() && !_videoPlayer.IsPaused())
        {
            ClearSubtitle();
            return;
        }

        if (_videoPlayer.IsPlaying())
        {
            // Several cues can be reached in one frame; each is set in turn and the latest stays
            // visible.
            for ( int i = _curSubtitleIndex + 1; i < _subtitlesData.Subtitles.Count; ++i )
            {
                if (_videoPlayer.GetTime() < _subtitlesData.Subtitles[i].Time)
                {
                    break;
                }

                SetSubtitle(i);
            }

            if (IsShowingSubtitle())
            {
                SubtitleData curSubtitle = _subtitlesData.Subtitles[_curSubtitleIndex];
                // A cue stays until Time + Duration, e.g. 4 + 2.5 = 6.5 seconds.
                if (_videoPlayer.GetTime() > curSubtitle.Time + curSubtitle.Duration)
                {
                    ClearSubtitle();
                }
            }
        }
    }

    private bool IsValid()
    {
        return _videoPlayer != null && _videoPlayer.IsValid()
            && _subtitleBackground != null
            && _subtitleLabel != null
            && _subtitlesData != null;
    }

    private bool IsShowingSubtitle()
    {
        // The background's enabled flag is the only record of whether a cue is visible.
        return _subtitleBackground.enabled;
    }

    private void ClearSubtitle()
    {
        if (IsShowingSubtitle())
        {
            _subtitleBackground.enabled = false;
            TextMeshProHelper.SetLocKey(_subtitleLabel, string.Empty);
        }
    }

    private void SetSubtitle(int subtitleIndex)
    {
        _subtitleBackground.enabled = true;
        TextMeshProHelper.SetLocKey(_subtitleLabel, _subtitlesData.Subtitles[subtitleIndex].TextLocKey);
        _curSubtitleIndex = subtitleIndex;
    }

    private void OnApplicationQuit()
    {
        _videoPlayer = null;
    }
}
