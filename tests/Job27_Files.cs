using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LansaLix;
using LansaLix.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Job 27, files from and to the backend: the FileCacheManager that keeps runs which could not be uploaded and sends
    /// them later, and the patch notes PatchNotesUI fetches.
    /// </summary>
    public class Job27_Files : GameTest
    {
        private static RunAggregateData Run(string id, string player, int score)
        {
            var run = ScriptableObject.CreateInstance<RunAggregateData>();
            JsonUtility.FromJsonOverwrite("{\"id\":\"" + id + "\",\"analyticsPlayerId\":\"" + player + "\",\"runType\":\"Class\",\"score\":" + score + ",\"isFull\":true}", run);
            return run;
        }

        private static FileCacheManager BootWithSession()
        {
            Assert.True(WaitFor(() => !string.IsNullOrEmpty(HadesNetworkCaller.AuthorizationToken)), "no backend session");
            return Find<FileCacheManager>();
        }

        private static void ProcessCache(FileCacheManager files)
        {
            files.ProcessSaveFiles();
            Assert.True(WaitFor(() => !files.ProcessingSaveFileCache), "cache pass did not end");
        }

        [Fact]
        public void CachedRunIsUploadedLater_AndPatchNotesAreShown()
        {
            Boot();
            FileCacheManager files = BootWithSession();
            string me = Find<SaveManager>().GetAnalyticsUserId();

            // A run whose upload failed is kept on disk (SaveManager.SendToNetwork) and sent on the next pass.
            files.AddSaveDataToCache(Run("cached-run", me, 321));
            Assert.True(files.HasSaveFilesToUpload);
            Assert.Single(Directory.GetFiles(Platform.SaveDir.GetFileCacheDirectory()));
            ProcessCache(files);

            Assert.False(files.HasSaveFilesToUpload);
            Assert.Empty(Directory.GetFiles(Platform.SaveDir.GetFileCacheDirectory()));
            BackendStandIn.StoredRun stored = Assert.Single(BackendStandIn.Runs, r => r.Id == "cached-run");
            Assert.Equal(me, stored.OwnerId);
            Assert.False(stored.IsPublic);

            BackendStandIn.SeedPatchNotes("  Build 2: the pyre burns brighter.  ");
            TMP_Text label = OpenPatchNotes();
            Assert.True(WaitFor(() => label.text == "Build 2: the pyre burns brighter."), "patch notes shown: " + label.text);
        }

        /// <summary>
        /// A cache pass: an unreadable entry is dropped without an attempt, a run the server refuses (400) is dropped, a
        /// stored one is removed; without a connection the pass stops and keeps the entry. Without patch notes the
        /// dialog shows its "no notes" text instead of staying on "retrieving".
        /// </summary>
        [Fact]
        public void CachePassDropsBadEntriesAndKeepsRunsWhileOffline()
        {
            Boot();
            FileCacheManager files = BootWithSession();
            string me = Find<SaveManager>().GetAnalyticsUserId();
            string cacheDir = Platform.SaveDir.GetFileCacheDirectory();

            files.AddSaveDataToCache(Run("", me, 5));
            files.AddSaveDataToCache(Run("good-run", me, 50));
            File.WriteAllText(Path.Combine(cacheDir, "0000-corrupt.cache"), "{ this is not a run");
            // A new cache for the player reads what is on disk, as on the next launch.
            files.Initialize(Find<SaveManager>());
            ProcessCache(files);

            Assert.False(files.HasSaveFilesToUpload);
            Assert.Equal(new[] { "good-run" }, BackendStandIn.Runs.Select(r => r.Id).ToArray());

            files.AddSaveDataToCache(Run("offline-run", me, 60));
            BackendStandIn.Stop();
            ProcessCache(files);
            Assert.True(files.HasSaveFilesToUpload);
            Assert.Single(Directory.GetFiles(cacheDir));

            AddEnglishTerm("PatchNotes_None", "No patch notes");
            TMP_Text label = OpenPatchNotes();
            Assert.True(WaitFor(() => label.text == "No patch notes"), "patch notes shown: " + label.text);
        }

        /// <summary>
        /// Files posted through NetworkCaller.Post go up as multipart also when the payload is a ready string (it travels
        /// as the "content" section) or absent (the files go alone).
        /// </summary>
        [Fact]
        public void FormFilesArePostedWithAStringOrNoPayload()
        {
            Boot();
            Assert.True(WaitFor(() => BackendStandIn.Sessions.Any(s => s.Token == HadesNetworkCaller.AuthorizationToken)), "no backend session");
            int before = BackendStandIn.Feedback.Count;
            int requestsBefore = BackendStandIn.Requests.Count(r => r.Path == "/api/v1/feedback");
            foreach (string payload in new[] { "{\"feedbackText\":\"cards vanish\"}", null })
            {
                NetworkCaller.Post(new NetworkCaller.NetworkRequest
                {
                    route = ApiNetworkRoute.Feedback,
                    version = AppManager.EnvironmentConfig.ApiVersion,
                    authorizationToken = HadesNetworkCaller.AuthorizationToken,
                    toSend = payload,
                    formDataFiles = new List<FormDataFile> { new FormDataFile { FileName = "capture.jpg", Bytes = new byte[] { 1, 2, 3 }, Key = MultipartFormDataKey.Screenshot } },
                    runAsync = true,
                });
            }

            Assert.True(WaitFor(() => BackendStandIn.Requests.Count(r => r.Path == "/api/v1/feedback") == requestsBefore + 2), "requests not sent");
            BackendStandIn.Report report = Assert.Single(BackendStandIn.Feedback.Skip(before));
            Assert.Contains("cards vanish", report.ContentJson);
            Assert.Equal(new byte[] { 1, 2, 3 }, Assert.Single(report.Files).Bytes);
            Assert.All(BackendStandIn.Requests.Where(r => r.Path == "/api/v1/feedback").Skip(requestsBefore), r => Assert.StartsWith("(multipart", r.Body));
        }

        /// <summary>The patch notes dialog as its prefab holds it: a scroll view with a text label.</summary>
        private static TMP_Text OpenPatchNotes()
        {
            var go = new GameObject("PatchNotes");
            go.SetActive(false);
            var ui = go.AddComponent<PatchNotesUI>();
            var text = new GameObject("Label").AddComponent<TextMeshProUGUI>();
            text.transform.SetParent(go.transform, false);
            Set(ui, "label", text);
            Set(ui, "scrollRect", go.AddComponent<ScrollRect>());
            Set(ui, "retrievingNotesKey", "PatchNotes_Retrieving");
            Set(ui, "noNotesKey", "PatchNotes_None");
            go.SetActive(true);
            Frames(1);
            return text;
        }

        private static void AddEnglishTerm(string key, string text)
        {
            I2.Loc.LocalizationManager.UpdateSources();
            I2.Loc.LanguageSourceData source = I2.Loc.LocalizationManager.Sources[0];
            source.AddLanguage("English", "en");
            source.AddTerm(key).Languages[source.GetLanguageIndex("English")] = text;
            I2.Loc.LocalizationManager.CurrentLanguage = "English";
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
