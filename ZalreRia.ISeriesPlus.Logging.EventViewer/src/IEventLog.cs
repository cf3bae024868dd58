namespace ZalreRia.ISeriesPlus.Logging.EventViewer
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// The event log that EventViewerLog writes to.
    /// </summary>
    public interface IEventLog : IDisposable
    {
        string Source { get; set; }

        void WriteEntry(int id, string message, EventLogEntryType eventLogEntryType);

        EventLogEntryCollection RetrieveAllLogEntries();
    }
}
