/*
 * Process-wide logger, created once in the static field and reached through Instance. It writes
 * each call as one Trace line whose category tells errors, events and the debug detail level
 * apart.
 */
using System;
using System.Diagnostics;

namespace Syrofen.Support.Support
{
    /// <summary>
    /// Writes each event as a line to System.Diagnostics.Trace.
    /// </summary>
    public class EventLogger
    {
        private static EventLogger m_instance = new EventLogger();

        #region constructor
        private EventLogger() { }
        #endregion constructor

        #region methods
        public void LogEvent(string message, bool isError, bool withStackTrace, Exception exception)
        {
            if (exception != null)
            {
                // With withStackTrace the exception's full ToString(), type and stack trace
                // included, goes in parentheses after the message; otherwise only its Message.
                message += " (" + (withStackTrace ? exception.ToString() : exception.Message) + ")";
            }
            Trace.WriteLine(message, isError ? "Error" : "Event");
        }

        public void LogDebugEvent(string message, EventDetailsType detailsType)
        {
            Trace.WriteLine(message, detailsType.ToString());
        }
        #endregion methods

        #region properties
        public static EventLogger Instance
        {
            get { return m_instance; }
        }
        #endregion properties
    }
}
