// Stand-in for the GOG Galaxy SDK (Galaxy.Api): a local sign-in. Init starts the "SDK", SignInGalaxy
// signs the local user of this machine in, and the registered auth listeners hear OnAuthSuccess when
// the game next calls GalaxyInstance.ProcessData(). Achievements and rich presence are recorded in
// GalaxyStandIn. IsDlcInstalled answers false unless a test sets it with
// GalaxyStandIn.SetDlcInstalledForTest. No network is used.
using System;
using System.Collections.Generic;
using System.Text;

namespace Galaxy.Api
{
    public class InitParams
    {
        public InitParams(string clientID, string clientSecret)
        {
            ClientID = clientID;
            ClientSecret = clientSecret;
        }

        public string ClientID { get; private set; }
        public string ClientSecret { get; private set; }
    }

    public class GalaxyID
    {
        private readonly ulong _value;

        public GalaxyID(ulong value)
        {
            _value = value;
        }

        public ulong ToUint64()
        {
            return _value;
        }

        public bool IsValid()
        {
            return _value != 0;
        }

        public override string ToString()
        {
            return _value.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is GalaxyID other && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }

    public enum AvatarType
    {
        AVATAR_TYPE_NONE = 0,
        AVATAR_TYPE_SMALL = 1,
        AVATAR_TYPE_MEDIUM = 2,
        AVATAR_TYPE_LARGE = 4
    }

    public abstract class IAuthListener : IDisposable
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED,
            FAILURE_REASON_GALAXY_SERVICE_NOT_AVAILABLE,
            FAILURE_REASON_GALAXY_SERVICE_NOT_SIGNED_IN,
            FAILURE_REASON_CONNECTION_FAILURE,
            FAILURE_REASON_NO_LICENSE,
            FAILURE_REASON_INVALID_CREDENTIALS,
            FAILURE_REASON_GALAXY_NOT_INITIALIZED,
            FAILURE_REASON_EXTERNAL_SERVICE_FAILURE
        }

        public abstract void OnAuthSuccess();

        public abstract void OnAuthFailure(FailureReason failureReason);

        public abstract void OnAuthLost();

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// An auth listener that registers itself on construction and unregisters on Dispose.
    /// </summary>
    public abstract class GlobalAuthListener : IAuthListener
    {
        protected GlobalAuthListener()
        {
            GalaxyInstance.AuthListeners.Add(this);
        }

        public override void Dispose()
        {
            GalaxyInstance.AuthListeners.Remove(this);
        }
    }

    public static class GalaxyInstance
    {
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        internal static readonly List<IAuthListener> AuthListeners = new List<IAuthListener>();
        private static readonly Queue<Action> _pendingCallbacks = new Queue<Action>();
        private static bool _initialized;
        private static readonly IUser _user = new IUser();
        private static readonly IFriends _friends = new IFriends();
        private static readonly IStats _stats = new IStats();
        private static readonly IApps _apps = new IApps();

        public static void Init(InitParams initParams)
        {
            if (initParams == null)
            {
                throw new Error("InitParams must not be null");
            }
            if (_initialized)
            {
                throw new Error("Galaxy is already initialized");
            }
            _initialized = true;
            GalaxyStandIn.ClientID = initParams.ClientID;
        }

        public static bool IsInitialized => _initialized;

        /// <summary>
        /// Delivers the callbacks queued since the last call (sign-in results).
        /// </summary>
        public static void ProcessData()
        {
            RequireInit();
            int count = _pendingCallbacks.Count;
            for (int i = 0; i < count; i++)
            {
                _pendingCallbacks.Dequeue()();
            }
        }

        public static void Shutdown(bool unloadModule)
        {
            _initialized = false;
            _pendingCallbacks.Clear();
            _user.SignOutLocally();
        }

        public static IUser User()
        {
            RequireInit();
            return _user;
        }

        public static IFriends Friends()
        {
            RequireInit();
            return _friends;
        }

        public static IStats Stats()
        {
            RequireInit();
            return _stats;
        }

        public static IApps Apps()
        {
            RequireInit();
            return _apps;
        }

        internal static IStats StatsForReset => _stats;

        internal static void QueueCallback(Action callback)
        {
            _pendingCallbacks.Enqueue(callback);
        }

        internal static void ResetForTest()
        {
            _initialized = false;
            _pendingCallbacks.Clear();
            AuthListeners.Clear();
            _user.SignOutLocally();
        }

        private static void RequireInit()
        {
            if (!_initialized)
            {
                throw new Error("Galaxy has not been initialized");
            }
        }
    }

    public class IUser
    {
        private bool _signedIn;

        internal IUser()
        {
        }

        /// <summary>
        /// Signs the local user in; the auth listeners hear about it on the next ProcessData.
        /// </summary>
        public void SignInGalaxy()
        {
            GalaxyInstance.QueueCallback(() =>
            {
                _signedIn = true;
                foreach (var listener in GalaxyInstance.AuthListeners.ToArray())
                {
                    listener.OnAuthSuccess();
                }
            });
        }

        public bool SignedIn()
        {
            return _signedIn;
        }

        public bool IsLoggedOn()
        {
            return _signedIn;
        }

        public GalaxyID GetGalaxyID()
        {
            if (!_signedIn)
            {
                throw new GalaxyInstance.Error("User is not signed in");
            }
            return GalaxyStandIn.LocalUserId;
        }

        internal void SignOutLocally()
        {
            _signedIn = false;
        }

        internal void RequireSignedIn()
        {
            if (!_signedIn)
            {
                throw new GalaxyInstance.Error("User is not signed in");
            }
        }
    }

