using Caliburn.Micro;
using ZalreRia.ElriNor.Messages;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// Shown when no camera is found: the keys are then entered by hand.
    /// </summary>
    public class CameraFailureViewModel : Screen
    {
        private readonly IEventAggregator _eventAggregator;

        public CameraFailureViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void Ok()
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("cameraFailureOkEvent"));
        }
    }
}
