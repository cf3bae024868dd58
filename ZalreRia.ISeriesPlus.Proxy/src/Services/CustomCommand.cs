using System;

namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    /// <summary>
    /// Describes one custom command the device offers; the name and description follow the current
    /// device language.
    /// </summary>
    public class CustomCommand
    {
        /// <summary>
        /// The Id number to be used when referencing this custom command.
        /// </summary>
        public Guid CustomCommandId { get; set; }

        /// <summary>
        /// The name of the custom command in the current device language.
        /// </summary>
        public string LocalizedName { get; set; }

        /// <summary>
        /// A description of the custom command in the current device language.
        /// </summary>
        public string LocalizedDescription { get; set; }
    }
}
