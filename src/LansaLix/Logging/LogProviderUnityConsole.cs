/*
 * Routes log messages to the Unity console: Verbose and Debug both go to Debug.Log, Warning and
 * Error go to their matching calls, and CloseLog has nothing to release.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using LansaLix.Logging;
using Object = UnityEngine.Object;

// A log provider which directs logging to the Unity Console

namespace LansaLix.Logging
{
	[UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
	internal class LogProviderUnityConsole : ILogProvider
	{

		public void Verbose(string log)
		{
			UnityEngine.Debug.Log(log);
		}

		public void Debug(string log)
		{
			UnityEngine.Debug.Log(log);
		}

		public void Warning(string log)
		{
			UnityEngine.Debug.LogWarning(log);
		}

		public void Error(string log)
		{
			UnityEngine.Debug.LogError(log);
		}

		public void CloseLog()
		{
		}

		public ILogProvider GetProvider(Type type)
		{
			// Returns itself for its own type, a base class or an interface it implements, and
			// null otherwise.
			if (type.IsAssignableFrom(GetType()))
			{
				return this;
			}

			return null;
		}
	}
}
