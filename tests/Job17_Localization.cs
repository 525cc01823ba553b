/*
 * Tests for localization: each test fills the I2 main source with a few languages and terms
 * through LocKit, boots what it needs, then checks the text that Localize, LocalizationUtil,
 * TextPlurals, CustomRichTextUtil and the card text replacements produce. LocKit.Reset must run
 * before LocKit.Term, since it clears the sources, adds the languages and makes the first one
 * current. The current language, signal listeners and parameter handlers are global, so tests that
 * change them put them back in a finally block. Dispose clears the sources after the base teardown
 * so no test's terms reach the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using I2.Loc;
using LansaLix;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 17, localization: the language chosen in the preferences becomes the language of the game's text; the rules
    /// under it (plural forms, text replacements, rich-text animation tags, card text values, global replacements).
    /// </summary>
    public class Job17_Localization : GameTest
    {
        public override void Dispose()
        {
            base.Dispose();
            // Runs after the base teardown so the sources are empty again whatever terms this test
            // added.
            LocKit.Clear();
        }

        [Fact]
        public void TheChosenLanguageBecomesTheLanguageOfTheText()
        {
            // German is added but flagged disabled, so it is left out of SupportedLanguages and
            // choosing it in the preferences is ignored.
            LanguageSourceData main = LocKit.Reset(("English", "en", 0), ("French", "fr", 0), ("German", "de", (byte)eLanguageDataFlags.DISABLED));
            // Texts go in the order the languages were added: English, French, German.
            LocKit.Term(main, "Menu_Play", "Play", "Jouer", "Spielen");
            // The French format wraps the key name in guillemets, which is the only difference in
            // the French Tip_Map result below.
            LocKit.Term(main, "TextFormat_KeyMapping", "<{0}>", "«{0}»");
            // Not translated: French shows the English text, with its own key format.
            LocKit.Term(main, "Tip_Map", "Map {[Key.Minimap]}, gain [Armor] 2.");
            Boot();
            PreferencesManager prefs = UiKit.BootWithPreferences();
            // Before any binding change the minimap token shows the default key M; the same pass
            // turns [Armor] into a keyword token and bolds the number after it.
            Assert.Equal("Map <M>, gain {[Armor]} <b>2</b>.", "Tip_Map".Localize());
            UserKeyMappings mine = prefs.KeyMappings;
            // Builds a Minimap mapping bound to K, adds it to the set read from the preferences
            // and writes the set back through the KeyMappings setter; the next assert expects K
            // from then on.
            var minimap = new UserKeyMapping(InputManager.Controls.Minimap.ToString());
            minimap.AddKey(Find<InputManager>().GetUserKeyMappingHelper().GetKeyDef(KeyCode.K));
            mine.Add(minimap);
            prefs.KeyMappings = mine;
            Assert.Equal("Map <K>, gain {[Armor]} <b>2</b>.", "Tip_Map".Localize());
            LanguageManager languages = Find<LanguageManager>();
            // Only the two enabled languages are listed, in the order they were added.
            Assert.Equal(new[] { "en", "fr" }, languages.SupportedLanguages.Select(l => l.languageCode).ToArray());
            Assert.Equal("LanguageName_fr", languages.SupportedLanguages[1].languageNameKey);

            // Counts LanguageChanged dispatches; the listener is removed in finally so it does not
            // outlive the test.
            int changes = 0;
            Action changed = () => changes++;
            CoreSignals.LanguageChanged.AddListener(changed);
            try
            {
                prefs.Language = "fr";
                Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
                Assert.Equal("Jouer", "Menu_Play".Localize());
                Assert.Equal("Map «K», gain {[Armor]} <b>2</b>.", "Tip_Map".Localize());
                // A single switch from en to fr raises the signal exactly once.
                Assert.Equal(1, changes);

                // A disabled or unknown language is ignored, and the same one again changes nothing.
                prefs.Language = "de";
                // xx names no language in the source.
                prefs.Language = "xx";
                // fr is already current, so this is a repeat.
                prefs.Language = "fr";
                Assert.Equal("fr", LocalizationManager.CurrentLanguageCode);
                // None of the three assignments raised the signal.
                Assert.Equal(1, changes);
                // The rejected values are not kept in the preference either.
                Assert.Equal("fr", prefs.Language);
            }
            finally
            {
                CoreSignals.LanguageChanged.RemoveListener(changed);
                // Puts English back for the tests that follow.
                LocalizationManager.CurrentLanguage = "English";
            }
        }

        [Fact]
        public void KeyTokensShowTheKeysTheLoadedPreferencesBind()
        {
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            LocKit.Term(main, "TextFormat_KeyMapping", "<{0}>");
            LocKit.Term(main, "Tip_OpenMap", "Open the map with {[Key.Minimap]}");
            Boot();
            // The player bound the map to K in an earlier session; until the preferences load, the default key shows.
            ISaveDir dir = AppManager.PlatformServices.SaveDir;
            // Makes sure the directory exists so the write below does not fail on a fresh save
            // dir.
            Directory.CreateDirectory(dir.GetPreferencesDirectory());
            // The mapping set is nested under keyMappings twice; the entry binds the Minimap
            // control to K.
            File.WriteAllText(Path.Combine(dir.GetPreferencesDirectory(), "preferences.json"),
                "{\"keyMappings\": {\"keyMappings\": [{\"mappingDefName\": \"Minimap\", \"keyDefNames\": [\"K\"]}]}}");
            // Writing the file alone changes nothing: the default M still shows.
            Assert.Equal("Open the map with <M>", "Tip_OpenMap".Localize());
            UiKit.BootWithPreferences();
            // Once the preferences load the file, the token shows K.
            Assert.Equal("Open the map with <K>", "Tip_OpenMap".Localize());
        }

        /// <summary>
        /// Columns: raw translation, main text, One form, Few form, rebuilt translation. Row 2:
        /// only spaces after the Few tag make a blank form, so Few falls back to the main text and
        /// the rebuild drops it. Row 3: the tag is read without regard to case (I2P_ONE is One and
        /// is rebuilt as i2p_One), the dashes of Many count as not applicable, and Few falls back
        /// to the empty main text. Row 4: One falls back to x.
        /// </summary>
        [Theory]
        [InlineData("Main", "Main", "Main", "Main", "Main")]
        [InlineData("cards[i2p_One]card[i2p_Few]   ", "cards", "card", "cards", "cards[i2p_One]card")]
        [InlineData("[i2p_Zero]none[I2P_ONE]one[i2p_Many]----------", "", "one", "", "[i2p_Zero]none[i2p_One]one")]
        [InlineData("x[i2p_Few]few", "x", "x", "few", "x[i2p_Few]few")]
        public void PluralFormsAreSplitAndRebuilt(string translation, string main, string one, string few, string rebuilt)
        {
            var plurals = new TextPlurals(translation);
            Assert.Equal(main, plurals.GetMainText());
            Assert.Equal(one, plurals.GetPluralText(ePluralType.One));
            Assert.Equal(few, plurals.GetPluralText(ePluralType.Few));
            // A blank or not-applicable form does not count as a form.
            Assert.False(plurals.HasPlural(ePluralType.Many));
            Assert.Equal(rebuilt, plurals.GenerateTranslation());
            // Without the fallback, a form that is absent gives an empty string rather than the
            // main text.
            Assert.Equal("", plurals.GetPluralText(ePluralType.Two, useFallbackText: false));
        }

        [Fact]
        public void KeywordsNumbersAndKeysAreMarkedUpInTranslations()
        {
            // INSERT_NOBRS on French is what makes the third case wrap keyword and number in nobr.
            LanguageSourceData main = LocKit.Reset(("English", "en", 0), ("French", "fr", (byte)eLanguageDataFlags.INSERT_NOBRS));
            // Both languages use the angle-bracket key format, so the key cases do not depend on
            // the language.
            LocKit.Term(main, "TextFormat_KeyMapping", "<{0}>", "<{0}>");
            Boot();

            // The Cheat case expects two spaces: with no key bound to Cheat the token becomes
            // nothing and the key format is not applied at all.
            var cases = new[]
            {
                // Plain brackets become keyword tokens; the number after a keyword is bold.
                (language: "English", text: "Gain [Armor] 3.", expected: "Gain {[Armor]} <b>3</b>."),
                // A keyword and its number on two lines are not joined.
                (language: "English", text: "Gain [Armor]\n3 more.", expected: "Gain {[Armor]}\n3 more."),
                // Languages that keep them together get nobr around keyword and number.
                (language: "French", text: "Gagne [Armure] 4.", expected: "Gagne <nobr>{[Armure]} <b>4</b></nobr>."),
                // A key token names the first key of the control.
                (language: "English", text: "Press {[Key.Deck]} for the deck", expected: "Press <Z> for the deck"),
                (language: "English", text: "Press {[Key.Cheat]} to cheat", expected: "Press  to cheat"),
            };
            try
            {
                foreach (var c in cases)
                {
                    // Set per case because the replacements read the current language.
                    LocalizationManager.CurrentLanguage = c.language;
                    string text = c.text;
                    // The string is rewritten in place through ref; the original case text is left
                    // alone.
                    LocalizationUtil.ApplyTranslationReplacements(ref text);
                    Assert.Equal(c.expected, text);
                }
            }
            finally
            {
                LocalizationManager.CurrentLanguage = "English";
            }
        }

        [Fact]
        public void AnimationTagsAreTakenOutOfDialogueText()
        {
            // Parse is handed the label through AdditionalParams, so one label is made and reused
            // for every case.
            TextMeshProUGUI label = new GameObject("label").AddComponent<TextMeshProUGUI>();
            // Both anim and animate tags are removed with their content kept, an unknown animation
            // name such as nope is removed too, and other rich-text tags such as b are left in
            // place.
            var cases = new[]
            {
                (text: "a<anim=wave>bc</anim>d", expected: "abcd"),
                (text: "<b>Hi</b> <animate=grow>there</animate>!", expected: "<b>Hi</b> there!"),
                (text: "x<anim=nope>y</anim>z<anim=shake>!</anim>", expected: "xyz!"),
                (text: "no tags", expected: "no tags"),
            };
            foreach (var c in cases)
            {
                label.text = c.text;
                string parsed = CustomRichTextUtil.Parse(c.text, new CustomRichTextUtil.AdditionalParams { textLabel = label });
                Assert.Equal(c.expected, parsed);
            }
        }

        [Fact]
        public void CardTextTakesItsNumbersFromTheCardsEffects()
        {
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            // The One plural form is chosen from effect0's power: 1 gives card, 3 gives cards.
            LocKit.Term(main, "Card_Draw", "Draw {[effect0.power]} cards[i2p_One]Draw {[effect0.power]} card");
            // effect1 is negative and shown by absolute value, effect2 is a range, and effect7
            // lies past the three effects.
            LocKit.Term(main, "Card_Hurt", "Take {[effect1.powerabs]} damage, gain {[effect2.minpower]}-{[effect2.maxpower]} gold{[effect7.power]}");

            CardData card = ScriptableObject.CreateInstance<CardData>();
            var draw = new CardEffectData();
            var hurt = new CardEffectData();
            var gold = new CardEffectData();
            // UiKit.Set assigns the named field directly; the effects get a power of 1, -2 and the
            // range 5 to 9.
            UiKit.Set(draw, "paramInt", 1);
            UiKit.Set(hurt, "paramInt", -2);
            UiKit.Set(gold, "useIntRange", true);
            UiKit.Set(gold, "paramMinInt", 5);
            UiKit.Set(gold, "paramMaxInt", 9);
            UiKit.Set(card, "effects", new List<CardEffectData> { draw, hurt, gold });
            // The context stands for the card when Localize fills parameters and picks the plural
            // form.
            var context = new CardEffectLocalizationContext(card);

            Assert.Equal("Draw 1 card", "Card_Draw".Localize(context));
            // The context was made before this change, yet the next result uses 3, so it reads the
            // card's values at each call.
            UiKit.Set(draw, "paramInt", 3);
            Assert.Equal("Draw 3 cards", "Card_Draw".Localize(context));
            // Out of range effects are left as written.
            Assert.Equal("Take 2 damage, gain 5-9 gold{[effect7.power]}", "Card_Hurt".Localize(context));

            // Names match without regard to case, so Effect1.Power gives -2; power on a range,
            // minpower on a single value, an index past the effects, a trait prefix, a missing
            // field and a bare name all give null.
            var cases = new[]
            {
                (param: "Effect1.Power", value: (int?)-2),
                (param: "effect2.power", value: (int?)null),      // a range has only min and max
                (param: "effect0.minpower", value: (int?)null),   // and a single value has no min
                (param: "effect3.power", value: (int?)null),
                (param: "trait0.power", value: (int?)null),
                (param: "effect0", value: (int?)null),
                (param: "gold", value: (int?)null),
            };
            foreach (var c in cases)
            {
                // int? equality lets null match null; the parameter name is the failure message,
                // and none of these lookups reports the value as modified.
                Assert.True(c.value == CardTextReplacements.GetCardTextReplacementIntegerValue(card, null, null, null, c.param, out bool modified), c.param);
                Assert.False(modified);
            }
            // Negative numbers are kept on one line.
            Assert.Equal("<nobr>-2</nobr>", CardState.GetCardTextReplacementValue(card, null, null, null, "effect1.power"));
        }

        [Fact]
        public void GlobalReplacementsFillKeywordsUnlessTheContextDoes()
        {
            LanguageSourceData main = LocKit.Reset(("English", "en", 0), ("French", "fr", 0));
            LocKit.Term(main, "Keyword_Ember", "Ember", "Braise");
            LocKit.Term(main, "Tip_Spend", "Spend {[Ember]} on {[Target]}", "Dépensez {[Ember]} pour {[Target]}");
            var data = ScriptableObject.CreateInstance<ReplacementStringsData>();
            // Two entries share the keyword Ember; the asserts below expect Keyword_Ember's text,
            // so the second entry does not take its place.
            UiKit.Get<Malee.ReorderableArray<ReplacementStringData>>(data, "_replacementStrings").Add(LocKit.Replacement("Ember", "Keyword_Ember"));
            UiKit.Get<Malee.ReorderableArray<ReplacementStringData>>(data, "_replacementStrings").Add(LocKit.Replacement("Ember", "Keyword_Other"));
            // Registering makes the replacements apply to every Localize call; the finally block
            // unregisters the handler so later tests do not get them.
            var handler = new LocalizationGlobalParameterHandler(data, useDict: true);
            handler.Register();
            try
            {
                // Target has no replacement entry, so its token is left as written.
                Assert.Equal("Spend Ember on {[Target]}", "Tip_Spend".Localize());
                LocalizationManager.CurrentLanguage = "French";
                // The replacement term is looked up in the current language, giving Braise in
                // French.
                Assert.Equal("Dépensez Braise pour {[Target]}", "Tip_Spend".Localize());
                // Values the context supplies win over the global replacement and also fill
                // Target.
                Assert.Equal("Dépensez feu pour toi", "Tip_Spend".Localize(new LocKit.Context(new Dictionary<string, string> { { "Ember", "feu" }, { "Target", "toi" } })));
            }
            finally
            {
                handler.UnRegister();
                LocalizationManager.CurrentLanguage = "English";
            }
        }
    }

    /// <summary>The game's language sources are assets; the tests fill the I2 sources with the few terms they need.</summary>
    internal static class LocKit
    {
        /// <summary>Leaves the I2 sources empty again, as a game without its language assets has them.</summary>
        public static void Clear()
        {
            LocalizationManager.Sources.Clear();
            // Makes the manager rebuild its state from the emptied source list.
            LocalizationManager.UpdateSources();
        }

        public static LanguageSourceData Reset(params (string name, string code, byte flags)[] languages)
        {
            LocalizationManager.Sources.Clear();
            LocalizationManager.UpdateSources();
            // Indexing here relies on UpdateSources having given Sources an entry at the main
            // index again.
            LanguageSourceData main = LocalizationManager.Sources[LocalizationUtil.MainSourceIndex];
            foreach (var language in languages)
            {
                main.AddLanguage(language.name, language.code);
                // AddLanguage appends, so the last entry is the language just added; 0 sets no
                // flags.
                main.mLanguages[main.mLanguages.Count - 1].Flags = language.flags;
            }
            // The first language becomes current; at least one language must be passed, or the
            // index throws.
            LocalizationManager.CurrentLanguage = languages[0].name;
            return main;
        }

        public static void Term(LanguageSourceData source, string key, params string[] texts)
        {
            // Each text goes to the language at the same position; with fewer texts than languages
            // the rest keep what AddTerm gave them, and more texts than languages would overrun.
            TermData term = source.AddTerm(key);
            for (int i = 0; i < texts.Length; i++)
            {
                term.Languages[i] = texts[i];
            }
        }

        /// <summary>
        /// Builds a replacement entry by setting its keyword and term-key fields by name.
        /// </summary>
        public static ReplacementStringData Replacement(string keyword, string key)
        {
            var data = new ReplacementStringData();
            UiKit.Set(data, "_keyword", keyword);
            UiKit.Set(data, "_replacement", key);
            return data;
        }

        /// <summary>
        /// A fixed parameter context: it answers from the dictionary and gives null for any other
        /// parameter, leaving those to other replacements.
        /// </summary>
        public sealed class Context : ILocalizationParameterContext
        {
            private readonly Dictionary<string, string> _values;
            public Context(Dictionary<string, string> values) { _values = values; }
            public string GetLocalizationParameterValue(string param) { return _values.TryGetValue(param, out string v) ? v : null; }
            /// <summary>
            /// Gives no plural amount, so plural selection does not depend on this context.
            /// </summary>
            public int? GetLocalizationParameterPluralAmount(string param) { return null; }
        }
    }
}
