// Stand-in for the PubNub Unity SDK (PubNubAPI): the request builders returned by PubNub.Subscribe(),
// Unsubscribe(), UnsubscribeAll(), Publish(), HereNow(), SetPresenceState() and GetPresenceState().
// Each one acts on the in-process PubNubHub; the Async callback arrives on a following frame.
using System;
using System.Collections.Generic;

namespace PubNubAPI
{
    public class SubscribeBuilder : IPubNubSubcribeBuilder<SubscribeBuilder>
    {
        private readonly PubNub _client;
        private List<string> _channels = new List<string>();
        private bool _withPresence;

        internal SubscribeBuilder(PubNub client)
        {
            _client = client;
        }

        public SubscribeBuilder Channels(List<string> channels)
        {
            SetChannels(channels);
            return this;
        }

        public SubscribeBuilder WithPresence()
        {
            _withPresence = true;
            return this;
        }

        public void SetChannels(List<string> channels)
        {
            _channels = PubNub.CleanChannels(channels);
        }

        public void SetChannelGroups(List<string> channelGroups)
        {
            // Channel groups are server-side lists; the in-process hub has none.
            if (channelGroups != null && channelGroups.Count > 0)
            {
                // Unlike the SDK, which can subscribe to channel groups, this stub throws
                // NotSupportedException for any non-empty list; a null or empty list is ignored.
                throw new NotSupportedException("Channel groups are not available in the in-process PubNub hub");
            }
        }

        public void Execute()
        {
            if (_channels.Count == 0)
            {
                var error = PubNub.MakeError(PNOperationType.PNSubscribeOperation, "Both Channels and ChannelGroups cannot be empty", _client.PNConfig);
                _client.RaiseSubscribeEvent(new SubscribeEventEventArgs { Status = error });
                return;
            }
            PubNubHub.Subscribe(_client, _channels, _withPresence);
        }
    }

    public class UnsubscribeBuilder : IPubNubNonSubscribeBuilder<UnsubscribeBuilder, PNLeaveResult>
    {
        private readonly PubNub _client;
        private List<string> _channels = new List<string>();

        internal UnsubscribeBuilder(PubNub client)
        {
            _client = client;
        }

        public UnsubscribeBuilder Channels(List<string> channels)
        {
            _channels = PubNub.CleanChannels(channels);
            return this;
        }

        public void Async(Action<PNLeaveResult, PNStatus> callback)
        {
            PNStatus status;
            if (_channels.Count == 0)
            {
                status = PubNub.MakeError(PNOperationType.PNLeaveOperation, "Both Channels and ChannelGroups cannot be empty", _client.PNConfig);
            }
            else
            {
                var left = PubNubHub.Unsubscribe(_client, _channels);
                status = PubNub.MakeStatus(PNOperationType.PNLeaveOperation, PNStatusCategory.PNAcknowledgmentCategory, left, _client.PNConfig);
            }
            if (callback != null)
            {
                _client.Enqueue(() => callback(new PNLeaveResult(), status));
            }
        }
    }

    public class UnsubscribeAllBuilder : IPubNubNonSubscribeBuilder<UnsubscribeAllBuilder, PNLeaveResult>
    {
        private readonly PubNub _client;

        internal UnsubscribeAllBuilder(PubNub client)
        {
            _client = client;
        }

        public void Async(Action<PNLeaveResult, PNStatus> callback)
        {
            var left = PubNubHub.Unsubscribe(_client, PubNubHub.ChannelsOf(_client));
            var status = PubNub.MakeStatus(PNOperationType.PNLeaveOperation, PNStatusCategory.PNAcknowledgmentCategory, left, _client.PNConfig);
            if (callback != null)
            {
                _client.Enqueue(() => callback(new PNLeaveResult(), status));
            }
        }
    }

    public class PublishBuilder : IPubNubNonSubscribeBuilder<PublishBuilder, PNPublishResult>
    {
        private readonly PubNub _client;
        private string _channel;
        private object _message;

        internal PublishBuilder(PubNub client)
        {
            _client = client;
        }

        public PublishBuilder Channel(string channel)
        {
            _channel = channel;
            return this;
        }

        public PublishBuilder Message(object message)
        {
            _message = message;
            return this;
        }

