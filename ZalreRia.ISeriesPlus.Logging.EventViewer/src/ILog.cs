namespace ZalreRia.ISeriesPlus.Logging
{
    using System;

    /// <summary>
    /// A log with one method a level; each takes an event id, the message and an optional exception.
    /// </summary>
    public interface ILog : IDisposable
    {
        void Debug(int id, object message, Exception exception);

        void Info(int id, object message, Exception exception);

        void Warn(int id, object message, Exception exception);

        void Error(int id, object message, Exception exception);

        void ErrorLogarithmic(int id, object message, Exception exception);

        void Fatal(int id, object message, Exception exception);
    }
}
