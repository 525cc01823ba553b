/*
 * Forwards every log message, whatever its level, to listeners on a signal. CloseLog drops the
 * listeners and the signal, after which logging and listener calls do nothing because of the null
 * checks.
 */
using System;
using LansaLix.Logging;

// A log provider which just triggers a callback on new log records

namespace LansaLix.Logging
{
internal class LogProviderSignal : ILogProvider
	{
		private Signal<string> _signal;

		public LogProviderSignal()
		{
			_signal = new Signal<string>();
		}

		public void Verbose(string log)
		{
			_signal?.Dispatch(log);
		}

		public void Debug(string log)
		{
			_signal?.Dispatch(log);
		}

		public void Warning(string log)
		{
			_signal?.Dispatch(log);
		}

		public void Error(string log)
		{
			_signal?.Dispatch(log);
		}

		public void CloseLog()
		{
			_signal?.RemoveAllListeners();
			_signal = null;
		}

		public ILogProvider GetProvider(Type type)
		{
			// Matches its own type or any base class or interface, e.g. typeof(ILogProvider).
			if (type.IsAssignableFrom(this.GetType()))
			{
				return this;
			}

			return null;
		}

		public void AddListener(Action<string> listener)
		{
			_signal?.AddListener(listener);
		}

		public void RemoveListener(Action<string> listener)
		{
			_signal?.RemoveListener(listener);
		}
	}
}
