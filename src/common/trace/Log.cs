/*
 * Two static facades over LogInfrastructure.Write, which decides by level whether a line is
 * written. The plain Log passes no ambit, which is written as "-".
 */
using System;
using System.Diagnostics;

namespace com.sap.nw.nwbc.util.trace
{
    public static class Log
    {
        public static void Verbose(object text) => LogInfrastructure.Write(TraceLevel.Verbose, null, text);

        public static void Error(object text) => LogInfrastructure.Write(TraceLevel.Error, null, text);

        /// <summary>
        /// The exception is formatted with its ToString(), so its type, message and stack trace all
        /// land on the trace line.
        /// </summary>
        public static void LogException(Exception ex, string context) => LogInfrastructure.Write(TraceLevel.Error, null, context + ": " + ex);
    }

    /// <summary>
    /// Same as <see cref="Log"/>, with each line tagged by the ambit's type name.
    /// </summary>
    public static class Log<TAmbit>
    {
        /// <summary>
        /// Computed once for each ambit type used as the generic argument.
        /// </summary>
        private static readonly string _ambit = typeof(TAmbit).Name;

        public static void Verbose(object text) => LogInfrastructure.Write(TraceLevel.Verbose, _ambit, text);

        public static void Error(object text) => LogInfrastructure.Write(TraceLevel.Error, _ambit, text);

        public static void LogException(Exception ex, string context) => LogInfrastructure.Write(TraceLevel.Error, _ambit, context + ": " + ex);
    }
}