    public class IFriends
    {
        internal IFriends()
        {
        }

        public string GetPersonaName()
        {
            GalaxyInstance.User().RequireSignedIn();
            return GalaxyStandIn.LocalPersonaName;
        }

        /// <summary>
        /// Only the local user is known to the stand-in; asking for anyone else is an error.
        /// </summary>
        public string GetFriendPersonaName(GalaxyID userID)
        {
            GalaxyInstance.User().RequireSignedIn();
            if (userID != null && userID.Equals(GalaxyStandIn.LocalUserId))
            {
                return GalaxyStandIn.LocalPersonaName;
            }
            throw new GalaxyInstance.Error("Unknown user " + userID);
        }

        /// <summary>
        /// The stand-in has no avatars, so the URL is empty.
        /// </summary>
        public string GetFriendAvatarUrl(GalaxyID userID, AvatarType avatarType)
        {
            GalaxyInstance.User().RequireSignedIn();
            return string.Empty;
        }

        /// <summary>
        /// The stand-in's local user has no friends list.
        /// </summary>
        public uint GetFriendCount()
        {
            GalaxyInstance.User().RequireSignedIn();
            return 0;
        }

        public GalaxyID GetFriendByIndex(uint index)
        {
            GalaxyInstance.User().RequireSignedIn();
            throw new GalaxyInstance.Error("No friend at index " + index);
        }

        public void SetRichPresence(string key, string value)
        {
            GalaxyInstance.User().RequireSignedIn();
            GalaxyStandIn.RichPresence[key] = value;
        }
    }

    public class IStats
    {
        private readonly HashSet<string> _unstored = new HashSet<string>();

        internal IStats()
        {
        }

        public void RequestUserStatsAndAchievements()
        {
            GalaxyInstance.User().RequireSignedIn();
            GalaxyStandIn.StatsRequestCount++;
        }

        /// <summary>
        /// Unlocks locally; StoreStatsAndAchievements makes it permanent.
        /// </summary>
        public void SetAchievement(string name)
        {
            GalaxyInstance.User().RequireSignedIn();
            if (string.IsNullOrEmpty(name))
            {
                throw new GalaxyInstance.Error("Achievement name must not be empty");
            }
            _unstored.Add(name);
            if (!GalaxyStandIn.UnlockTimes.ContainsKey(name))
            {
                GalaxyStandIn.UnlockTimes[name] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
        }

        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            GalaxyInstance.User().RequireSignedIn();
            unlocked = GalaxyStandIn.UnlockTimes.TryGetValue(name, out unlockTime);
        }

        public void StoreStatsAndAchievements()
        {
            GalaxyInstance.User().RequireSignedIn();
            foreach (var name in _unstored)
            {
                GalaxyStandIn.StoredAchievements.Add(name);
            }
            _unstored.Clear();
            GalaxyStandIn.StoreCount++;
        }

        internal void ClearUnstored()
        {
            _unstored.Clear();
        }
    }

    public class IApps
    {
        internal IApps()
        {
        }

        public bool IsDlcInstalled(ulong productID)
        {
            return GalaxyStandIn.IsDlcInstalled(productID);
        }
    }

    /// <summary>
    /// What the Galaxy stand-in recorded, for tests to inspect; the only way to mark a DLC installed.
    /// </summary>
    public static class GalaxyStandIn
    {
        private static readonly Dictionary<ulong, bool> _dlcInstalled = new Dictionary<ulong, bool>();

        public static string ClientID { get; internal set; }

        /// <summary>
        /// The local user: named after the machine's user, with a Galaxy user ID derived from that name.
        /// </summary>
        public static string LocalPersonaName { get; private set; } = Environment.UserName;

        public static GalaxyID LocalUserId { get; private set; } = MakeUserId(Environment.UserName);

        public static readonly Dictionary<string, string> RichPresence = new Dictionary<string, string>();

        /// <summary>Achievements made permanent by StoreStatsAndAchievements.</summary>
        public static readonly HashSet<string> StoredAchievements = new HashSet<string>();

        /// <summary>Unlock time (Unix seconds) of every achievement set, stored or not.</summary>
        public static readonly Dictionary<string, uint> UnlockTimes = new Dictionary<string, uint>();

        public static int StoreCount { get; internal set; }

        public static int StatsRequestCount { get; internal set; }

        /// <summary>
        /// For tests only: marks a DLC product as installed or not.
        /// </summary>
        public static void SetDlcInstalledForTest(ulong productID, bool installed)
        {
            _dlcInstalled[productID] = installed;
        }

        internal static bool IsDlcInstalled(ulong productID)
        {
            return _dlcInstalled.TryGetValue(productID, out bool installed) && installed;
        }

        /// <summary>
        /// Shuts Galaxy down and forgets everything recorded (for tests).
        /// </summary>
        public static void Reset()
        {
            GalaxyInstance.ResetForTest();
            GalaxyInstance.StatsForReset.ClearUnstored();
            _dlcInstalled.Clear();
            RichPresence.Clear();
            StoredAchievements.Clear();
            UnlockTimes.Clear();
            StoreCount = 0;
            StatsRequestCount = 0;
            ClientID = null;
        }

        private static GalaxyID MakeUserId(string name)
        {
            // FNV-1a over the name, in the ID range of Galaxy user IDs (type 2 in the top byte).
            ulong hash = 14695981039346656037UL;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                hash ^= b;
                hash *= 1099511628211UL;
            }
            return new GalaxyID((2UL << 56) | (hash & 0x00FFFFFFFFFFFFFFUL));
        }
    }
}
