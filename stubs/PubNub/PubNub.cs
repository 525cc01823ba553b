// Stand-in for the PubNub Unity SDK (PubNubAPI): the PubNub client. Instead of the PubNub network it
// talks to PubNubHub, a static in-process hub, so several PubNub instances in one process act as
// several players on the same channels. Every callback (subscribe statuses, messages, presence events
// and the Async results of the builders) is queued on the receiving instance and delivered from the
// Update of a PubNubDispatcher component on that instance's GameObject, i.e. on the engine's main
// thread on a following frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PubNubAPI
{
    public class PubNub
    {
        private readonly List<Action> _pending = new List<Action>();
        private PubNubDispatcher _dispatcher;
        private NewtonsoftJsonLibrary _json = new NewtonsoftJsonLibrary();

        public PubNub(PNConfiguration pnConfiguration, GameObject gameObjectRef = null)
        {
            PNConfig = pnConfiguration ?? new PNConfiguration();
            JsonLibrary = _json;
            if (gameObjectRef == null)
            {
                gameObjectRef = new GameObject("PubNub");
            }
            _dispatcher = gameObjectRef.AddComponent<PubNubDispatcher>();
            _dispatcher.Owner = this;
        }

        public PNConfiguration PNConfig { get; private set; }

        public IJsonLibrary JsonLibrary { get; set; }

        /// <summary>
        /// Raised with a SubscribeEventEventArgs for subscribe statuses, messages and presence events.
        /// </summary>
        public event EventHandler<EventArgs> SubscribeCallback;

        public SubscribeBuilder Subscribe()
        {
            return new SubscribeBuilder(this);
        }

        public UnsubscribeBuilder Unsubscribe()
        {
            return new UnsubscribeBuilder(this);
        }

        public UnsubscribeAllBuilder UnsubscribeAll()
        {
            return new UnsubscribeAllBuilder(this);
        }

        public PublishBuilder Publish()
        {
            return new PublishBuilder(this);
        }

        public HereNowBuilder HereNow()
        {
            return new HereNowBuilder(this);
        }

        public SetStateBuilder SetPresenceState()
        {
            return new SetStateBuilder(this);
        }

        public GetStateBuilder GetPresenceState()
        {
            return new GetStateBuilder(this);
        }

        /// <summary>
        /// Drops the pending callbacks and leaves every channel this client is still on, as the
        /// server would once the client stops its heartbeats.
        /// </summary>
        public void CleanUp()
        {
            // Presence subscribers hear this departure at once as a "leave" event, whereas the
            // PubNub server reports a client whose heartbeats stop with a "timeout" event after
            // PresenceTimeout seconds.
            _pending.Clear();
            PubNubHub.RemoveClient(this);
        }

        /// <summary>
        /// Channels this client is subscribed to, in the hub.
        /// </summary>
        public List<string> GetSubscribedChannels()
        {
            return PubNubHub.ChannelsOf(this);
        }

        internal NewtonsoftJsonLibrary Json => _json;

        internal void Enqueue(Action action)
        {
            _pending.Add(action);
        }

        internal void RaiseSubscribeEvent(SubscribeEventEventArgs args)
        {
            Enqueue(() => SubscribeCallback?.Invoke(this, args));
        }

        /// <summary>
        /// Runs the callbacks queued before this call; callbacks they queue wait for the next frame.
        /// </summary>
        internal void DeliverPending()
        {
            if (_pending.Count == 0)
            {
                return;
            }
            var batch = _pending.ToArray();
            _pending.RemoveRange(0, batch.Length);
            foreach (var action in batch)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }

        internal static PNStatus MakeStatus(PNOperationType operation, PNStatusCategory category, IEnumerable<string> channels, PNConfiguration config)
        {
            var status = new PNStatus
            {
                Operation = operation,
                Category = category,
                StatusCode = 200,
                Error = false,
                UUID = config.UUID,
                AuthKey = config.AuthKey,
                Origin = config.Origin
            };
            if (channels != null)
            {
                status.AffectedChannels.AddRange(channels);
            }
            return status;
        }

        internal static PNStatus MakeError(PNOperationType operation, string info, PNConfiguration config)
        {
            var status = MakeStatus(operation, PNStatusCategory.PNBadRequestCategory, null, config);
            status.Error = true;
            status.StatusCode = 400;
            status.ErrorData = new PNErrorData(info, new ArgumentException(info));
            return status;
        }

        internal static List<string> CleanChannels(List<string> channels)
        {
            var result = new List<string>();
            if (channels == null)
            {
                return result;
            }
            foreach (var channel in channels)
            {
                if (!string.IsNullOrEmpty(channel) && !result.Contains(channel))
                {
                    result.Add(channel);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Delivers the queued callbacks of one PubNub client on the engine's frame loop.
    /// </summary>
    public class PubNubDispatcher : MonoBehaviour
    {
        internal PubNub Owner;

        private void Update()
        {
            Owner?.DeliverPending();
        }

        private void OnDestroy()
        {
            Owner?.CleanUp();
        }
    }

    /// <summary>
    /// The in-process replacement of the PubNub network: who is subscribed where (with or without
    /// presence), the presence state of each UUID on each channel, and the routing of messages and
    /// presence events (join, leave, state-change) to every subscribed client.
    /// </summary>
    public static class PubNubHub
    {
        private class Subscription
        {
            public PubNub Client;
            public bool WithPresence;
        }

        private class Channel
        {
            public readonly List<Subscription> Subscribers = new List<Subscription>();
            public readonly Dictionary<string, Dictionary<string, object>> StateByUuid = new Dictionary<string, Dictionary<string, object>>();

            public bool HasUuid(string uuid)
            {
                return Subscribers.Exists(s => s.Client.PNConfig.UUID == uuid);
            }

            public List<string> Uuids()
            {
                var result = new List<string>();
                foreach (var s in Subscribers)
                {
                    if (!result.Contains(s.Client.PNConfig.UUID))
                    {
                        result.Add(s.Client.PNConfig.UUID);
                    }
                }
                return result;
            }
        }

        private static readonly Dictionary<string, Channel> _channels = new Dictionary<string, Channel>();
        private static long _lastTimetoken;

        /// <summary>
        /// Forgets every channel, subscription and state (for tests).
        /// </summary>
        public static void Reset()
        {
            _channels.Clear();
        }

        /// <summary>
        /// UUIDs present on a channel, in join order.
        /// </summary>
        public static List<string> GetOccupants(string channel)
        {
            return _channels.TryGetValue(channel, out var c) ? c.Uuids() : new List<string>();
        }

        internal static long NextTimetoken()
        {
            // PubNub timetokens are 100-nanosecond ticks since the Unix epoch; kept strictly increasing.
            long now = (DateTime.UtcNow.Ticks - DateTime.UnixEpoch.Ticks);
            _lastTimetoken = Math.Max(now, _lastTimetoken + 1);
            return _lastTimetoken;
        }

        internal static List<string> ChannelsOf(PubNub client)
        {
            var result = new List<string>();
            foreach (var pair in _channels)
            {
                if (pair.Value.Subscribers.Exists(s => s.Client == client))
                {
                    result.Add(pair.Key);
                }
            }
            return result;
        }

        internal static void Subscribe(PubNub client, List<string> channels, bool withPresence)
        {
            var joined = new List<string>();
            foreach (var name in channels)
            {
                if (!_channels.TryGetValue(name, out var channel))
                {
                    channel = new Channel();
                    _channels[name] = channel;
                }
                var existing = channel.Subscribers.Find(s => s.Client == client);
                if (existing != null)
                {
                    existing.WithPresence |= withPresence;
                    continue;
                }
                bool isNewUuid = !channel.HasUuid(client.PNConfig.UUID);
                channel.Subscribers.Add(new Subscription { Client = client, WithPresence = withPresence });
                if (isNewUuid)
                {
                    joined.Add(name);
                }
            }

            // The client hears that it is connected before the join events reach anyone.
            client.RaiseSubscribeEvent(new SubscribeEventEventArgs
            {
                Status = PubNub.MakeStatus(PNOperationType.PNSubscribeOperation, PNStatusCategory.PNConnectedCategory, channels, client.PNConfig)
            });

            foreach (var name in joined)
            {
                BroadcastPresence(name, "join", client.PNConfig.UUID, null);
            }
        }

        /// <summary>
        /// Removes the client from the channels; returns the channels it was actually on.
        /// </summary>
        internal static List<string> Unsubscribe(PubNub client, List<string> channels)
        {
            var left = new List<string>();
            foreach (var requested in channels)
            {
                // "room-pnpres" only drops the presence part of the "room" subscription.
                if (requested.EndsWith(Utility.PresenceChannelSuffix))
                {
                    var baseName = requested.Substring(0, requested.Length - Utility.PresenceChannelSuffix.Length);
                    if (_channels.TryGetValue(baseName, out var presenceChannel))
                    {
                        var sub = presenceChannel.Subscribers.Find(s => s.Client == client);
                        if (sub != null)
                        {
                            sub.WithPresence = false;
                        }
                    }
                    continue;
                }
                if (!_channels.TryGetValue(requested, out var channel))
                {
                    continue;
                }
                int removed = channel.Subscribers.RemoveAll(s => s.Client == client);
                if (removed == 0)
                {
                    continue;
                }
                left.Add(requested);
                string uuid = client.PNConfig.UUID;
                if (!channel.HasUuid(uuid))
                {
                    channel.StateByUuid.Remove(uuid);
                    BroadcastPresence(requested, "leave", uuid, null);
                }
                if (channel.Subscribers.Count == 0)
                {
                    _channels.Remove(requested);
                }
            }
            return left;
        }

        internal static void RemoveClient(PubNub client)
        {
            Unsubscribe(client, ChannelsOf(client));
        }

        internal static void Publish(PubNub sender, string channelName, object message, long timetoken)
        {
            if (!_channels.TryGetValue(channelName, out var channel))
            {
                return;
            }
            foreach (var sub in channel.Subscribers.ToArray())
            {
                sub.Client.RaiseSubscribeEvent(new SubscribeEventEventArgs
                {
                    MessageResult = new PNMessageResult
                    {
                        // Each receiver gets its own copy, parsed from JSON as it would come off the wire.
                        Payload = sub.Client.Json.RoundTrip(message),
                        Channel = channelName,
                        Subscription = channelName,
                        Timetoken = timetoken,
                        IssuingClientId = sender.PNConfig.UUID
                    }
                });
            }
        }

        internal static void SetState(PubNub client, string uuid, List<string> channels, Dictionary<string, object> state)
        {
            foreach (var name in channels)
            {
                if (!_channels.TryGetValue(name, out var channel))
                {
                    channel = new Channel();
                    _channels[name] = channel;
                }
                var copy = client.Json.RoundTrip(state) as Dictionary<string, object>;
                if (copy == null)
                {
                    channel.StateByUuid.Remove(uuid);
                }
                else
                {
                    channel.StateByUuid[uuid] = copy;
                }
                BroadcastPresence(name, "state-change", uuid, copy);
            }
        }

        internal static Dictionary<string, object> GetState(PubNub client, string channelName, string uuid)
        {
            if (_channels.TryGetValue(channelName, out var channel) && channel.StateByUuid.TryGetValue(uuid, out var state))
            {
                return client.Json.RoundTrip(state) as Dictionary<string, object>;
            }
            return null;
        }

        internal static PNHereNowResult HereNow(PubNub client, List<string> channels, bool includeUuids, bool includeState)
        {
            var result = new PNHereNowResult();
            foreach (var name in channels)
            {
                var data = new PNHereNowChannelData { ChannelName = name, Occupants = new List<PNHereNowOccupantData>() };
                if (_channels.TryGetValue(name, out var channel))
                {
                    var uuids = channel.Uuids();
                    data.Occupancy = uuids.Count;
                    if (includeUuids)
                    {
                        foreach (var uuid in uuids)
                        {
                            object state = null;
                            if (includeState && channel.StateByUuid.TryGetValue(uuid, out var s))
                            {
                                state = client.Json.RoundTrip(s);
                            }
                            data.Occupants.Add(new PNHereNowOccupantData { UUID = uuid, State = state });
                        }
                    }
                }
                result.Channels[name] = data;
                result.TotalOccupancy += data.Occupancy;
            }
            result.TotalChannels = result.Channels.Count;
            return result;
        }

        private static void BroadcastPresence(string channelName, string presenceEvent, string uuid, Dictionary<string, object> state)
        {
            if (!_channels.TryGetValue(channelName, out var channel))
            {
                return;
            }
            long timetoken = NextTimetoken();
            int occupancy = channel.Uuids().Count;
            foreach (var sub in channel.Subscribers.ToArray())
            {
                if (!sub.WithPresence)
                {
                    continue;
                }
                sub.Client.RaiseSubscribeEvent(new SubscribeEventEventArgs
                {
                    PresenceEventResult = new PNPresenceEventResult
                    {
                        Event = presenceEvent,
                        UUID = uuid,
                        Timestamp = timetoken / 10000000,
                        Timetoken = timetoken,
                        Occupancy = occupancy,
                        State = state == null ? null : sub.Client.Json.RoundTrip(state),
                        Channel = channelName,
                        Subscription = channelName
                    }
                });
            }
        }
    }
}
