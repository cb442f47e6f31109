/*
 * Writes entries to a Windows event log set up from appSettings. The static constructor runs once
 * before first use. It reads EventLog as the log name, EventSource (defaulting to the log name)
 * and EventLevel, registers the source if it is missing, and opens the log only when a name is
 * configured. WriteEvt ranks the entry type, drops entries ranked above the configured level,
 * formats the text and writes it only if the log was opened. Failures become "ERROR: ..." lines
 * through ClTrace, which end in CLogger.Info.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace DaldaTor
{
    public class ClTraceEvt
    {
        private static EventLog m_EvtLog = null;

        private static string Source = null;
        private static string Name = null;
        /// <summary>
        /// Highest rank written; a missing or unparsable EventLevel gives 0, which lets only
        /// Information and unranked types through.
        /// </summary>
        private static int Level = 0;
        static ClTraceEvt()
        {
            try
            {
                Name = ConfigurationSettings.AppSettings["EventLog"];
                Source = ConfigurationSettings.AppSettings["EventSource"];

                string Evt_Level = ConfigurationSettings.AppSettings["EventLevel"];
                if (Evt_Level == null)
                    Level = 0;
                else
                {
                    try { Level = Convert.ToInt32(Evt_Level); }
                    catch { Level = 0; }
                }

                if (Name != null)
                {
                    if (Source == null)
                        Source = Name;

                    // If checking or registering the source throws, the catch leaves m_EvtLog null
                    // and later writes are silently skipped.
                    if (!EventLog.SourceExists(Source))
                    {
                        EventLog.CreateEventSource(Source, Name);
                    }
                    m_EvtLog = new EventLog();
                    m_EvtLog.Source = Source;
                }
            }
            catch (Exception ex)
            {
                ClTrace.WriteLine("ERROR: {0}", ex.Message);
            }
        }

        public static void WriteEvt(string strFormat, EventLogEntryType type, params object[] args)
        {
            string logstr;
            int ilevel = 0;
            try
            {
                // Ranks are Information 0, Warning 1, Error 2 and FailureAudit 3; SuccessAudit is
                // not listed and keeps 0. For example, EventLevel "1" passes Information and
                // Warning but drops Error.
                switch (type)
                {
                    case EventLogEntryType.Information: ilevel = 0; break;
                    case EventLogEntryType.Warning: ilevel = 1; break;
                    case EventLogEntryType.Error: ilevel = 2; break;
                    case EventLogEntryType.FailureAudit: ilevel = 3; break;
                }

                if (ilevel > Level) return;

                // Formatting always runs, even with no arguments, so braces in the text must be
                // doubled; a FormatException goes to the catch.
                logstr = string.Format(strFormat, args);
                if (m_EvtLog != null)
                    m_EvtLog.WriteEntry(logstr, type);
            }
            catch (Exception ex)
            {
                ClTrace.WriteLine("ERROR: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Same level filter; id becomes the event ID, the category is 0, and data is attached as
        /// raw bytes.
        /// </summary>
        public static void WriteEvt(string strFormat, EventLogEntryType type, int id, byte[] data, params object[] args)
        {
            string logstr;
            int ilevel = 0;
            try
            {
                switch (type)
                {
                    case EventLogEntryType.Information: ilevel = 0; break;
                    case EventLogEntryType.Warning: ilevel = 1; break;
                    case EventLogEntryType.Error: ilevel = 2; break;
                    case EventLogEntryType.FailureAudit: ilevel = 3; break;
                }

                if (ilevel > Level) return;

                logstr = string.Format(strFormat, args);
                if (m_EvtLog != null)
                    m_EvtLog.WriteEntry(logstr, type, id, 0, data);
            }
            catch (Exception ex)
            {
                ClTrace.WriteLine("ERROR: {0}", ex.Message);
            }
        }
    }
}
