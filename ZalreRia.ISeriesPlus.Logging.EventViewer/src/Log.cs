namespace ZalreRia.ISeriesPlus.Logging
{
    using System;
    using ZalreRia.ISeriesPlus.Logging.EventViewer;

    /// <summary>
    /// The components' log: one EventViewerLog over the event source of these components, made on
    /// first use. Where that source is not registered, nothing is written.
    /// </summary>
    public static class Log
    {
        private const string EventSource = "ZalreRia ISeries Plus";

        private static readonly Lazy<ILog> Instance =
            new Lazy<ILog>(() => new EventViewerLog(new EventLogWrapper(EventSource)));

        public static void Debug(string message)
        {
            Instance.Value.Debug(0, message, null);
        }

        public static void Warn(string message)
        {
            Instance.Value.Warn(0, message, null);
        }

        public static void Error(string message)
        {
            Instance.Value.Error(0, message, null);
        }
    }
}
