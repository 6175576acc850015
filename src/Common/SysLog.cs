namespace DorbeVex.Common
{
    #region Usings

    using System;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// System log, written through <see cref="Trace"/>; the caller chooses where it goes with
    /// <see cref="Trace.Listeners"/>.
    /// </summary>
    public static class SysLog
    {
        #region Public Methods

        /// <summary>
        /// Logs an information line.
        /// </summary>
        /// <param name="format">
        /// The message, or a composite format when arguments are given.
        /// </param>
        /// <param name="args">
        /// The format arguments.
        /// </param>
        public static void Info(string format, params object[] args)
        {
            Trace.TraceInformation(args.Length == 0 ? format : string.Format(format, args));
        }

        /// <summary>
        /// Logs an error line with the exception's message.
        /// </summary>
        /// <param name="ex">
        /// The exception.
        /// </param>
        /// <param name="message">
        /// The message.
        /// </param>
        public static void Error(Exception ex, string message)
        {
            Trace.TraceError(message + " " + ex.Message);
        }

        #endregion
    }
}
