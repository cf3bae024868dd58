using System;
using System.Runtime.Serialization;

namespace ZalreRia.ISeriesPlus.Utilities.Win32
{
    /// <summary>
    /// This Exception is thrown by the UserAccountHelper component if anything goes wrong.
    /// </summary>
    [Serializable]
    public class UserAccountHelperException : Exception
    {
        /// <summary>
        /// Constructs an instance of the UserAccountHelperException class without a specific message.
        /// </summary>
        public UserAccountHelperException()
        {
        }

        /// <summary>
        /// Constructs an instance of the UserAccountHelperException class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public UserAccountHelperException(String message) : base(message)
        {
        }

        /// <summary>
        /// Constructs an instance of the UserAccountHelperException class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public UserAccountHelperException(String message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructs an instance of the UserAccountHelperException class.
        /// </summary>
        /// <param name="info">The SerializationInfo object.</param>
        /// <param name="context">Context information.</param>
        protected UserAccountHelperException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
