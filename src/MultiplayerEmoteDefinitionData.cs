/*
 * An editor asset mapping Emote values to a sprite and an audio cue name, edited as a reorderable
 * list. GetEmoteDefinition scans the list in order and returns the first entry whose emote
 * matches.
 */
using System;
using Malee;
using UnityEngine;

[CreateAssetMenu(fileName = "MultiplayerEmoteDefinitionData", menuName = "Hades/MultiplayerEmotes", order = 2511)]
public sealed class MultiplayerEmoteDefinitionData : ScriptableObject
{
    [SerializeField]
    [Reorderable(null, "Emotes", null)]
    private EmoteDataList emoteDataList = new EmoteDataList();

    [Serializable]
    public sealed class Definition
    {
        [SerializeField]
        public Emote emote;

        [SerializeField]
        public Sprite image;

        [SerializeField]
        public string audioCue;
    }
    
    [Serializable]
    private class EmoteDataList : ReorderableArray<Definition>
    {
        
    }

    public Definition GetEmoteDefinition(Emote emote)
    {
        foreach (var definition in emoteDataList)
        {
            // With duplicate entries for one emote, the earliest one in the list wins.
            if (definition.emote == emote)
                return definition;
        }

        // Reached when no entry matches, so callers get null.
        return null;
    }
}
