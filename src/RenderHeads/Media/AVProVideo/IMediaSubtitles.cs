/*
 * Loads SRT subtitle data and reports the current subtitle index and text.
 */
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public interface IMediaSubtitles
    {
        bool LoadSubtitlesSRT(string data);
        int GetSubtitleIndex();
        string GetSubtitleText();
    }
}
