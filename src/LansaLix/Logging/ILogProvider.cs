using System;

namespace LansaLix.Logging
{
    /// <summary>
    /// A destination for log records. Log hands every record that passes its level and group
    /// filters to each provider, already formatted.
    /// </summary>
    public interface ILogProvider
    {
        void Verbose(string log);

        void Debug(string log);

        void Warning(string log);

        void Error(string log);

        /// <summary>
        /// Called when the provider is taken out of use; it receives nothing afterwards.
        /// </summary>
        void CloseLog();

        /// <summary>
        /// Returns this provider when it is of the given type, else null.
        /// </summary>
        ILogProvider GetProvider(Type type);
    }
}
