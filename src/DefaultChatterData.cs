/*
 * Serializable pair linking a team type to its default chatter data.
 */
using System;

[Serializable]
public struct DefaultChatterData
{
	public Team.Type team;

	public CharacterChatterData chatterData;
}
