/*
 * Writes timestamped messages to a Windows event log, but only when the given source already
 * exists. Each message is prefixed with a clock time, the process id and the managed thread id. If
 * the source is missing, or checking for it raises a SecurityException, no EventLog is created. In
 * that case every member quietly does nothing, gives an empty source or returns null entries.
 */
namespace ZalreRia.ISeriesPlus.Logging.EventViewer
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Security;
    using System.Threading;

    public class EventLogWrapper : IEventLog
    {
        private readonly EventLog _eventLog;

        private readonly Stopwatch _sw;
        private readonly DateTime _startDate;
        private readonly int _processId;

        public EventLogWrapper( string source )
        {
            _sw = new Stopwatch();
            // The start time is read once, and the stopwatch adds the elapsed time to it, so every
            // timestamp comes from this one DateTime.Now reading.
            _startDate = DateTime.Now;
            _sw.Start();

            _processId = Process.GetCurrentProcess().Id;

            try
            {
                // SourceExists can throw SecurityException when some logs cannot be searched; the
                // catch below swallows it and leaves _eventLog null.
                if ( EventLog.SourceExists( source ) )
                {
                    _eventLog = new EventLog();
                    // Set through the property, so the source name goes onto the EventLog that was
                    // just created.
                    Source = source;
                }
            }
            catch ( SecurityException )
            {
            }
        }

        public string Source
        {
            get
            {
                return _eventLog == null ? string.Empty : _eventLog.Source;
            }

            set
            {
                if ( _eventLog != null )
                {
                    _eventLog.Source = value;
                }
            }
        }

        public void WriteEntry(int id, string message, EventLogEntryType eventLogEntryType)
        {
            if (_eventLog == null)
            {
                return;
            }

            // For example "10:00:01.5000 [4312, 7]: Started".
            string messageExtended = string.Format(
                CultureInfo.InvariantCulture,
                "{0} [{1}, {2}]: {3}",
                GetCurrentTime(),
                _processId,
                Thread.CurrentThread.ManagedThreadId,
                message);

            _eventLog.WriteEntry(messageExtended, eventLogEntryType, id);
        }

        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        public EventLogEntryCollection RetrieveAllLogEntries()
        {
            // Returns null, not an empty collection, when no log was opened, so callers must check
            // for it.
            return _eventLog == null ? null : _eventLog.Entries;
        }

        protected virtual void Dispose( bool disposeManaged )
        {
            if ( disposeManaged && _eventLog != null )
            {
                _eventLog.Dispose();
            }
        }

        private string GetCurrentTime()
        {
            // A start of 10:00:00 plus 1.5 s elapsed gives 10:00:01.5000.
            DateTime currentTime = _startDate.Add( _sw.Elapsed );

            return currentTime.ToString( "HH:mm:ss.ffff", CultureInfo.InvariantCulture );
        }
    }
}
