/*
 * Shows one player's avatar picture, level number or max-level icon, and a tooltip with the
 * player's name and level, shifted sideways by a column index. Set stores the Data object, then
 * runs RefreshAvatar and RefreshLevel. SetLevel, SetAvatar and SetSocialData change fields of that
 * same stored object and re-run only the refresh each one affects. SetLevel and SetSocialData
 * expect Set to have stored data first; SetAvatar does nothing without it. Visibility is decided
 * in two places: Set enables the object only on platforms that support placeholder avatars, and on
 * other platforms RefreshAvatar enables it only while a texture is shown.
 */
using I2.Loc;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Visualizes a player's avatar and level
/// </summary>
public class AvatarProgressIndicator : MonoBehaviour, IDataView<AvatarProgressIndicator.Data>
{
    /// <summary>
    /// Data container for passing progress data into the avatar.
    /// </summary>
    public class Data
    {
        public Texture2D avatarTexture;
        public string playerId;
        public string playerFriendlyName;
        public int level;
        public bool isAboveMaxLevel;
        /// <summary>
        /// Column index. Set multiplies it by xOffsetPerColumn to get the local position, e.g.
        /// column 2 with an offset of 40 gives 80.
        /// </summary>
        public int column;
    }

    [SerializeField] private RawImage avatarImage = null;
    [SerializeField] private Image avatarPlaceholder = null;
    [SerializeField] private TMPro.TMP_Text label = null;
    [SerializeField] private Image maxLevelIcon = null;
    [SerializeField] private TooltipProviderComponent tooltipProviderComponent = null;
    [SerializeField] private float xOffsetPerColumn = 0f;
    [SerializeField] private GameUISelectableButton button = null;

    [Space]
    [SerializeField, LocalizedTextKey] private string tooltipLevelFormatKey = null;
    [SerializeField, LocalizedTextKey] private string tooltipMaxLevelKey = null;

    public Data data { get; private set; } = null;

    public void Clear()
    {
        gameObject.SetActive(false);
    }

    public void Set(Data data, int index = 0)
    {
        // Null data hides the indicator and leaves the previously stored data in place.
        if(data == null)
        {
            Clear();
            return;
        }

        // This visibility is provisional: RefreshAvatar runs next and replaces it on platforms
        // without placeholder avatars.
        gameObject.SetActive(AppManager.PlatformServices.SupportsFeature(PlatformFeature.PlaceholderAvatars));
        this.data = data;

        RefreshAvatar();
        RefreshLevel();
        GameObjectUtil.SetLocalPosition(transform, data.column * xOffsetPerColumn);
    }

    /// <summary>
    /// Sets the level indicator to a new level
    /// </summary>
    public void SetLevel(int level)
    {
        data.level = level;
        RefreshLevel();
    }

    private void RefreshLevel()
    {
        // Only one of the icon and the number label is shown. Above max level the label is hidden
        // and its text is not updated.
        maxLevelIcon.gameObject.SetActive(data.isAboveMaxLevel);
        label.gameObject.SetActive(!data.isAboveMaxLevel);

        if(!data.isAboveMaxLevel)
        {
            TextMeshProHelper.SetTextSafe(label, LocalizationUtil.FormatNumber(data.level));
        }

        RefreshTooltip();
    }

    private void RefreshTooltip()
    {
        // No tooltip is set until a friendly name is known, e.g. before SetSocialData supplies
        // one. The title is the name, and the body is either the max-level text or the level
        // inserted into the format key.
        if (tooltipProviderComponent != null && data.playerFriendlyName != null)
        {
            string description = data.isAboveMaxLevel ? tooltipMaxLevelKey.Localize() : LocalizationUtil.LocalizeWithNumber(tooltipLevelFormatKey, data.level);
            tooltipProviderComponent.OrNull()?.SetTooltipLocalized(data.playerFriendlyName, description, TooltipDesigner.TooltipDesignType.Default);
        }
    }

    /// <summary>
    /// Sets just the avatar
    /// </summary>
    public void SetAvatar(Texture2D avatarTexture)
    {
        if (data != null) {
            data.avatarTexture = avatarTexture;
            RefreshAvatar();
        }
    }

    private void RefreshAvatar()
    {
        avatarPlaceholder.gameObject.SetActive(data.avatarTexture == null && AppManager.PlatformServices.SupportsFeature(PlatformFeature.PlaceholderAvatars));

        // Only a non-null texture is assigned; with null, avatarImage keeps whatever texture it
        // already had.
        if (data.avatarTexture != null)
        {
            avatarImage.texture = data.avatarTexture;
        }

        // default placeholder set in Set
        if (!AppManager.PlatformServices.SupportsFeature(PlatformFeature.PlaceholderAvatars)) {
            gameObject.SetActive(avatarImage.texture != null);
        }
    }

    /// <summary>
    /// Attempts to trigger the hover and infobox interaction
    /// </summary>
    public bool TryTrigger(IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Returns false without data, so an unset indicator never consumes input; otherwise the
        // button decides.
        return this.data != null && this.button.TryTrigger(triggeredUI, triggeredMappingID);
    }

    public void SetSocialData(Texture2D avatarTexture, string playerFriendlyName)
    {
        data.avatarTexture = avatarTexture;
        data.playerFriendlyName = playerFriendlyName;

        RefreshAvatar();
        RefreshTooltip();
    }
}
