/*
 * Records run-history failures. ReturnError stores the location and query of the latest error in a
 * static LastError slot, logs them, forwards any exception to AppManager's error report and
 * returns the caller's fallback value. A failing method can therefore report and return in one
 * statement. The extension methods classify ErrorCode values by their numeric ranges.
 */
using LansaLix;
using LansaLix.Logging;
using System;

namespace RunHistory
{
    public static class ErrorCodeExtensions
    {
        public static bool IsLocalDatabaseError(this ErrorCode errorCode)
        {
            // True only for codes from FailedToSaveRun through FailedToWriteToDatabase inclusive;
            // inserting a member outside that span changes the result.
            return errorCode >= ErrorCode.FailedToSaveRun
                && errorCode <= ErrorCode.FailedToWriteToDatabase;
        }
        public static bool IsNetworkError(this ErrorCode errorCode)
        {
            // Every code at or after FailedToUploadRun counts as a network error, so new codes
            // appended after it are treated as network errors.
            return errorCode >= ErrorCode.FailedToUploadRun;
        }
    }

    /// <summary>
    /// ToString prints the file as its number. Example: file 3 with ids 12 and 4 gives "3-12-4".
    /// </summary>
    public struct ErrorLoc
    {
        public ErrorFile file;
        public int id1;
        public int id2;

        public ErrorLoc(ErrorFile file_, int id1_, int id2_)
        {
            file = file_;
            id1 = id1_;
            id2 = id2_;
        }

        public override string ToString()
        {
            return $"{((int)file)}-{id1}-{id2}";
        }
    }

    public struct ErrorQuery
    {
        public readonly string databaseUri;
        public readonly string sqlCommand;
        public static ErrorQuery errorQueryNull = new ErrorQuery("None", "None");

        public ErrorQuery(string databaseUrl, string sqlCommand)
        {
            databaseUri = databaseUrl;
            this.sqlCommand = sqlCommand;
        }

        /// <summary>
        /// Uses the DataSource of the SQLite connection when one exists, and otherwise the
        /// connection's stored URI.
        /// </summary>
        public ErrorQuery(SqlUtil.Connection connection, string sqlCommand)
        {
            databaseUri = connection.sqliteConnection != null ?
                connection.sqliteConnection.DataSource : connection.databaseUri;
            this.sqlCommand = sqlCommand;
        }

        public override string ToString()
        {
            return $"uri:[{databaseUri}] cmd:[{sqlCommand}]";
        }
    }

    public sealed class LastError
    {
        public readonly ErrorLoc loc;
        public readonly ErrorQuery query;

        public LastError(ErrorLoc loc, ErrorQuery query)
        {
            this.loc = loc;
            this.query = query;
        }

        #region Static Members

        /// <summary>
        /// A shared empty instance that ClearLastError restores, so clearing allocates nothing.
        /// </summary>
        private static LastError lastErrorNull = new LastError(new ErrorLoc(), ErrorQuery.errorQueryNull);
        public static LastError lastError = new LastError(new ErrorLoc(), ErrorQuery.errorQueryNull);

        /// <summary>
        /// True after ReturnError records a location whose file is not None, until ClearLastError
        /// runs.
        /// </summary>
        public static bool HasLastError()
        {
            return lastError.loc.file != ErrorFile.None;
        }

        public static void ClearLastError()
        {
            lastError = lastErrorNull;
        }

        public static T ReturnError<T>(ErrorFile file, int id1, int id2, Exception ex, T returnValue)
        {
            return ReturnError(ErrorQuery.errorQueryNull, file, id1, id2, ex, returnValue);
        }

        /// <summary>
        /// Overwrites any earlier last error, so only the most recent failure is kept. A null
        /// exception is logged but not reported. Example: "return ReturnError(q, f, 2, 7, ex,
        /// false);" records f-2-7 and returns false.
        /// </summary>
        public static T ReturnError<T>(ErrorQuery query, ErrorFile file, int id1, int id2, Exception ex, T returnValue)
        {
            var loc = new ErrorLoc(file, id1, id2);
            lastError = new LastError(loc, query);

            Log.Error(LogGroups.RunHistory, $"Run history error: {file}-{id1}-{id2} ({loc}) {query} {ex} {ex?.StackTrace}");
            if (ex != null)
                AppManager.SendErrorTracking(ex);

            return returnValue;
        }

        #endregion
    }

    public class RunHistorySqlException : Exception
    {
        #region Properties

        public ErrorLoc ErrorLoc { get; set; } = new ErrorLoc();

        #endregion

        #region Constructors

        public RunHistorySqlException()
        {
        }

        public RunHistorySqlException(string message)
            : base(message)
        {
        }

        public RunHistorySqlException(string message, Exception inner)
            : base(message, inner)
        {
        }

        #endregion

        #region Public Static Members

        /// <summary>
        /// Builds the message and ErrorLoc from the same location, so catch sites can read the
        /// location without parsing the text.
        /// </summary>
        public static RunHistorySqlException Create(ErrorLoc loc)
        {
            return new RunHistorySqlException($"Run history error: {loc}") { ErrorLoc = loc };
        }

        #endregion
    }
}
