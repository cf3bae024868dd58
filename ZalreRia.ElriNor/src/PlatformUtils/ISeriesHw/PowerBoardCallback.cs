/*
 * Turns the power board's change notifications into .NET events that carry the new boolean value.
 * The notifications arrive through overrides of the proxy callback base class.
 * PowerBoardClientProvider creates one instance and passes it to the client it builds, so
 * subscribers attach to the provider's Callback. Each override forwards its argument unchanged to
 * the matching event, with this callback as the sender.
 */
using System;
using ZalreRia.ISeriesPlus.Proxy;
using ZalreRia.ISeriesPlus.Utilities;

namespace ZalreRia.ElriNor.PlatformUtils.ISeriesHw
{
    public class PowerBoardCallback : ISeriesPlus.Proxy.PowerBoardCallback
    {
        /// <summary>
        /// Each event carries the new state in ParameterizedEventArgs, and nothing is raised while
        /// no handler is attached.
        /// </summary>
        public event EventHandler<ParameterizedEventArgs<bool>> IsSpeakerOperationAllowedChanged;
        public event EventHandler<ParameterizedEventArgs<bool>> IsHeadphoneAttachedChanged;
        public event EventHandler<ParameterizedEventArgs<bool>> IsWakeOnGazeEnabledChanged;
        public event EventHandler<ParameterizedEventArgs<bool>> IsMountedModeAllowedChanged;
        public event EventHandler<ParameterizedEventArgs<bool>> IsMountedModeEnabledChanged;

        protected override void OnIsSpeakerOperationAllowedChanged(bool isSpeakerOperationAllowed)
        {
            InvokeHandler(IsSpeakerOperationAllowedChanged, isSpeakerOperationAllowed);
        }

        /// <summary>
        /// The board reports headphones as attached or not, and this raises that value as
        /// IsHeadphoneAttachedChanged.
        /// </summary>
        protected override void OnIsHeadphoneAttachedChanged(bool isHeadphoneEnabled)
        {
            InvokeHandler(IsHeadphoneAttachedChanged, isHeadphoneEnabled);
        }

        protected override void OnIsWakeOnGazeEnabledChanged(bool isEnabled)
        {
            InvokeHandler(IsWakeOnGazeEnabledChanged, isEnabled);
        }

        protected override void OnIsMountedModeAllowedChanged(bool isMountedModeAllowed)
        {
            InvokeHandler(IsMountedModeAllowedChanged, isMountedModeAllowed);
        }

        protected override void OnIsMountedModeEnabledChanged(bool isMountedModeEnabled)
        {
            InvokeHandler(IsMountedModeEnabledChanged, isMountedModeEnabled);
        }

        /// <summary>
        /// Taking the delegate as a parameter gives a single snapshot of the subscriber list, so
        /// the null check and the invocation work on the same list.
        /// </summary>
        private void InvokeHandler(EventHandler<ParameterizedEventArgs<bool>> handler, bool value)
        {
            handler?.Invoke(this, new ParameterizedEventArgs<bool>(value));
        }
    }
}
