/*
 * Carries one value of any type as event data.
 */
using System;

namespace ZalreRia.ISeriesPlus.Utilities
{
    public class ParameterizedEventArgs<T> : EventArgs
    {
        public ParameterizedEventArgs(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Handlers may overwrite the value after construction.
        /// </summary>
        public T Value { get; set; }
    }
}
