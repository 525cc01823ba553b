/*
 * Priority level for a sound effect: normal, or one that must play.
 */
namespace LansaLix.Audio
{
    public enum AudioSfxPriority 
    {
        Normal,
        MustPlay,
    }
}
