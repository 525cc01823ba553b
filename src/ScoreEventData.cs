/*
 * Inspector entry tying a score event to its icon, sound cue and victory flag.
 */
using UnityEngine;
using I2.Loc;

[System.Serializable]
public class ScoreEventData
{
	public ScoreEvent scoreEvent;
	public Sprite icon;

	public string scoreSfxCueName;

	public bool isVictoryEvent;
}
