/*
 * Inspector-authored challenge definition holding localized name and description keys, an icon, a
 * list of mutators and a required DLC, all exposed through getters. Both the asset key and the
 * debug name are the Unity object's name, and the queryable sprite is the icon's texture.
 */
using System;
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class SpChallengeData :  GameData, IAssetKey, ISpriteQueryable
{
    [LocalizedTextKeyAttribute]
    [SerializeField] string nameKey;
    [LocalizedTextKeyAttribute]
    [SerializeField] string descriptionKey;
    [SerializeField] Sprite icon;
    [SerializeField] List<MutatorData> mutators;
    [SerializeField] DLC requiredDLC;

    public string GetAssetKey()
    {
        // This is the Unity object name, so renaming the asset changes the key.
        return name;
    }

    public string GetNameKey()
    {
        return nameKey;
    }

    public string GetName()
    {
        return nameKey.Localize();
    }

    public string GetNameEnglish()
    {
        return nameKey.LocalizeEnglish();
    }

    public string GetDescriptionKey()
    {
        return descriptionKey;
    }

    public Sprite GetIcon()
    {
        return icon;
    }

    public List<MutatorData> GetMutators()
    {
        return mutators;
    }

    public DLC GetRequiredDLC() { return requiredDLC; }

    public Texture2D GetQueryableSprite()
    {
        // Any exception while reading the icon's texture, such as when no icon is assigned, is
        // swallowed and null is returned.
        Texture2D texture = null;
        try
        {
            texture = GetIcon().texture;
        }
        catch(Exception)
        {
        }
        return texture;
    }
    public string GetDebugName()
    {
        return GetAssetKey();
    }
}
