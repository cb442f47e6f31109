/*
 * Checks the logging front ends CLogger, ClTrace and ClTraceEvt. Every NLog level is routed into
 * one in-memory target, and the captured lines are compared with expected text. The static
 * constructor installs that configuration once for the class. Each test first calls logged() to
 * drain earlier lines, then logs, then reads only its own new lines. The rights flags on CLogger
 * are static, so the test that turns them off restores them in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DaldaTor;
using DorsaLix;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Tests
{
    public class DaldaTorTests
    {
        /// <summary>
        /// The layout keeps only the level and the message, so an expected line reads as the level
        /// name, a colon, then the message exactly as the logger built it.
        /// </summary>
        private static readonly MemoryTarget _target = new MemoryTarget { Layout = "${level}:${message}" };

        /// <summary>
        /// This replaces the global LogManager.Configuration, so any logger in the process writes
        /// to _target while these tests run.
        /// </summary>
        static DaldaTorTests()
        {
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(_target);
            LogManager.Configuration = config;
        }

        /// <summary>
        /// The lines logged from this class since the last call.
        /// </summary>
        private static string[] logged()
        {
            // The filter drops output from other code that logs to the same global configuration,
            // and Clear makes the next call return only newer lines.
            string[] lines = _target.Logs.Where(u => u.Contains("DaldaTorTests.")).ToArray();
            _target.Logs.Clear();
            return lines;
        }

        [Fact]
        public void EachLevelIsPrefixedWithTheCallingMethod()
        {
            // This drains leftover lines so the assertion compares only what this test logs.
            logged();
            CLogger.Debug("a {0}", 1);
            CLogger.Info("b");
            CLogger.Warn("c {0}", "x");
            CLogger.Error("d {0}", "y");
            // ClTrace.WriteLine is expected as an Info line with the same "|" prefix, fifth in the
            // list.
            ClTrace.WriteLine("e {0}", 2);

            // Debug and Info messages follow the caller's class and method with "|", while Warn
            // and Error follow it with " : ", as the expected strings show.
            Assert.Equal(new[]
            {
                "Debug:DaldaTorTests.EachLevelIsPrefixedWithTheCallingMethod()|a 1",
                "Info:DaldaTorTests.EachLevelIsPrefixedWithTheCallingMethod()|b",
                "Warn:DaldaTorTests.EachLevelIsPrefixedWithTheCallingMethod() : c x",
                "Error:DaldaTorTests.EachLevelIsPrefixedWithTheCallingMethod() : d y",
                "Info:DaldaTorTests.EachLevelIsPrefixedWithTheCallingMethod()|e 2"
            }, logged());
        }

        [Fact]
        public void FormatsOnlyWithArgumentsAndNeverThrows()
        {
            logged();
            // "{braces}" with no arguments is expected verbatim, so a message is only formatted
            // when arguments are given.
            CLogger.Info("{braces}");
            // Two placeholders with one argument is expected to produce no line at all and no
            // exception, which is why the count is 3 and not 4.
            CLogger.Debug("{0} {1}", 1);
            CLogger.Error(new InvalidOperationException("boom"));
            // A null second argument still lets the first object be written as its type name
            // followed by "Value=v, ".
            CLogger.Parameters(new CContactInfo { Value = "v" }, null);

            string[] lines = logged();
            Assert.Equal("Info:DaldaTorTests.FormatsOnlyWithArgumentsAndNeverThrows()|{braces}", lines[0]);
            // StartsWith is used because the text after the exception message is not fixed by this
            // test.
            Assert.StartsWith("Error:DaldaTorTests.FormatsOnlyWithArgumentsAndNeverThrows() : boom", lines[1]);
            Assert.Equal("Info:DaldaTorTests.FormatsOnlyWithArgumentsAndNeverThrows()|CContactInfo : Value=v, ", lines[2]);
            Assert.Equal(3, lines.Length);
        }

        [Fact]
        public void RightsGateTheirLevels()
        {
            logged();
            try
            {
                // With RightLog off, Debug, Info and Warn are all expected to drop. Once it is
                // back on, turning off RightErrorLog drops only Error, which leaves Warn "d" and
                // Info "f".
                CLogger.RightLog = false;
                CLogger.Debug("a");
                CLogger.Info("b");
                CLogger.Warn("c");
                CLogger.RightLog = true;
                CLogger.RightErrorLog = false;
                CLogger.Warn("d");
                CLogger.Error("e");
                CLogger.Info("f");
            }
            finally
            {
                // The static flags outlive the test, so they are restored even when an assertion
                // fails; otherwise later tests would lose lines.
                CLogger.RightLog = true;
                CLogger.RightErrorLog = true;
            }

            Assert.Equal(new[] { "Warn", "Info" }, logged().Select(u => u.Split(':')[0]));
        }

        [Fact]
        public void EventLogTakesTheEntriesUpToEventLevel()
        {
            string store = Path.Combine(Path.GetTempPath(), "evt_" + Guid.NewGuid().ToString("N"));
            // The Mono event log backend is pointed at a fresh temporary folder, so the entries
            // read back come only from this test.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
            try
            {
                ClTraceEvt.WriteEvt("info {0}", EventLogEntryType.Information, 1);
                ClTraceEvt.WriteEvt("warning {0}", EventLogEntryType.Warning, 2);
                ClTraceEvt.WriteEvt("error {0}", EventLogEntryType.Error, 3);
                // Neither "error 3" nor this exception is expected in the log "TwsTests"; only the
                // Information and Warning entries reach it.
                CLogger.Error(new Exception("error 4"), true);

                var entries = new EventLog("TwsTests").Entries.Cast<EventLogEntry>().Select(u => u.Message);
                Assert.Equal(new[] { "info 1", "warning 2" }, entries);
            }
            finally
            {
                // Clearing the variable and deleting the folder keeps later code from writing into
                // this store.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                if (Directory.Exists(store))
                    Directory.Delete(store, true);
            }
        }
    }
}
