/*
 * Internal non-subscribe builder contracts: fluent setters that return U, and an Async that takes
 * a result-and-status callback.
 */
using System;
using System.Collections.Generic;

namespace PubNubAPI
{
    internal interface IPubNubNonSubscribeBuilder<U>
    {
        U Async();
        U SetChannels(List<string> channels);
        U SetChannelGroups(List<string> channelGroups);
    }

    internal interface IPubNubNonSubscribeBuilder<U, V>
    {
        void Async(Action<V, PNStatus> callback);
    }
}
