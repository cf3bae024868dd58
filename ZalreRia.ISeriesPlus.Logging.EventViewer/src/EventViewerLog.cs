/*
 * Turns leveled log calls into entries on an injected IEventLog. Debug and Info become
 * Information, Warn becomes Warning, and Error and Fatal become Error. The text of each exception
 * in the chain is added to the message. ErrorLogarithmic thins out repeated errors: it counts
 * identical entries under a lock and writes a full error only at counts that are powers of ten.
 * Entries can be read back filtered by source and severity, and disposing this logger disposes the
 * wrapped event log.
 */
namespace ZalreRia.ISeriesPlus.Logging.EventViewer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    public sealed class EventViewerLog : ILog
    {
        private readonly IEventLog _eventLog;
        private readonly IDictionary<object,int> _logarithmicLogEntries = new Dictionary<object, int>();
        private readonly object _logarithmicLogEntriesLock = new object();

        /// <summary>
        /// Rejects null, then writes entry id 1 at once, so creating a logger leaves a startup mark
        /// whenever the log is available.
        /// </summary>
        public EventViewerLog( IEventLog eventLog )
        {
            if ( eventLog == null )
            {
                throw new ArgumentNullException( "eventLog" );
            }

            _eventLog = eventLog;
            _eventLog.WriteEntry( 1, "Event Viewer logging initialized", EventLogEntryType.Information );
        }

        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }

        public void Debug( int id, object message, Exception exception )
        {
            // The message is cast to string, so callers of every level method pass a string or
            // null.
            string formatedMessage = GetFormatLogEntry( (string) message, exception );
            _eventLog.WriteEntry( id, formatedMessage, EventLogEntryType.Information );
        }

        public void Info( int id, object message, Exception exception )
        {
            string formatedMessage = GetFormatLogEntry( (string) message, exception );
            _eventLog.WriteEntry( id, formatedMessage, EventLogEntryType.Information );
        }

        public void Warn( int id, object message, Exception exception )
        {
            string formatedMessage = GetFormatLogEntry( (string)message, exception );
            _eventLog.WriteEntry( id, formatedMessage, EventLogEntryType.Warning );
        }

        public void Error( int id, object message, Exception exception )
        {
            string formatedMessage = GetFormatLogEntry( (string) message, exception );
            _eventLog.WriteEntry( id, formatedMessage, EventLogEntryType.Error );
        }

        public void ErrorLogarithmic(int id, object message, Exception exception)
        {
            // The match key is the message object itself. When an exception is present, the key
            // becomes one string of message, exception message and stack trace, so the same text
            // with different exceptions is counted separately.
            var logarithmicLogEntry = message;

            if( exception != null )
            {
                logarithmicLogEntry += exception.Message + exception.StackTrace;
            }

            // The lock guards the shared count dictionary, since the check, increment and add must
            // happen as one step for concurrent callers.
            lock( _logarithmicLogEntriesLock )
            {
                if( _logarithmicLogEntries.ContainsKey( logarithmicLogEntry ) )
                {
                    _logarithmicLogEntries[logarithmicLogEntry]++;
                    var numberOfErrors = _logarithmicLogEntries[logarithmicLogEntry];
                    var log = Math.Log10(numberOfErrors);

                    // Only counts whose base-10 log is a whole number are written as errors. A
                    // count of 10 gives 1 and writes "msg (x10)", and 100 gives 2. A count of 2
                    // gives 0.301, so that message goes to Log.Debug instead.
                    if (Math.Round((decimal)log) == (decimal)log)
                    {
                        Error(id, message + " (x" + numberOfErrors + ")", exception);
                    }
                    else
                    {
                        Log.Debug(message as string);
                    }
                }
                else
                {
                    // A first occurrence is stored with count 1 and written as a full error,
                    // without a suffix.
                    _logarithmicLogEntries.Add(logarithmicLogEntry, 1);
                    Error(id, message, exception);
                }
            }
        }

        public void Fatal(int id, object message, Exception exception)
        {
            string formatedMessage = GetFormatLogEntry( (string) message, exception );
            // Fatal uses the same Error entry type as Error, so the two cannot be told apart by
            // entry type in the event log.
            _eventLog.WriteEntry( id, formatedMessage, EventLogEntryType.Error );
        }

        /// <summary>
        /// Retrieve all listed log entries in eventLog
        /// </summary>
        /// <param name="level">
        /// Show the Events by and above the Selected EventLogEntryType type. Which is in following order: Information, Warning, Error.
        /// </param>
        /// <returns>Filtered log entries by source and EventLogEntryType</returns>
        public IList<EventLogEntry> GetAllLogEntries(EventLogEntryType level)
        {
            // EventLogEntryType values are Error 1, Warning 2 and Information 4, so <= level keeps
            // the chosen level and everything more severe.
            // A log that cannot be read gives no entries.
            return _eventLog.RetrieveAllLogEntries()?.Cast<EventLogEntry>().Where(
                           logEntry => logEntry.Source.Contains("Tobii") && logEntry.EntryType <= level).ToList() ?? new List<EventLogEntry>();
        }

        /// <summary>
        /// Appends each exception in the InnerException chain, outermost first, as a blank line,
        /// then the type name, message and stack trace. An exception with one inner exception adds
        /// two such blocks, and a null exception returns the message unchanged.
        /// </summary>
        private static string GetFormatLogEntry(string message, Exception exception)
        {
            string formatedMessage = message;
            for ( Exception ex = exception; ex != null; ex = ex.InnerException )
            {
                formatedMessage += Environment.NewLine + Environment.NewLine + ex.GetType() + ": " + ex.Message
                                   + Environment.NewLine + ex.StackTrace;
            }

            return formatedMessage;
        }

        private void Dispose( bool disposing )
        {
            if ( disposing )
            {
                // Disposes the IEventLog that was passed to the constructor, so this logger owns
                // it and it should not be used after disposal.
                _eventLog.Dispose();
            }
        }
    }
}
