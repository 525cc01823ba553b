// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets): Addressables. There are no asset bundles
// and no content catalog here, so no key has a resource location: a load completes on the engine's next frame with
// status Failed, no asset and an InvalidKeyException, and its Completed handlers run then (driven by the engine
// stand-in's per-frame hook).
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.StandIn;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public object Key { get; private set; }

        public InvalidKeyException(object key) : base("No Addressables resource location for key " + key)
        {
            Key = key;
        }
    }

    public static class Addressables
    {
        /// <summary>Where the built Addressables content would be: "aa" under the streaming assets.</summary>
        public static string RuntimePath
        {
            get { return Application.streamingAssetsPath + "/aa"; }
        }

        /// <summary>Rewrites asset bundle paths before they are loaded (set by the game for its DLC bundles).</summary>
        public static Func<string, string> ModifyAssetBundlePathFn { get; set; }

        /// <summary>
        /// Whether the content catalog has a location for the key; path is the bundle it would load from. There is no
        /// catalog, so there is never a location and no path.
        /// </summary>
        public static bool HasResourceLocation(object key, out string path)
        {
            path = null;
            return false;
        }

        /// <summary>Starts loading the asset of the key; the operation finishes on a later frame.</summary>
        public static IAsyncOperation<TObject> LoadAsset<TObject>(object key)
        {
            LoadAssetOperation<TObject> operation = new LoadAssetOperation<TObject>(key);
            AddressablesUpdater.Enqueue(operation);
            return operation;
        }

        /// <summary>Gives back an asset a load returned. Loads return no asset here, so nothing is held to free.</summary>
        public static void ReleaseAsset<TObject>(TObject asset)
        {
        }

        internal interface IPendingOperation
        {
            int StartFrame { get; }
            void Finish();
        }

        private class LoadAssetOperation<TObject> : AsyncOperationBase<TObject>, IPendingOperation
        {
            public LoadAssetOperation(object key)
            {
                Key = key;
                StartFrame = Time.frameCount;
            }

            public int StartFrame { get; private set; }

            // No key has a location, so the load fails without an asset.
            public void Finish()
            {
                Complete(default(TObject), false, new InvalidKeyException(Key));
            }
        }

        /// <summary>Finishes the loads started on earlier frames, from the engine's per-frame hook.</summary>
        private static class AddressablesUpdater
        {
            private static readonly List<IPendingOperation> s_Pending = new List<IPendingOperation>();
            private static bool s_Hooked;

            internal static void Enqueue(IPendingOperation operation)
            {
                s_Pending.Add(operation);
                if (!s_Hooked)
                {
                    s_Hooked = true;
                    EngineLoop.OnFrame += Update;
                }
            }

            private static void Update()
            {
                int frame = Time.frameCount;
                List<IPendingOperation> due = s_Pending.FindAll(op => op.StartFrame < frame);
                if (due.Count == 0) return;
                s_Pending.RemoveAll(op => op.StartFrame < frame);
                foreach (IPendingOperation operation in due)
                {
                    operation.Finish();
                }
            }
        }
    }
}
