/*
 * Tests EventViewerLog against a recording IEventLog: how levels map to entry types, that the
 * exception chain is appended to the message, that repeated errors are thinned out, and that
 * nothing is returned when entries cannot be read. The last test writes through the static Log
 * facade to the real Windows event log and reads the entry back through EventLogWrapper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xunit;
using ZalreRia.ISeriesPlus.Logging;
using ZalreRia.ISeriesPlus.Logging.EventViewer;

namespace ZalreRia.Tests.ISeriesPlus
{
    // One class, so the facade's source is registered before anything makes the facade's log.
    public class EventViewerLogTests
    {
        /// <summary>
        /// The last test reads entries back through an EventLogWrapper opened on this source.
        /// </summary>
        private const string FacadeSource = "ZalreRia ISeries Plus";

        /// <summary>
        /// Keeps each written entry as (id, message, type). It returns null from
        /// RetrieveAllLogEntries, as if the log could not be read.
        /// </summary>
        private sealed class RecordingEventLog : IEventLog
        {
            public readonly List<Tuple<int, string, EventLogEntryType>> Entries = new List<Tuple<int, string, EventLogEntryType>>();
            public string Source { get; set; }
            public void WriteEntry(int id, string message, EventLogEntryType type) => Entries.Add(Tuple.Create(id, message, type));
            public EventLogEntryCollection RetrieveAllLogEntries() => null;
            public void Dispose() { }
        }

        public EventViewerLogTests()
        {
            if (!EventLog.SourceExists(FacadeSource))
            {
                // Creating an event source needs administrative rights, so the test run needs them
                // the first time the source is missing.
                EventLog.CreateEventSource(FacadeSource, "Application");
            }
        }

        [Fact]
        public void LevelsWriteTheirEntryTypesWithTheExceptionChain()
        {
            var eventLog = new RecordingEventLog();
            var log = new EventViewerLog(eventLog);
            var error = new InvalidOperationException("outer", new ArgumentException("inner"));

            log.Debug(1, "debug", null);
            log.Info(2, "info", null);
            log.Warn(3, "warn", null);
            log.Error(4, "error", error);
            log.Fatal(5, "fatal", null);

            // Five calls give six entries because one Information entry comes before the first
            // call's entry. Debug and Info both map to Information, and Fatal maps to Error.
            Assert.Equal(new[] { EventLogEntryType.Information, EventLogEntryType.Information, EventLogEntryType.Information,
                EventLogEntryType.Warning, EventLogEntryType.Error, EventLogEntryType.Error }, eventLog.Entries.Select(e => e.Item3).ToArray());
            // Index 4 is the Error call because of the extra first entry.
            var text = eventLog.Entries[4].Item2;
            Assert.StartsWith("error", text);
            var outer = text.IndexOf("System.InvalidOperationException: outer", StringComparison.Ordinal);
            // outer > 0 means the message comes first. The outer exception's text must come before
            // the inner one's.
            Assert.True(outer > 0 && text.IndexOf("System.ArgumentException: inner", StringComparison.Ordinal) > outer);
            // With no exception, the message is written unchanged.
            Assert.Equal("info", eventLog.Entries[2].Item2);
        }

        [Fact]
        public void ErrorLogarithmicWritesTheFirstTenthAndHundredthRepeatAsErrors()
        {
            var eventLog = new RecordingEventLog();
            var log = new EventViewerLog(eventLog);

            // Of 100 identical calls, only the 1st, 10th and 100th are written, with the count
            // added from the 10th on. Calls 2–9 and 11–99 write nothing.
            for (int i = 0; i < 100; i++)
            {
                log.ErrorLogarithmic(7, "repeated", null);
            }

            Assert.Equal(new[] { "repeated", "repeated (x10)", "repeated (x100)" },
                eventLog.Entries.Skip(1).Select(e => e.Item2));
            Assert.All(eventLog.Entries.Skip(1), e => Assert.Equal(EventLogEntryType.Error, e.Item3));
        }

        [Fact]
        public void NoEntriesWhenTheLogCannotBeRead()
        {
            // A null entry collection from the log gives an empty result instead of an exception.
            Assert.Empty(new EventViewerLog(new RecordingEventLog()).GetAllLogEntries(EventLogEntryType.Information));
        }

        [Fact]
        public void FacadeWritesToTheComponentsEventSource()
        {
            var text = "facade warning " + Guid.NewGuid();

            Log.Warn(text);

            using (var wrapper = new EventLogWrapper(FacadeSource))
            {
                // The message is matched with EndsWith on the unique text, so any prefix the
                // facade adds is allowed. Single requires exactly one such entry.
                var entry = wrapper.RetrieveAllLogEntries().Cast<EventLogEntry>().Single(e => e.Message.EndsWith(text));
                Assert.Equal(EventLogEntryType.Warning, entry.EntryType);
            }
        }
    }
}
