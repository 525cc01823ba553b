/*
 * Receiver for an Ink story. It gets each line with its speaker, tags and raw choices, then the
 * choices as story choice data, and the pending rewards when the story finishes.
 */
using System.Collections.Generic;
using Ink.Runtime;

public interface IInkReader
{
	void OnContentReady(string line, StoryCharacterData speaker, List<string> tags, List<Choice> choices);

	void OnChoicesPresented(List<StoryChoiceData> choices);

	void OnStoryFinished(List<RewardData> pendingRewards);
}
