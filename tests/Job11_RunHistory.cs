using System;
using LansaLix;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class Job11_RunHistory : GameTest
    {
        private readonly ITestOutputHelper _out;
        public Job11_RunHistory(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Explore()
        {
            UnityEngine.StandIn.EngineLoop.LogToConsole = true;
            Boot();
            var rh = Find<RunHistoryManager>();
            bool ok = WaitFor(() => rh.HasData(), 5);
            _out.WriteLine("hasdata " + ok + " player " + AppManager.PlatformServices?.GetPlayerUniquePlatformID());
            _out.WriteLine("token " + HadesNetworkCaller.AuthorizationToken);
            var sm = Find<SaveManager>();
            _out.WriteLine("analytics id " + sm.GetAnalyticsUserId());
        }
    }
}
