using System;
using System.IO;
using System.Linq;
using LansaLix;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class Job01_Boot : GameTest
    {
        private readonly ITestOutputHelper _out;
        public Job01_Boot(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Explore()
        {
            Application.logMessageReceived += (m, st, t) => _out.WriteLine("LOG " + t + ": " + m + (t == LogType.Exception ? "\n" + st : ""));
            Boot();
            bool got = WaitFor(() => AppManager.StartUpData != null, 10);
            _out.WriteLine("startup " + got);
            _out.WriteLine("build " + AppManager.BuildNumber);
            _out.WriteLine("platform " + AppManager.PlatformServices?.GetPlatformName() + " " + AppManager.PlatformServices?.GetPlayerUniquePlatformID());
            _out.WriteLine("env " + AppManager.EnvironmentConfig?.ApiRoot + " " + BackendStandIn.ApiRoot);
            _out.WriteLine("deeplink " + AppManager.DeepLinkData?.LinkType);
            _out.WriteLine("root " + AppManager.PlatformServices?.SaveDir.GetRootDirectory());
            foreach (var r in BackendStandIn.Requests) _out.WriteLine("req " + r.Method + " " + r.Path + " " + r.Status);
            foreach (var e in BackendStandIn.AnalyticsEvents) _out.WriteLine("ev " + e.Name + " " + e.DistinctId + " " + e.Json);
            foreach (var r in BackendStandIn.ErrorReports) _out.WriteLine("err " + r.ContentJson + " files " + string.Join(",", r.Files.Select(f => f.FieldName + ":" + f.FileName)));
            _out.WriteLine("args " + string.Join(" | ", Environment.GetCommandLineArgs()));
        }
    }
}
