// Stand-in for the PubNub Unity SDK (PubNubAPI): configuration, status, result and event-argument
// types handed to the callers. Works with the in-process hub in PubNub.cs; no network is used.
using System;
using System.Collections.Generic;

namespace PubNubAPI
{
    public static class Utility
    {
        /// <summary>
        /// Suffix of the presence companion channel, e.g. "room" has presence channel "room-pnpres".
        /// </summary>
        public const string PresenceChannelSuffix = "-pnpres";
    }

    public class PNConfiguration
    {
        private int _presenceTimeout = 300;

        public PNConfiguration()
        {
            // Like the SDK, a client without an explicit UUID gets a generated one.
            UUID = "pn-" + Guid.NewGuid().ToString();
            PresenceInterval = _presenceTimeout / 2 - 1;
        }

        public string PublishKey { get; set; }
        public string SubscribeKey { get; set; }
        public string AuthKey { get; set; }
        public string UUID { get; set; }
        public string Origin { get; set; }
        public PNHeartbeatNotificationOption HeartbeatNotificationOption { get; set; }

        /// <summary>
        /// Setting the timeout also resets the heartbeat interval to timeout / 2 - 1, as the SDK does.
        /// </summary>
        public int PresenceTimeout
        {
            get { return _presenceTimeout; }
            set
            {
                _presenceTimeout = value;
                PresenceInterval = value / 2 - 1;
            }
        }

        /// <summary>
        /// The stub sends no heartbeats and lets no member time out, so PresenceTimeout and
        /// PresenceInterval only hold values here, whereas the SDK sends a heartbeat every
        /// PresenceInterval seconds and the server drops a UUID whose heartbeats stop for
        /// PresenceTimeout seconds.
        /// </summary>
        public int PresenceInterval { get; set; }
    }

    public enum PNStatusCategory
    {
        PNUnknownCategory,
        PNAcknowledgmentCategory,
        PNAccessDeniedCategory,
        PNConnectedCategory,
        PNReconnectedCategory,
        PNDisconnectedCategory,
        PNBadRequestCategory
    }

    public enum PNOperationType
    {
        PNSubscribeOperation,
        PNUnsubscribeOperation,
        PNPublishOperation,
        PNHereNowOperation,
        PNSetStateOperation,
        PNGetStateOperation,
        PNLeaveOperation
    }

    public class PNErrorData
    {
        public PNErrorData(string info, Exception ex)
        {
            Info = info;
            Ex = ex;
        }

        public string Info { get; private set; }
        public Exception Ex { get; private set; }

        public override string ToString()
        {
            return Info;
        }
    }

    public class PNStatus
    {
        public PNStatusCategory Category { get; set; }
        public bool Error { get; set; }
        public PNErrorData ErrorData { get; set; }
        public long StatusCode { get; set; }
        public PNOperationType Operation { get; set; }
        public List<string> AffectedChannels { get; set; } = new List<string>();
        public List<string> AffectedChannelGroups { get; set; } = new List<string>();
        public string UUID { get; set; }
        public string AuthKey { get; set; }
        public string Origin { get; set; }
    }

    public class PNMessageResult
    {
        public object Payload { get; set; }
        public string Channel { get; set; }
        public string Subscription { get; set; }
        public long Timetoken { get; set; }
        public string IssuingClientId { get; set; }
    }

    public class PNPresenceEventResult
    {
        /// <summary>"join", "leave", "timeout" or "state-change".</summary>
        public string Event { get; set; }
        public string UUID { get; set; }
        public long Timestamp { get; set; }
        public int Occupancy { get; set; }
        /// <summary>The member's state as a Dictionary&lt;string, object&gt;, or null.</summary>
        public object State { get; set; }
        public string Channel { get; set; }
        public string Subscription { get; set; }
        public long Timetoken { get; set; }
    }

    public class SubscribeEventEventArgs : EventArgs
    {
        public PNStatus Status { get; set; }
        public PNMessageResult MessageResult { get; set; }
        public PNPresenceEventResult PresenceEventResult { get; set; }
    }

    public class PNHereNowOccupantData
    {
        public string UUID { get; set; }
        /// <summary>The occupant's state as a Dictionary&lt;string, object&gt;, or null.</summary>
        public object State { get; set; }
    }

    public class PNHereNowChannelData
    {
        public string ChannelName { get; set; }
        public int Occupancy { get; set; }
        public List<PNHereNowOccupantData> Occupants { get; set; }
    }

    public class PNHereNowResult
    {
        public Dictionary<string, PNHereNowChannelData> Channels { get; set; } = new Dictionary<string, PNHereNowChannelData>();
        public int TotalChannels { get; set; }
        public int TotalOccupancy { get; set; }
    }

    public class PNPublishResult
    {
        public long Timetoken { get; set; }
        public string Information { get; set; }
    }

    public class PNLeaveResult
    {
    }

    public class PNSetStateResult
    {
        public Dictionary<string, object> StateByChannels { get; set; } = new Dictionary<string, object>();
    }

    public class PNGetStateResult
    {
        public Dictionary<string, object> StateByChannels { get; set; } = new Dictionary<string, object>();
    }
}
