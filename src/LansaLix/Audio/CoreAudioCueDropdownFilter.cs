/*
 * Plain data pairing a PathMatch string with an Options array for audio cue dropdown menus; it has
 * no behaviour of its own.
 */
using JetBrains.Annotations;

//----------------------------------------------
// AudioCue drop down menu support
//----------------------------------------------
namespace LansaLix.Audio
{
    [UsedImplicitly]
    public class CoreAudioCueDropdownFilter
    {
        public string PathMatch;
        public string[] Options;
    }
}
