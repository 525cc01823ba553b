/*
 * Holds a merchant's Spine animation asset and its dialogue lists for greetings, thanks, idle
 * chatter and being bothered. Each line carries an animation and a sound effect. GetAnimationName
 * and GetSFXCue turn those enum values into the animation names and sound cue strings that the
 * player and sound code look up.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// Character dialogue specialized for Merchant characters in story events.
/// </summary>
[CreateAssetMenu(menuName = "Hades/MerchantCharacterData", order = 2106)]
public class MerchantCharacterData : GameData
{
    [SerializeField] private bool showInHR = true;
    [SerializeField] private SkeletonDataAsset _characterAnimationAsset;
    /// <summary>
    /// Spine animation name used for LookAtThis, because that animation's name contains spaces and
    /// can't be an enum name.
    /// </summary>
    [SerializeField] private string lookAtThisAnimationName = "Look at this";
    /// <summary>
    /// Exposed as SfxTimeout; the default is 3.
    /// </summary>
    [SerializeField] private float sfxTimeoutTime = 3;

    public SkeletonDataAsset characterAnimationAsset { get { return _characterAnimationAsset; } }
    public bool ShowInHR { get { return showInHR; } }
    public float SfxTimeout { get { return sfxTimeoutTime; } }
    
    [SerializeField]
    public List<MerchantChatter> greetings;

    [SerializeField]
    public List<MerchantChatter> thanks;

    [SerializeField]
    public List<MerchantChatter> chatter;

    /// <summary>
    /// A single line rather than a list, unlike the other dialogue groups.
    /// </summary>
    [SerializeField]
    public MerchantChatter bothered;

    [SerializeField]
    public bool canGiveBotherAchievement;

    [System.Serializable]
    public class MerchantChatter
    {
        [LocalizedTextKey]
        public string dialogue;
        /// <summary>
        /// Unless set in the asset, a line uses the Talking animation and the short merchant
        /// chatter sound.
        /// </summary>
        public MerchantAnimation animation = MerchantAnimation.Talking;
        public MerchantChatterSFX chatterSfx = MerchantChatterSFX.Merchant_Short;
    }

    // enum strings match the animation names for easy lookup
    public enum MerchantAnimation
    {
        NONE,
        Angry,
        Fidget,
        Idle,
        LookAtThis,
        Talking,
        Welcome
    }

    public enum MerchantChatterSFX
    {
        NONE,
        Merchant_Annoyed,
        Merchant_Short,
        Merchant_Long,
        Blacksmith_Annoyed,
        Blacksmith_Short,
        Blacksmith_Long,
        Blacksmith_Confirm,
        Merchant_Purchase,
        Merchant_Prepurchase
    }

    /// <summary>
    /// Every value except LookAtThis returns its enum name unchanged, for example Angry returns
    /// "Angry". LookAtThis returns the serialized name, "Look at this" by default.
    /// </summary>
    public string GetAnimationName(MerchantAnimation animation)
    {
        // Special case since Look at this is more than one word
        if (animation == MerchantAnimation.LookAtThis)
        {
            return lookAtThisAnimationName;
        }
        return animation.ToString();
    }

    /// <summary>
    /// Each sound value maps to a fixed cue string, for example Merchant_Short gives
    /// "Merchant_ChatterShort". NONE has no case and returns null.
    /// </summary>
    public static string GetSFXCue(MerchantChatterSFX sfxName)
    {
        switch (sfxName)
        {
            case MerchantChatterSFX.Merchant_Short: 
                return "Merchant_ChatterShort";
            case MerchantChatterSFX.Merchant_Annoyed:
                return "Merchant_ChatterAnnoyed";
            case MerchantChatterSFX.Merchant_Long:
                return "Merchant_ChatterLong";
            case MerchantChatterSFX.Merchant_Purchase:
                return "Merchant_Purchase";
            case MerchantChatterSFX.Merchant_Prepurchase:
                return "Merchant_Prepurchase";
            case MerchantChatterSFX.Blacksmith_Short:
                return "Blacksmith_ChatterShort";
            case MerchantChatterSFX.Blacksmith_Annoyed:
                return "Blacksmith_ChatterAnnoyed";
            case MerchantChatterSFX.Blacksmith_Long:
                return "Blacksmith_ChatterLong";
            case MerchantChatterSFX.Blacksmith_Confirm:
                return "Blacksmith_ChatterConfirm";
            
        }

        return null;
    }
}