        public void Async(Action<PNPublishResult, PNStatus> callback)
        {
            PNStatus status;
            PNPublishResult result = null;
            if (string.IsNullOrEmpty(_channel))
            {
                status = PubNub.MakeError(PNOperationType.PNPublishOperation, "Missing Channel", _client.PNConfig);
            }
            else if (_message == null)
            {
                status = PubNub.MakeError(PNOperationType.PNPublishOperation, "Missing Message", _client.PNConfig);
            }
            else if (string.IsNullOrEmpty(_client.PNConfig.PublishKey))
            {
                status = PubNub.MakeError(PNOperationType.PNPublishOperation, "Missing PublishKey", _client.PNConfig);
            }
            else
            {
                long timetoken = PubNubHub.NextTimetoken();
                PubNubHub.Publish(_client, _channel, _message, timetoken);
                status = PubNub.MakeStatus(PNOperationType.PNPublishOperation, PNStatusCategory.PNAcknowledgmentCategory, new[] { _channel }, _client.PNConfig);
                result = new PNPublishResult { Timetoken = timetoken, Information = "Sent" };
            }
            if (callback != null)
            {
                _client.Enqueue(() => callback(result, status));
            }
        }
    }

    public class HereNowBuilder : IPubNubNonSubscribeBuilder<HereNowBuilder, PNHereNowResult>
    {
        private readonly PubNub _client;
        private List<string> _channels = new List<string>();
        private bool _includeUuids = true;
        private bool _includeState;

        internal HereNowBuilder(PubNub client)
        {
            _client = client;
        }

        public HereNowBuilder Channels(List<string> channels)
        {
            _channels = PubNub.CleanChannels(channels);
            return this;
        }

        public HereNowBuilder IncludeUUIDs(bool includeUuids)
        {
            _includeUuids = includeUuids;
            return this;
        }

        public HereNowBuilder IncludeState(bool includeState)
        {
            _includeState = includeState;
            return this;
        }

        public void Async(Action<PNHereNowResult, PNStatus> callback)
        {
            var result = PubNubHub.HereNow(_client, _channels, _includeUuids, _includeState);
            var status = PubNub.MakeStatus(PNOperationType.PNHereNowOperation, PNStatusCategory.PNAcknowledgmentCategory, _channels, _client.PNConfig);
            if (callback != null)
            {
                _client.Enqueue(() => callback(result, status));
            }
        }
    }

    public class SetStateBuilder : IPubNubNonSubscribeBuilder<SetStateBuilder, PNSetStateResult>
    {
        private readonly PubNub _client;
        private List<string> _channels = new List<string>();
        private Dictionary<string, object> _state;
        private string _uuid;

        internal SetStateBuilder(PubNub client)
        {
            _client = client;
        }

        public SetStateBuilder Channels(List<string> channels)
        {
            _channels = PubNub.CleanChannels(channels);
            return this;
        }

        public SetStateBuilder State(Dictionary<string, object> state)
        {
            _state = state;
            return this;
        }

        public SetStateBuilder UUID(string uuid)
        {
            _uuid = uuid;
            return this;
        }

        public void Async(Action<PNSetStateResult, PNStatus> callback)
        {
            PNStatus status;
            var result = new PNSetStateResult();
            if (_channels.Count == 0)
            {
                status = PubNub.MakeError(PNOperationType.PNSetStateOperation, "Both Channels and ChannelGroups cannot be empty", _client.PNConfig);
            }
            else
            {
                string uuid = string.IsNullOrEmpty(_uuid) ? _client.PNConfig.UUID : _uuid;
                PubNubHub.SetState(_client, uuid, _channels, _state);
                foreach (var channel in _channels)
                {
                    result.StateByChannels[channel] = PubNubHub.GetState(_client, channel, uuid);
                }
                status = PubNub.MakeStatus(PNOperationType.PNSetStateOperation, PNStatusCategory.PNAcknowledgmentCategory, _channels, _client.PNConfig);
            }
            if (callback != null)
            {
                _client.Enqueue(() => callback(result, status));
            }
        }
    }

    public class GetStateBuilder : IPubNubNonSubscribeBuilder<GetStateBuilder, PNGetStateResult>
    {
        private readonly PubNub _client;
        private List<string> _channels = new List<string>();
        private string _uuid;

        internal GetStateBuilder(PubNub client)
        {
            _client = client;
        }

        public GetStateBuilder Channels(List<string> channels)
        {
            _channels = PubNub.CleanChannels(channels);
            return this;
        }

        public GetStateBuilder UUID(string uuid)
        {
            _uuid = uuid;
            return this;
        }

        public void Async(Action<PNGetStateResult, PNStatus> callback)
        {
            string uuid = string.IsNullOrEmpty(_uuid) ? _client.PNConfig.UUID : _uuid;
            var result = new PNGetStateResult();
            foreach (var channel in _channels)
            {
                var state = PubNubHub.GetState(_client, channel, uuid);
                if (state != null)
                {
                    result.StateByChannels[channel] = state;
                }
            }
            var status = PubNub.MakeStatus(PNOperationType.PNGetStateOperation, PNStatusCategory.PNAcknowledgmentCategory, _channels, _client.PNConfig);
            if (callback != null)
            {
                _client.Enqueue(() => callback(result, status));
            }
        }
    }
}
