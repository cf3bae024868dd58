/*
 * Checks that the wizard's screen view models publish the messages the shell expects. Each test
 * makes a new EventAggregator with a recording shell subscribed, invokes one screen action, and
 * compares what the shell received. The key screen publishes an ObjectDictionaryMessage carrying
 * label, serial and product key. Every other screen publishes one SimpleMessage whose text names
 * the button's event, driven by a table of factory, method name and expected text.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Xunit;
using ZalreRia.ElriNor;
using ZalreRia.ElriNor.Messages;
using ZalreRia.ElriNor.ViewModels;

namespace ZalreRia.Tests.ElriNor
{
    // The screens publish on a real EventAggregator; the texts are those ShellViewModel.Handle reads.
    public class WizardMessageTests
    {
        /// <summary>
        /// Both handlers add to one list: the text for a SimpleMessage, the dictionary for an
        /// ObjectDictionaryMessage. A test can then tell which kind arrived and that nothing else
        /// did.
        /// </summary>
        private sealed class Shell : IHandle<SimpleMessage>, IHandle<ObjectDictionaryMessage>
        {
            public readonly List<object> Received = new List<object>();
            public void Handle(SimpleMessage message) => Received.Add(message.Text);
            public void Handle(ObjectDictionaryMessage message) => Received.Add(message.Objects);
        }

        /// <summary>
        /// A new aggregator for each call keeps subscribers from different tests apart.
        /// </summary>
        private static Shell Listen(out EventAggregator events)
        {
            events = new EventAggregator();
            var shell = new Shell();
            events.Subscribe(shell);
            return shell;
        }

        [Fact]
        public void KeyViewSendsTheEnteredKeysForValidation()
        {
            var shell = Listen(out var events);
            // The product key is set through TextBox2 before ValidateKeys and is expected back
            // under productKey, next to the serial passed to the constructor.
            var model = new KeyViewModel(events, "TD110A12345", null, null) { TextBox2 = "ABCDE-FGHIJ" };

            model.ValidateKeys();

            // Assert.Single fails unless exactly one message arrived. IsType requires the exact
            // Dictionary<string, object> type, not a derived one.
            var keys = Assert.IsType<Dictionary<string, object>>(Assert.Single(shell.Received));
            Assert.Equal("validateKeysEvent", keys["label"]);
            Assert.Equal("TD110A12345", keys["serialNumber"]);
            Assert.Equal("ABCDE-FGHIJ", keys["productKey"]);
        }

        /// <summary>
        /// Each row holds a factory taking the aggregator, the name of a public parameterless
        /// method, and the one text that method must publish. Factories are used because the
        /// aggregator only exists once the test runs. A screen with two buttons shares one factory
        /// across its two rows.
        /// </summary>
        public static IEnumerable<object[]> Screens()
        {
            Func<IEventAggregator, object> welcome = e => new WelcomeGetStartedViewModel(e, null);
            Func<IEventAggregator, object> safety = e => new SafetyViewModel(e, null);
            Func<IEventAggregator, object> decline = e => new SafetyDeclineViewModel(e);
            Func<IEventAggregator, object> failover = e => new QrFailoverViewModel(e);
            Func<IEventAggregator, object> error = e => new ErrorViewModel(e);
            yield return new object[] { welcome, "GetStarted", "getStartedEvent" };
            yield return new object[] { safety, "Accept", "safetyAcceptEvent" };
            yield return new object[] { safety, "Decline", "safetyDeclineEvent" };
            yield return new object[] { decline, "Retry", "safetyRetryAcceptedEvent" };
            yield return new object[] { decline, "Decline", "safetyRetryDeclinedEvent" };
            yield return new object[] { failover, "Manual", "qrFailoverManualEvent" };
            yield return new object[] { failover, "Qr", "qrFailoverQrEvent" };
            // The cast is needed because a lambda has no type of its own when placed into an
            // object array.
            yield return new object[] { (Func<IEventAggregator, object>)(e => new CameraFailureViewModel(e)), "Ok", "cameraFailureOkEvent" };
            yield return new object[] { (Func<IEventAggregator, object>)(e => new AutologonFailureViewModel(e)), "Ok", "autologonFailureOkEvent" };
            yield return new object[] { (Func<IEventAggregator, object>)(e => new ConnectChargerViewModel(e)), "Ok", "connectChargerOkEvent" };
            yield return new object[] { error, "CloseAndShutdown", "closeAndShutdownEvent" };
            yield return new object[] { error, "LaunchSupport", "launchSupportEvent" };
        }

        [Theory]
        [MemberData(nameof(Screens))]
        public void ScreenButtonsPublishWhatTheShellHandles(Func<IEventAggregator, object> screen, string button, string message)
        {
            var shell = Listen(out var events);
            var model = screen(events);

            // The method is found by its name from the row. Comparing against a one-element array
            // shows exactly one SimpleMessage was published, with no dictionary.
            model.GetType().GetMethod(button).Invoke(model, null);

            Assert.Equal(new object[] { message }, shell.Received);
        }
    }
}
