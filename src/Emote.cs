/// <summary>
/// Five emotes numbered 0 to 4, with Angry as the default value.
/// </summary>
public enum Emote
{
	Angry = 0,
	Haha = 1,
	Hmm = 2,
	Sad = 3,
	Gloating = 4
}
