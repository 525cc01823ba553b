using System;
using System.Linq;
using I2.Loc;
using LansaLix.Audio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 18, audio: the game's cues and battle music play through the sound manager and the audio system; the rules
    /// under it (cues held back when repeated, the source pools, volumes from the preferences, the adaptive battle
    /// music driver).
    /// </summary>
    public class Job18_Audio : GameTest
    {
        public override void Dispose()
        {
            base.Dispose();
            LocKit.Clear();
        }

        private static AudioSource[] Playing(SoundManager sound, string clipPrefix)
        {
            return sound.GetComponentsInChildren<AudioSource>(true).Where(s => s.isPlaying && s.clip != null && s.clip.name.StartsWith(clipPrefix)).ToArray();
        }

        private static CoreAudioSystemData Data(SoundManager sound)
        {
            return UiKit.Get<CoreAudioSystemData>(sound.GetComponent<CoreAudioSystem>(), "AudioSystemData");
        }

        [Fact]
        public void CuesAndBattleMusicPlayThroughTheSoundManager()
        {
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            LocKit.Term(main, "Track_Battle1", "Ride of the Pyre");
            Boot();
            SoundManager sound = UiKit.GiveAudioContent();
            Frames(2);

            SoundManager.PlaySfxSignal.Dispatch("UI_Click");
            Assert.Single(Playing(sound, "UI_Click"));
            // The 1 s clip ends and its source goes back to the pool.
            EngineLoop.RunFrames(12, 0.1f);
            Assert.Empty(Playing(sound, "UI_Click"));
            Assert.DoesNotContain(sound.GetComponentsInChildren<AudioSource>(true), s => s.clip != null && s.clip.name == "UI_Click");

            string announced = null;
            Action<string> onTrack = name => announced = name;
            SoundManager.BattleMusicChanged.AddListener(onTrack);
            try
            {
                sound.PlayBattleMusic(0.2f);
                EngineLoop.RunFrames(5, 0.1f);
            }
            finally
            {
                SoundManager.BattleMusicChanged.RemoveListener(onTrack);
            }
            Assert.Equal("Ride of the Pyre", sound.currentTrackName);
            Assert.Equal("Ride of the Pyre", announced);
            // Both layers of the track loop together, faded in on the first music slot.
            Assert.Equal(2, Playing(sound, "Battle1_").Length);
            Assert.All(Playing(sound, "Battle1_"), s => Assert.True(s.loop));
            Assert.Equal("Track1", Data(sound).MusicMixer.currentSnapshot.name);

            sound.StopMusic(0.2f);
            EngineLoop.RunFrames(5, 0.1f);
            Assert.Empty(Playing(sound, "Battle1_"));
            Assert.Null(sound.currentTrackName);
            Assert.Equal("Mute", Data(sound).MusicMixer.currentSnapshot.name);
        }

        [Fact]
        public void RepeatedCuesAreHeldBack()
        {
            Boot();
            SoundManager sound = UiKit.GiveAudioContent();
            Frames(2);

            // The same cue again within 0.02 s does not stack.
            Assert.NotEqual(0, sound.PlaySfx("UI_Click").Handle);
            Assert.Equal(0, sound.PlaySfx("UI_Click").Handle);
            EngineLoop.RunFrames(1, 0.05f);
            Assert.NotEqual(0, sound.PlaySfx("UI_Click").Handle);

            // While a gate is held, each cue plays once; it plays again only when every gate is released.
            int first = sound.IgnoreDuplicateSoundCues();
            int second = sound.IgnoreDuplicateSoundCues();
            Assert.NotEqual(first, second);
            EngineLoop.RunFrames(1, 0.05f);
            Assert.NotEqual(0, sound.PlaySfx("UI_Click").Handle);
            EngineLoop.RunFrames(1, 0.05f);
            Assert.Equal(0, sound.PlaySfx("UI_Click").Handle);
            sound.ReleaseIgnoreDuplicateCuesHandle(SoundManager.INVALID_SOUND_GATE);
            sound.ReleaseIgnoreDuplicateCuesHandle(first);
            Assert.Equal(0, sound.PlaySfx("UI_Click").Handle);
            sound.ReleaseIgnoreDuplicateCuesHandle(second);
            Assert.NotEqual(0, sound.PlaySfx("UI_Click").Handle);

            // A cue the data does not have plays nothing.
            Assert.Equal(0, sound.PlaySfx("UI_Unknown").Handle);
        }

        [Fact]
        public void NormalCuesRunOutOfSourcesWhileMustPlayCuesTakeTheOneFurthestThrough()
        {
            Boot();
            var cues = Enumerable.Range(0, 21).Select(i => UiKit.Cue("Hit" + i, 5f)).ToList();
            cues.Add(UiKit.Cue("Long", 4f));
            cues.Add(UiKit.Cue("Short", 2f));
            cues.Add(UiKit.Cue("Alarm", 1f));
            SoundManager sound = UiKit.GiveAudioContent(cues.ToArray());
            Frames(2);

            for (int i = 0; i < 20; i++)
            {
                Assert.NotEqual(0, sound.PlaySfx("Hit" + i).Handle);
            }
            Assert.Equal(0, sound.PlaySfx("Hit20").Handle);

            Assert.NotEqual(0, sound.PlaySfx("Long", AudioSfxPriority.MustPlay).Handle);
            Assert.NotEqual(0, sound.PlaySfx("Short", AudioSfxPriority.MustPlay).Handle);
            // 1.5 s on: Short is 75% through, Long 37.5%; the third must-play cue takes Short's source.
            EngineLoop.RunFrames(15, 0.1f);
            Assert.NotEqual(0, sound.PlaySfx("Alarm", AudioSfxPriority.MustPlay).Handle);
            Assert.Single(Playing(sound, "Alarm"));
            Assert.Single(Playing(sound, "Long"));
            Assert.Empty(Playing(sound, "Short"));
        }

        [Fact]
        public void VolumePreferencesReachTheMixerInDecibels()
        {
            Boot();
            SoundManager sound = UiKit.GiveAudioContent();
            PreferencesManager prefs = UiKit.BootWithPreferences();
            AudioMixer mixer = Data(sound).MainMixer;
            float Db(string name) { mixer.GetFloat(name, out float v); return v; }

            // Full volume is the mixer's own level (0 dB here); the global volume scales both channels.
            Assert.Equal(0f, Db("SfxVolume"), 3);
            prefs.GlobalAudioVolume = 0.5f;
            prefs.SfxAudioVolume = 0.8f;
            Assert.Equal(20f * (float)Math.Log10(0.4), Db("SfxVolume"), 3);
            Assert.Equal(20f * (float)Math.Log10(0.5), Db("MusicVolume"), 3);

            // Muted is the floor of -80 dB.
            prefs.MusicAudioMuted = true;
            Assert.Equal(-80f, Db("MusicVolume"), 3);
            prefs.GlobalAudioMuted = true;
            Assert.Equal(-80f, Db("SfxVolume"), 3);
            prefs.GlobalAudioMuted = false;
            prefs.SfxAudioVolume = 0f;
            Assert.Equal(-80f, Db("SfxVolume"), 3);
        }

        [Fact]
        public void TheBattleMusicDriverStartsAndEndsTheBattleMusic()
        {
            LanguageSourceData main = LocKit.Reset(("English", "en", 0));
            LocKit.Term(main, "Track_Battle2", "Boss Theme");
            Boot();
            SoundManager sound = UiKit.GiveAudioContent(UiKit.Cue("BattleWinStinger", 3f));
            PreferencesManager prefs = UiKit.BootWithPreferences();
            var driver = new AdaptiveCombatMusicDriver(null, null, Find<SaveManager>());
            try
            {
                driver.StartBattle("Battle2");
                EngineLoop.RunFrames(3, 0.1f);
                Assert.Equal("Boss Theme", sound.currentTrackName);
                Assert.Equal(2, Playing(sound, "Battle2_").Length);

                // A lost Hell Rush battle ends the music without the stinger.
                driver.FinishBattle(false, RunType.Matchmaker);
                EngineLoop.RunFrames(12, 0.1f);
                Assert.Empty(Playing(sound, "Battle2_"));
                Assert.Empty(Playing(sound, "BattleWinStinger"));

                // A won battle plays the stinger, unless the music is muted.
                driver.FinishBattle(true, RunType.Class);
                Assert.Single(Playing(sound, "BattleWinStinger"));
                EngineLoop.RunFrames(35, 0.1f);
                prefs.MusicAudioMuted = true;
                driver.FinishBattle(true, RunType.Class);
                Assert.Empty(Playing(sound, "BattleWinStinger"));
            }
            finally
            {
                driver.ClearMemory();
            }
        }
    }
}
