/*
 * Checks that the two callback adapters pass every notification of their service interface on to a
 * user callback with its values intact, drop notifications when no callback is set, and post them
 * through the synchronization context current when the adapter was made. Notify invokes each
 * interface method by reflection and builds the expected call strings. Recorder builds strings of
 * the same shape from the member names of its overrides, so the lists only match when each
 * interface method is named like the override it reaches. Make controls which context the adapter
 * sees while it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Xunit;
using ZalreRia.ISeriesPlus.Proxy;
using ZalreRia.ISeriesPlus.Proxy.Services;

namespace ZalreRia.Tests.ISeriesPlus
{
    public class CallbackAdapterTests
    {
        /// <summary>
        /// A single recorder serves both adapters, so it overrides every hook either of them can
        /// reach, including OnSwitchTriggered.
        /// </summary>
        private sealed class Recorder : ZalreRia.ISeriesPlus.Proxy.PowerBoardCallback
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// CallerMemberName fills name with the calling override's name, and a call without a
            /// value gives an empty pair of brackets, e.g. "OnLicenseChanged()", which matches
            /// string.Join over an empty argument array in Notify.
            /// </summary>
            private void Add(object value = null, [CallerMemberName] string name = null) => Calls.Add(name + "(" + value + ")");
            protected override void OnIsEyeTrackerEnabledChanged(bool value) => Add(value);
            protected override void OnIsSpeakerOperationAllowedChanged(bool value) => Add(value);
            protected override void OnIsHeadphoneAttachedChanged(bool value) => Add(value);
            protected override void OnIsWakeOnGazeEnabledChanged(bool value) => Add(value);
            protected override void OnIsMountedModeAllowedChanged(bool value) => Add(value);
            protected override void OnIsMountedModeEnabledChanged(bool value) => Add(value);
            protected override void OnIsFlightModeEnabledChanged(bool value) => Add(value);
            protected override void OnIsWlanEnabledChanged(bool value) => Add(value);
            protected override void OnIsBluetoothEnabledChanging() => Add();
            protected override void OnIsBluetoothEnabledChanged(bool value) => Add(value);
            protected override void OnLicenseChanged() => Add();
            protected override void OnCriticalTemperature() => Add();
            /// <summary>
            /// A byte prints as its number, e.g. "OnScreenBrightnessChanged(7)", the same text
            /// string.Join gives for the boxed sample.
            /// </summary>
            protected override void OnScreenBrightnessChanged(byte value) => Add(value);
            protected override void OnDisplayRotationChanged(bool value) => Add(value);
            protected override void OnIsMicrophoneDspModeChanged(bool value) => Add(value);
            protected override void OnIsDefaultAudioDetectionEnabledChanged(bool value) => Add(value);
            protected override void OnCustomCommandTriggered(Guid value) => Add(value);
            /// <summary>
            /// The id and value joined by one space match string.Join(" ", args) over two
            /// arguments, e.g. "OnSwitchTriggered(3 Up)".
            /// </summary>
            protected override void OnSwitchTriggered(int id, SwitchTriggeredEventType value) => Add(id + " " + value);
        }

        /// <summary>
        /// Only Post is overridden, so posted work waits in the queue until the test runs it, in
        /// posting order.
        /// </summary>
        private sealed class QueueingContext : SynchronizationContext
        {
            public readonly Queue<Action> Posted = new Queue<Action>();
            public override void Post(SendOrPostCallback d, object state) => Posted.Enqueue(() => d(state));
        }

        /// <summary>
        /// A fresh Guid on each run, which serves as the first Guid sample.
        /// </summary>
        private static readonly Guid Command = Guid.NewGuid();

        // One of two values of each type, so an adapter that forwards a constant is caught.
        private static object Sample(Type type, bool first)
        {
            if (type == typeof(bool)) return first;
            if (type == typeof(byte)) return first ? (byte)7 : (byte)200;
            if (type == typeof(int)) return first ? 3 : 4;
            if (type == typeof(Guid)) return first ? Command : Guid.Empty;
            // Every parameter type other than the four above is treated as the switch event type.
            return first ? SwitchTriggeredEventType.Up : SwitchTriggeredEventType.Down;
        }

        // Calls every notification of the service interface on the adapter twice, with each of the
        // two values, as WCF would, and returns what the recorder should see.
        private static List<string> Notify(Type serviceInterface, object adapter)
        {
            var expected = new List<string>();
            foreach (var method in serviceInterface.GetMethods())
            {
                foreach (var first in new[] { true, false })
                {
                    // Parameters of one method all take the first sample on the first pass and the
                    // second sample on the second pass.
                    var args = method.GetParameters().Select(p => Sample(p.ParameterType, first)).ToArray();
                    method.Invoke(adapter, args);
                    // Entries are added in invocation order, so the comparison also checks that
                    // the adapter keeps that order.
                    expected.Add(method.Name + "(" + string.Join(" ", args) + ")");
                }
            }
            return expected;
        }

        public static IEnumerable<object[]> Adapters()
        {
            yield return new object[] { typeof(IPowerBoardCallback), typeof(ZalreRia.ISeriesPlus.Proxy.Services.PowerBoardCallback) };
            yield return new object[] { typeof(IInputListenerCallback), typeof(InputListenerCallback) };
        }

        // Makes the adapter on a thread whose context is the given one (xunit's own otherwise),
        // with a recorder set as its Callback.
        private static object Make(Type adapterType, SynchronizationContext context, Recorder recorder)
        {
            var previous = SynchronizationContext.Current;
            // Setting the context before construction lets the adapter capture it. A null context
            // means no context is captured.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var adapter = Activator.CreateInstance(adapterType);
                // The property is set by reflection so one helper works for both adapter types.
                adapterType.GetProperty("Callback").SetValue(adapter, recorder);
                return adapter;
            }
            finally
            {
                // The previous context is restored even if construction throws, so the rest of the
                // test thread keeps its own context.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Theory]
        [MemberData(nameof(Adapters))]
        public void EveryNotificationReachesTheCallback(Type serviceInterface, Type adapterType)
        {
            var recorder = new Recorder();
            var adapter = Make(adapterType, null, recorder);

            var expected = Notify(serviceInterface, adapter);

            // With no captured context, the recorder must already hold every call when Notify
            // returns, so forwarding is expected to happen synchronously.
            Assert.Equal(expected, recorder.Calls);
        }

        [Theory]
        [MemberData(nameof(Adapters))]
        public void WithoutCallbackNotificationsAreDropped(Type serviceInterface, Type adapterType)
        {
            // This test has no assertion. It passes as long as no notification throws when
            // Callback is null.
            Notify(serviceInterface, Make(adapterType, null, null));
        }

        [Theory]
        [MemberData(nameof(Adapters))]
        public void NotificationsArePostedToTheContextCapturedAtConstruction(Type serviceInterface, Type adapterType)
        {
            var context = new QueueingContext();
            var recorder = new Recorder();
            var adapter = Make(adapterType, context, recorder);

            var expected = Notify(serviceInterface, adapter);

            // Nothing may reach the recorder before the posted work runs, which shows the adapter
            // posts to the context instead of calling directly.
            Assert.Empty(recorder.Calls);
            // Draining the queue in FIFO order must reproduce the expected calls in the same
            // order.
            while (context.Posted.Count > 0)
            {
                context.Posted.Dequeue()();
            }
            Assert.Equal(expected, recorder.Calls);
        }
    }
}
