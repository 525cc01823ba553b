/// <summary>
/// Sound cues played by name from code. The member name is the cue name, so pass ToString() to
/// SoundManager.PlaySfx.
/// </summary>
public enum SfxCue
{
    UI_BattleIntroCharacterAppear,
}
