/*
 * Forwards service callbacks for custom commands and switch events to the assigned
 * PowerBoardCallback, posting each onto the synchronization context captured at construction, or
 * running it on the calling thread when none was captured.
 */
using System;
using System.ServiceModel;
using System.Threading;


namespace ZalreRia.ISeriesPlus.Proxy.Services
{
    /// <summary>
    /// WCF does not marshal callbacks to a context here; that is done by hand in ContextPost
    /// instead.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Reentrant)]    
    public sealed class InputListenerCallback : IDelegatedInputListenerCallback, IInputListenerCallback
    {
        private readonly SynchronizationContext _context;

        public InputListenerCallback()
        {
            // Construct this on the thread whose context should receive events.
            _context = SynchronizationContext.Current;                        
        }

        public Proxy.PowerBoardCallback Callback { get; set; }

        void IInputListenerCallback.OnCustomCommandTriggered(Guid customCommandId)
        {
            if(Callback != null)
            {
                // Callback is checked again inside the action because it may be cleared before the
                // posted action runs.
                ContextPost(() => Callback?.OnCustomCommandTriggered(customCommandId));
            }
        }

        void IInputListenerCallback.OnSwitchTriggered(int id, SwitchTriggeredEventType eventType)
        {
            if (Callback != null)
            {
                ContextPost(() => Callback?.OnSwitchTriggered(id, eventType));
            }
        }

        private void ContextPost(Action action)
        {
            if (_context != null)
            {
                _context.Post((state) => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
