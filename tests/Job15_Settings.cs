using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    class Catch : IClient { public PreferencesManager prefs; public void NewProviderAvailable(IProvider p){ if (p is PreferencesManager m) prefs = m; } public void NewProviderFullyInstalled(IProvider p){} public void ProviderRemoved(IProvider p){} }
    public class Job15_Settings : GameTest
    {
        private readonly ITestOutputHelper output;
        public Job15_Settings(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Scratch()
        {
            var logs = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (c, s, t) => logs.Add(t + ": " + c + (t == LogType.Exception ? "\n" + s : ""));
            Boot(5);
            var c = new Catch(); DepInjector.AddClient(c); bool ok = WaitFor(() => c.prefs != null, 10);
            output.WriteLine("prefs provider: " + ok);
            foreach (var l in logs) output.WriteLine(l);
        }
    }
}
