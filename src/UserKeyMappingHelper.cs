/*
 * Manages rebindable keys: it builds the list of controls that may be rebound and a table of
 * default keys, then applies the chosen keys by registering and removing button mappings on the
 * InputManager. SetAllowableUserMappings must run before SetDefaultUserMappings, because defaults
 * are stored only for controls already in the allowable list. Preferences come through
 * DepInjector: once a PreferencesManager is mapped, its change event feeds
 * HandleKeyMappingsChanged, but changes are applied only after AllowUserMappingsFromPreferences.
 * SetUserMappings compares the new keys with the applied ones, so a key kept between calls reuses
 * its existing core mappings instead of being registered again.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;

public class UserKeyMappingHelper : IClient
{
    /// <summary>
    /// Wraps a KeyCode together with its enum name, which is the string that stored mappings and
    /// the cache use to find it.
    /// </summary>
    public sealed class KeyDef
    {
        public readonly string name;
        public readonly KeyCode keyCode;

        public KeyDef(KeyCode code)
        {
            name = code.ToString();
            keyCode = code;
        }

        public string GetDisplayName()
        {
            return keyCode.GetLocalizedDisplayName();
        }
    }

    /// <summary>
    /// Describes one rebindable control: which gestures each bound key sends, and whether those
    /// mappings are directional or repeat. Its name is the control's enum name, and stored mappings
    /// match on that name.
    /// </summary>
    public sealed class MappingDef
    {
        public readonly string name;
        public readonly InputManager.Controls control;

        public readonly InputGesture[] gesturesToSend;
        public readonly bool isDirectional;
        public readonly bool doesRepeat;

        private string displayNameLocKey;

        public MappingDef(InputManager.Controls control, InputGesture[] gesturesToSend, bool isDirectional = false, bool doesRepeat = false)
        {
            name = control.ToString();
            this.control = control;
            this.gesturesToSend = gesturesToSend;
            this.isDirectional = isDirectional;
            this.doesRepeat = doesRepeat;

            // The localization key is the prefix plus the control name, so Submit gives
            // ScreenKeyMapping_Control_Submit.
            displayNameLocKey = _mappingDefDisplayNameLocalizationPrefix + control.ToString();
        }

        public string GetDisplayName()
        {
            return displayNameLocKey.Localize();
        }
    }

    private static readonly string _mappingDefDisplayNameLocalizationPrefix = "ScreenKeyMapping_Control_";

    private InputManager _inputManager;
    private PreferencesManager _preferencesManager;
    /// <summary>
    /// Until this flag is set, preference change events are received but ignored.
    /// </summary>
    private bool _allowFromPreferences = false;

    /// <summary>
    /// Keyed by the KeyCode name, so each key gets one shared KeyDef instance.
    /// </summary>
    private Dictionary<string, KeyDef> _keyDefCache = new Dictionary<string, KeyDef>();
    private List<MappingDef> _allowableUserMappings = new List<MappingDef>();
    private UserKeyMappings _defaultUserMappings = new UserKeyMappings();
    /// <summary>
    /// The bindings currently registered with the InputManager; for each key, an entry holds the
    /// core mappings created for it so they can be removed later.
    /// </summary>
    private List<CurrentUserKeyMapping> _currentUserMappings = new List<CurrentUserKeyMapping>();

    public UserKeyMappingHelper(InputManager inputManager)
    {
        _inputManager = inputManager;
    }

    public void Init()
    {
        // Registers with DepInjector, which is how a PreferencesManager reaches
        // NewProviderAvailable below.
        DepInjector.AddClient(this);
    }

    public void Deinit()
    {
        // Null-conditional because a PreferencesManager may never have been mapped.
        _preferencesManager?.keyMappingsChanged.RemoveListener(HandleKeyMappingsChanged);
        DepInjector.RemoveClient(this);
    }

    public void NewProviderAvailable(IProvider newProvider)
    {
        // On a successful map, it subscribes to changes and processes the current mappings at
        // once; those are still applied only if preferences are allowed.
        if (DepInjector.MapProvider(newProvider, ref _preferencesManager))
        {
            _preferencesManager.keyMappingsChanged.AddListener(HandleKeyMappingsChanged);
            HandleKeyMappingsChanged(_preferencesManager.KeyMappings);
        }
    }

    public void ProviderRemoved(IProvider removeProvider)
    {
        DepInjector.UnmapProvider(removeProvider, ref _preferencesManager);
    }

    public void NewProviderFullyInstalled(IProvider newProvider)
    {
    }

    public void AllowUserMappingsFromPreferences()
    {
        // The flag is set before the call below so that HandleKeyMappingsChanged passes its check;
        // if no PreferencesManager is mapped yet, the mappings are applied when it arrives.
        _allowFromPreferences = true;

        if (_preferencesManager != null)
        {
            HandleKeyMappingsChanged(_preferencesManager.KeyMappings);
        }
    }

    /// <summary>
    /// Rebuilds the rebindable controls from scratch. The list order is the order in which
    /// GetAllowableUserMappings returns them and SetUserMappings processes them.
    /// </summary>
    public void SetAllowableUserMappings()
    {
        _allowableUserMappings.Clear();

        // Directly-run methods
        AddAllowableUserMapping(InputManager.Controls.Submit, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Close, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Cancel, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Settings, InputGesture.Pressed);

        // InGame
        AddAllowableUserMapping(InputManager.Controls.Left, InputGesture.Pressed, true, true);
        AddAllowableUserMapping(InputManager.Controls.Right, InputGesture.Pressed, true, true);
        AddAllowableUserMapping(InputManager.Controls.Up, InputGesture.Pressed, true, true);
        AddAllowableUserMapping(InputManager.Controls.Down, InputGesture.Pressed, true, true);
        AddAllowableUserMapping(InputManager.Controls.Deselect, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.ScrollUp, InputGesture.Pressed, false, true);
        AddAllowableUserMapping(InputManager.Controls.ScrollDown, InputGesture.Pressed, false, true);
        AddAllowableUserMapping(InputManager.Controls.Home, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.End, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Deck, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.DrawPile, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.ExhaustPile, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.DiscardPile, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Minimap, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.ContextAction, InputGesture.Pressed);
        // Sends both Pressed and Released, so each key bound to PreviewMode gets two core
        // mappings, one per gesture.
        AddAllowableUserMapping(InputManager.Controls.PreviewMode, new InputGesture[] { InputGesture.Pressed, InputGesture.Released });
        AddAllowableUserMapping(InputManager.Controls.AccessHud, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.LivePresenceToggle, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.ToggleSynthesisTooltips, InputGesture.Pressed);

        // InGame - Cards
        AddAllowableUserMapping(InputManager.Controls.Card01, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card02, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card03, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card04, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card05, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card06, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card07, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card08, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card09, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Card10, InputGesture.Pressed);

        // InGame - Emote
        AddAllowableUserMapping(InputManager.Controls.Emote01, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Emote02, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Emote03, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Emote04, InputGesture.Pressed);
        AddAllowableUserMapping(InputManager.Controls.Emote05, InputGesture.Pressed);

        // InGame - Debug
        AddAllowableUserMapping(InputManager.Controls.LudacrisMode, new InputGesture[] { InputGesture.Pressed, InputGesture.Released });

        // InGame
        AddAllowableUserMapping(InputManager.Controls.GameSpeedToggle, InputGesture.Pressed);

        AddAllowableUserMapping(InputManager.Controls.Feedback, InputGesture.Pressed);

        AddAllowableUserMapping(InputManager.Controls.Mute, InputGesture.Pressed);
    }

    /// <summary>
    /// Rebuilds the default key table. Controls missing from the allowable list are skipped without
    /// notice: EatenPile and Cheat get no default here, while Mute is allowable but has none. A key
    /// may appear under several controls, such as Escape for both Cancel and Settings.
    /// </summary>
    public void SetDefaultUserMappings()
    {
        _defaultUserMappings.keyMappings.Clear();
        // Directly-run methods
        AddDefaultUserMapping(InputManager.Controls.Submit, KeyCode.E, KeyCode.Return);
        AddDefaultUserMapping(InputManager.Controls.Deselect, KeyCode.KeypadEnter);
        AddDefaultUserMapping(InputManager.Controls.LivePresenceToggle, KeyCode.R);
        AddDefaultUserMapping(InputManager.Controls.Close, KeyCode.Q, KeyCode.Backspace);
        AddDefaultUserMapping(InputManager.Controls.Cancel, KeyCode.Escape);
        AddDefaultUserMapping(InputManager.Controls.Settings, KeyCode.Escape);

        // InGame
        AddDefaultUserMapping(InputManager.Controls.Left, KeyCode.A, KeyCode.LeftArrow);
        AddDefaultUserMapping(InputManager.Controls.Right, KeyCode.D, KeyCode.RightArrow);
        AddDefaultUserMapping(InputManager.Controls.Up, KeyCode.W, KeyCode.UpArrow);
        AddDefaultUserMapping(InputManager.Controls.Down, KeyCode.S, KeyCode.DownArrow);
        AddDefaultUserMapping(InputManager.Controls.ScrollUp, KeyCode.PageUp);
        AddDefaultUserMapping(InputManager.Controls.ScrollDown, KeyCode.PageDown);
        AddDefaultUserMapping(InputManager.Controls.Home, KeyCode.Home);
        AddDefaultUserMapping(InputManager.Controls.End, KeyCode.End);
        AddDefaultUserMapping(InputManager.Controls.Deck, KeyCode.Z);
        AddDefaultUserMapping(InputManager.Controls.DrawPile, KeyCode.X);
        AddDefaultUserMapping(InputManager.Controls.ExhaustPile, KeyCode.V);
        AddDefaultUserMapping(InputManager.Controls.EatenPile, KeyCode.B);
        AddDefaultUserMapping(InputManager.Controls.DiscardPile, KeyCode.C);
        AddDefaultUserMapping(InputManager.Controls.Minimap, KeyCode.M);
        AddDefaultUserMapping(InputManager.Controls.ContextAction, KeyCode.F);
        AddDefaultUserMapping(InputManager.Controls.AccessHud, KeyCode.Tab);
        AddDefaultUserMapping(InputManager.Controls.PreviewMode, KeyCode.LeftShift);

        // InGame - Cards
        AddDefaultUserMapping(InputManager.Controls.Card01, KeyCode.Alpha1);
        AddDefaultUserMapping(InputManager.Controls.Card02, KeyCode.Alpha2);
        AddDefaultUserMapping(InputManager.Controls.Card03, KeyCode.Alpha3);
        AddDefaultUserMapping(InputManager.Controls.Card04, KeyCode.Alpha4);
        AddDefaultUserMapping(InputManager.Controls.Card05, KeyCode.Alpha5);
        AddDefaultUserMapping(InputManager.Controls.Card06, KeyCode.Alpha6);
        AddDefaultUserMapping(InputManager.Controls.Card07, KeyCode.Alpha7);
        AddDefaultUserMapping(InputManager.Controls.Card08, KeyCode.Alpha8);
        AddDefaultUserMapping(InputManager.Controls.Card09, KeyCode.Alpha9);
        AddDefaultUserMapping(InputManager.Controls.Card10, KeyCode.Alpha0);

        // InGame - Emote
        AddDefaultUserMapping(InputManager.Controls.Emote01, KeyCode.Y);
        AddDefaultUserMapping(InputManager.Controls.Emote02, KeyCode.U);
        AddDefaultUserMapping(InputManager.Controls.Emote03, KeyCode.I);
        AddDefaultUserMapping(InputManager.Controls.Emote04, KeyCode.O);
        AddDefaultUserMapping(InputManager.Controls.Emote05, KeyCode.P);

        // InGame - Debug
        AddDefaultUserMapping(InputManager.Controls.LudacrisMode, KeyCode.KeypadEnter);

        // InGame
        AddDefaultUserMapping(InputManager.Controls.GameSpeedToggle, KeyCode.N);

        AddDefaultUserMapping(InputManager.Controls.Feedback, KeyCode.F8);
        AddDefaultUserMapping(InputManager.Controls.Cheat, KeyCode.T);
        AddDefaultUserMapping(InputManager.Controls.ToggleSynthesisTooltips, KeyCode.H);
    }

    /// <summary>
    /// Returns the live list, not a copy, so changing it changes what SetUserMappings iterates.
    /// </summary>
    public List<MappingDef> GetAllowableUserMappings()
    {
        return _allowableUserMappings;
    }

    /// <summary>
    /// A linear search by control name; it returns null when the name is not allowable.
    /// </summary>
    public MappingDef GetMappingDef(string mappingDefName)
    {
        foreach (var def in _allowableUserMappings)
        {
            if (def.name == mappingDefName)
            {
                return def;
            }
        }

        return null;
    }

    public KeyDef GetKeyDef(string keyDefName)
    {
        if (keyDefName == null)
        {
            return null;
        }

        // The TryParse result is ignored. An unparseable name leaves code at KeyCode's default
        // value, None, so the overload below returns null.
        System.Enum.TryParse(keyDefName, out KeyCode code);
        return GetKeyDef(code);
    }

    public KeyDef GetKeyDef(KeyCode keyCode)
    {
        // None yields null, so callers skip unbound keys.
        if (keyCode == KeyCode.None)
        {
            return null;
        }

        // The cache is looked up by ToString, which matches the KeyDef.name used as the insert
        // key.
        if (_keyDefCache.TryGetValue(keyCode.ToString(), out KeyDef def))
        {
            return def;
        }

        def = new KeyDef(keyCode);
        _keyDefCache.Add(def.name, def);
        return def;
    }

    /// <summary>
    /// Returns a Copy of the stored default, so a caller can edit it without changing the defaults
    /// table. A control with no default gets an empty mapping that carries only its name.
    /// </summary>
    public UserKeyMapping GetDefaultUserMapping(MappingDef mappingDef)
    {
        UserKeyMapping defaultMapping = _defaultUserMappings.keyMappings.Find((m) =>
        {
            return m.mappingDefName == mappingDef.name;
        });

        if (defaultMapping != null)
        {
            return defaultMapping.Copy();
        }

        return new UserKeyMapping(mappingDef.name);
    }

    /// <summary>
    /// A control that is not in the allowable list yields an empty list.
    /// </summary>
    public List<KeyDef> GetKeysMappedToControl(InputManager.Controls control)
    {
        MappingDef mappingDef = GetUserMappingDef(control);

        if (mappingDef == null)
        {
            return new List<KeyDef>(0);
        }

        return GetKeysMappedToControl(mappingDef.name);
    }

    /// <summary>
    /// Reads the currently applied bindings, not preferences or defaults, and drops any name that
    /// does not resolve to a KeyDef.
    /// </summary>
    public List<KeyDef> GetKeysMappedToControl(string mappingDefName)
    {
        UserKeyMapping mapping = _currentUserMappings.Find((m) =>
        {
            return m.mappingDefName == mappingDefName;
        });

        if (mapping == null)
        {
            return new List<KeyDef>(0);
        }

        List<KeyDef> keys = new List<KeyDef>(mapping.keyDefNames.Count);

        foreach (var keyDefName in mapping.keyDefNames)
        {
            KeyDef def = GetKeyDef(keyDefName);

            if (def != null)
            {
                keys.Add(def);
            }
        }

        return keys;
    }

    /// <summary>
    /// Overload for controls that send several gestures per key.
    /// </summary>
    private void AddAllowableUserMapping(InputManager.Controls control, InputGesture[] gesturesToSend, bool isDirectional = false, bool doesRepeat = false)
    {
        MappingDef def = new MappingDef(control, gesturesToSend, isDirectional, doesRepeat);
        _allowableUserMappings.Add(def);
    }

    /// <summary>
    /// Wraps the single gesture in a one-element array.
    /// </summary>
    private void AddAllowableUserMapping(InputManager.Controls control, InputGesture gestureToSend, bool isDirectional = false, bool doesRepeat = false)
    {
        MappingDef def = new MappingDef(control, new InputGesture[] { gestureToSend }, isDirectional, doesRepeat);
        _allowableUserMappings.Add(def);
    }

    /// <summary>
    /// Skips controls that are not allowable and keys that are None. A control whose keys are all
    /// None still gets an entry with no keys.
    /// </summary>
    private void AddDefaultUserMapping(InputManager.Controls control, params KeyCode[] keyCodes)
    {
        MappingDef mappingDef = GetUserMappingDef(control);

        if (mappingDef != null)
        {
            UserKeyMapping mapping = new UserKeyMapping(mappingDef.name);

            foreach (var keyCode in keyCodes)
            {
                KeyDef keyDef = GetKeyDef(keyCode);

                if (keyDef != null)
                {
                    mapping.AddKey(keyDef);
                }
            }

            _defaultUserMappings.keyMappings.Add(mapping);
        }
    }

    /// <summary>
    /// Matches by enum value, and the first match wins.
    /// </summary>
    private MappingDef GetUserMappingDef(InputManager.Controls control)
    {
        foreach (var def in _allowableUserMappings)
        {
            if (def.control == control)
            {
                return def;
            }
        }

        return null;
    }

    /// <summary>
    /// Preference updates are dropped until AllowUserMappingsFromPreferences has been called.
    /// </summary>
    private void HandleKeyMappingsChanged(UserKeyMappings newUserMappings)
    {
        if (_allowFromPreferences)
        {
            SetUserMappings(newUserMappings);
        }
    }

    /// <summary>
    /// Rebuilds the applied bindings for every allowable control. Each control takes its keys from
    /// its preference entry, or from its default when there is none. Keys found in both the old and
    /// new sets keep their core mappings, new keys are registered, and keys found only in the old
    /// set are unregistered. Calling this directly bypasses the preferences gate.
    /// </summary>
    public void SetUserMappings(UserKeyMappings newUserMappings)
    {
        // The previous list is kept so its core mappings can be carried over or removed.
        List<CurrentUserKeyMapping> prevMappings = _currentUserMappings;
        _currentUserMappings = new List<CurrentUserKeyMapping>();

        foreach (var mappingDef in _allowableUserMappings)
        {
            UserKeyMapping prefMapping = newUserMappings.keyMappings.Find((m) =>
            {
                return m.mappingDefName == mappingDef.name;
            });

            UserKeyMapping defaultMapping = _defaultUserMappings.keyMappings.Find((m) =>
            {
                return m.mappingDefName == mappingDef.name;
            });

            CurrentUserKeyMapping currMapping = prevMappings.Find((m) =>
            {
                return m.mappingDefName == mappingDef.name;
            });

            // A preference entry replaces the default entirely, even when it has no keys;
            // preferences listing only Return for Submit drop E.
            if (prefMapping == null)
            {
                prefMapping = defaultMapping;
            }

            if (prefMapping == null)
            {
                // Not in preferences
                // Not in defaults
                // Then this mapping def has no default mappings
                // Note that it could be within prevMappings, so it is 
                // moved from prevMappings to the current so we know not 
                // remove the mapping later

                if (currMapping != null)
                {
                    prevMappings.Remove(currMapping);
                    _currentUserMappings.Add(currMapping);
                }
                continue;
            }

            // The entry is added even if none of its keys resolve, so the control stays tracked.
            CurrentUserKeyMapping newMapping = new CurrentUserKeyMapping(mappingDef.name);
            _currentUserMappings.Add(newMapping);

            foreach (var keyDefName in prefMapping.keyDefNames)
            {
                KeyDef keyDef = GetKeyDef(keyDefName);

                if (keyDef != null)
                {
                    // Suppose the old Left had A and LeftArrow and the new one has A and J. A
                    // moves over with its core mappings, J is registered fresh, and LeftArrow
                    // stays in the old entry for the cleanup loop.
                    if (currMapping != null && currMapping.HasKey(keyDefName))
                    {
                        // Moves ownership of the existing core mappings. Removing the key from
                        // currMapping afterwards stops the cleanup loop from unregistering them.
                        newMapping.AddKey(keyDef, currMapping.GetCoreMappings(keyDefName));
                        currMapping.RemoveKey(keyDefName);
                    }
                    else
                    {
                        AddUserMapping(newMapping, keyDef, mappingDef);
                    }
                }
            }

            // Any keys left in the old entry are absent from the new set, so their core mappings
            // are unregistered. The loop depends on RemoveUserMapping removing the key so that the
            // count falls.
            if (currMapping != null)
            {
                while (currMapping.keyDefNames.Count > 0)
                {
                    RemoveUserMapping(currMapping, currMapping.keyDefNames[0]);
                }
            }
        }
    }

    /// <summary>
    /// Registers one core button mapping per gesture of the control, casting the control enum to
    /// MappingID, and records the results under this key so they can be removed later.
    /// </summary>
    private void AddUserMapping(CurrentUserKeyMapping prefMapping, KeyDef keyDef, MappingDef mappingDef)
    {
        List<CoreInputControlMapping> coreMappings = new List<CoreInputControlMapping>(mappingDef.gesturesToSend.Length);

        foreach (var gesture in mappingDef.gesturesToSend)
        {
            // Add a new button map with the same button with a different gesture
            CoreInputControlMapping coreMapping = _inputManager.AddButtonMapping((MappingID)mappingDef.control, keyDef.keyCode, gesture, InputFilter.None, mappingDef.isDirectional, mappingDef.doesRepeat);

            // A null result is left out, so a key may own fewer core mappings than the control has
            // gestures.
            if (coreMapping != null)
            {
                coreMappings.Add(coreMapping);
            }
        }

        prefMapping.AddKey(keyDef, coreMappings);
    }

    /// <summary>
    /// Unregisters every core mapping the key owns, then removes the key from the entry.
    /// </summary>
    private void RemoveUserMapping(CurrentUserKeyMapping prefMapping, string keyDefName)
    {
        foreach (var coreMapping in prefMapping.GetCoreMappings(keyDefName))
        {
            _inputManager.RemoveMapping(coreMapping);
        }

        prefMapping.RemoveKey(keyDefName);
    }
}
