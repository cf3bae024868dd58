/*
 * Drives a Caliburn.Micro screen that streams a DirectShow camera through AForge, shows each frame
 * in WPF and hands every second frame to a BackgroundWorker that decodes QR codes with ZXing.
 * Activation sets up the worker, camera list and decoder. Deactivation unhooks the camera events,
 * disposes the worker and signals the camera to stop. A decoded text of the form serial:key turns
 * the rectangle green and, a second later, is published as a dictionary message. Repeated decode
 * exceptions instead offer a switch to manual key entry. Frames arrive on the capture thread, so
 * UI updates go through the application dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AForge.Video.DirectShow;
using Caliburn.Micro;
using ZXing;
using static ZalreRia.ElriNor.Helpers.BitmapUtil;
using ZalreRia.ElriNor.Messages;
using System.Windows;
using AForge.Video;
using System.Drawing;
using System.Linq.Expressions;

namespace ZalreRia.ElriNor.ViewModels
{
    public class QrViewModel : Screen, IDisposable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly BackgroundWorker ProcessFrame = new BackgroundWorker();
        FilterInfoCollection myCameras;
        VideoCaptureDevice myCaptureDevice;
        /// <summary>
        /// Index into the DirectShow video input list. A value beyond the list makes
        /// InitCaptureDevice fall back to the camera with the widest capture mode.
        /// </summary>
        int camSelected = 0;
        int frameIndex;
        /// <summary>
        /// With frameSkip at 1, frameIndex reaches 2 on every second frame, so half the frames are
        /// decoded while all of them are shown.
        /// </summary>
        private readonly int frameSkip = 1;
        BarcodeReader decoder;
        /// <summary>
        /// qrError counts decode exceptions since the last reset, and failover is the count it must
        /// exceed before the manual-entry prompt appears.
        /// </summary>
        int qrError;
        int failover;
        private BitmapSource _image;
        private SolidColorBrush _rectangleFillBrush;
        private string _bgImage;

        public QrViewModel(IEventAggregator eventAggregator, string img, int camera)
        {
            _eventAggregator = eventAggregator;

            // Neutral gray fill, which PublishKeys replaces with light green once a code is
            // accepted.
            RectangleFillBrush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#464646"));

            // A null or empty image name leaves BgImage null and raises no change notification.
            if (!string.IsNullOrEmpty(img))
                BgImage = img;

            camSelected = camera;
        }

        /// <summary>
        /// Each activation re-runs InitQrReader, which rebuilds the camera list and decoder and
        /// resets the failure count and limit to 0 and 100.
        /// </summary>
        protected override void OnActivate()
        {
            InitQrReader(camSelected);
        }

        protected override void OnDeactivate(bool close)
        {
            CleanupResources();

            base.OnDeactivate(close);
        }

        public string BgImage
        {
            get 
            { 
                return _bgImage; 
            }
            set
            {
                _bgImage = value;
                NotifyOfPropertyChange(() => BgImage);
            }
        }

        public BitmapSource CameraFrame
        {
            get { return _image; }
            set
            {
                // Stores a clone, so the view holds its own copy rather than the frozen instance
                // built from the capture thread's frame.
                _image = value.Clone();
                NotifyOfPropertyChange(() => CameraFrame);
            }
        }

        public SolidColorBrush RectangleFillBrush 
        { 
            get
            {
                return _rectangleFillBrush;
            }
            set
            {
                _rectangleFillBrush = value;
                NotifyOfPropertyChange(() => RectangleFillBrush);
            }
        }

        public void ShowKeyView()
        {
            SwitchToManualKeyEntry();
        }

        /// <summary>
        /// Toggles between device indexes 0 and 1. With a single camera, index 1 is out of range,
        /// and InitCaptureDevice picks the camera with the widest mode instead.
        /// </summary>
        public void CamSelectButton()
        {
            if (camSelected == 0)
            {
                camSelected = 1;
            }
            else
            {
                camSelected = 0;
            }

            InitCaptureDevice(camSelected);
        }

        private void InitQrReader(int i) 
        {
            //background workers do work stuff
            ProcessFrame.WorkerReportsProgress = false;
            ProcessFrame.WorkerSupportsCancellation = false;
            // A screen can be activated more than once, so the handler is hooked only once.
            ProcessFrame.DoWork -= new System.ComponentModel.DoWorkEventHandler(ProcessFrame_DoWork);
            ProcessFrame.DoWork += new System.ComponentModel.DoWorkEventHandler(ProcessFrame_DoWork);

            //no cameras
            myCameras = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (myCameras.Count < 1) 
            {
                //tell main window error
                _eventAggregator.PublishOnUIThread(new SimpleMessage("qrNoCameraEvent"));
                return;
            }

            InitCaptureDevice(i);

            // Limits each decode to upright QR symbols with the quicker search.
            decoder = new BarcodeReader
            {
                AutoRotate = false
            };
            decoder.Options.TryHarder = false;
            decoder.Options.PossibleFormats = new System.Collections.Generic.List<BarcodeFormat>() { BarcodeFormat.QR_CODE };

            qrError = 0;
            failover = 100;
        }

        private void InitCaptureDevice(int i)
        {
            int j = 0;
            int k = 0;
            int res_w = 0;
            int index = 0;
            try
            {
                // A running device is first unhooked and signaled to stop. WaitForStop then blocks
                // until its capture thread ends, so the old device fires no more frames once the
                // new one is built.
                if ((myCaptureDevice != null) && myCaptureDevice.IsRunning)
                {
                    CleanupResources();
                    myCaptureDevice.WaitForStop();
                }

                // Example: with two cameras, i = 2 gives 2 < 3 and becomes -1. Any i also becomes
                // -1 when no camera is listed.
                if (myCameras.Count < (i + 1)) { i = -1; }

                if (i < 0)
                {
                    // Keeps the first camera offering the widest frame width across all listed
                    // devices. A later camera wins only with a strictly wider mode, and index
                    // stays 0 when no device lists a capability.
                    for (j = 0; j < myCameras.Count; j++)
                    {
                        VideoCaptureDevice tmp = new VideoCaptureDevice(myCameras[j].MonikerString);
                        for (k = 0; k < tmp.VideoCapabilities.Length; k++)
                        {
                            if (tmp.VideoCapabilities[k].FrameSize.Width > res_w)
                            {
                                res_w = tmp.VideoCapabilities[k].FrameSize.Width;
                                index = j;
                            }
                        }
                    }
                    myCaptureDevice = new VideoCaptureDevice(myCameras[index].MonikerString);

                }
                else
                {
                    myCaptureDevice = new VideoCaptureDevice(myCameras[i].MonikerString);
                }

                myCaptureDevice.NewFrame += new NewFrameEventHandler(MyCaptureDevice_NewFrame);
                myCaptureDevice.VideoSourceError += new VideoSourceErrorEventHandler(MyCaptureDevice_VideoSourceError);

                // Chooses 640x480 when the device lists it, matched on the Size's text form. If no
                // mode matches, the device keeps its default resolution.
                for (int x = 0; x < myCaptureDevice.VideoCapabilities.Length; x++)
                {
                    if (myCaptureDevice.VideoCapabilities[x].FrameSize.ToString() == "{Width=640, Height=480}")
                    {
                        myCaptureDevice.VideoResolution = myCaptureDevice.VideoCapabilities[x];
                    }
                }
                myCaptureDevice.Start();
            }
            catch
            {
                // Any exception while stopping, enumerating or starting ends here, including
                // indexing an empty camera list after a toggle.
                MessageBox.Show("No camera detected!");
            }
        }


        private void MyCaptureDevice_VideoSourceError(object sender, VideoSourceErrorEventArgs eventArgs) 
        {
            MessageBox.Show(eventArgs.Description);
        }

        private void MyCaptureDevice_NewFrame(object sender, NewFrameEventArgs frameArgs) 
        {
            // Runs on the capture thread for every frame, including those that are only displayed.
            frameIndex++;

            // The frame is converted here and handed on without waiting, as a camera switch may
            // hold the UI thread in WaitForStop until this capture thread ends.
            var frame = NativeMethods.LoadBitmap(frameArgs.Frame);
            // Freezing makes the bitmap usable from the UI thread that the dispatcher call runs
            // on.
            frame.Freeze();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                CameraFrame = frame;
            }));

            if (frameIndex > frameSkip) 
            {
                frameIndex = 0;

                if (!ProcessFrame.IsBusy) 
                {
                    try
                    {
                        // The worker gets its own copy, which it disposes once decoding ends. An
                        // exception from RunWorkerAsync is swallowed, so only this frame is
                        // dropped.
                        ProcessFrame.RunWorkerAsync(AForge.Imaging.Image.Clone(frameArgs.Frame)); 
                    }
                    catch
                    {
                    }
                }
                // Only frames sent for decoding are disposed here; the in-between frames are not
                // disposed in this handler.
                frameArgs.Frame.Dispose();
            }
        }

        private void ProcessFrame_DoWork(object sender, DoWorkEventArgs e) 
        {
            Result result;

            // Only decode exceptions raise qrError; a frame with no code returns null and is not
            // counted. With failover at 100, the prompt comes after the 101st failure. Cancel
            // resets the count, doubles the limit, so 100 becomes 200, then 400, and starts the
            // camera again.
            if (qrError > failover)
            {
                // Stops the camera before the modal prompt. Invoke blocks this worker until the
                // dialog closes, so IsBusy stays true and no other frame starts decoding
                // meanwhile.
                myCaptureDevice.Stop();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (MessageBox.Show(LocalizationProvider.GetLocalizedValue<string>("failoverMsg", "strings"), LocalizationProvider.GetLocalizedValue<string>("failoverCap", "strings"), MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        _eventAggregator.PublishOnUIThread(new SimpleMessage("showKeyViewEvent"));
                    }
                    else
                    {
                        qrError = 0;
                        failover = 2 * failover;
                        myCaptureDevice.Start();
                    }
                });
            }

            // Whatever the prompt's outcome, the frame passed in is still decoded below.
            Bitmap readframe = (Bitmap)e.Argument;

            try
            {
                // decode the barcode from the frame
                result = decoder.Decode(readframe);
            }
            catch
            {
                // The finally block still disposes the frame before this return completes.
                qrError++;
                return;
            }
            finally
            {
                readframe.Dispose();
            }

            //if we have a hit in the qr reader then try to extract the keys
            if (result != null) 
            {
                // Signals the camera to stop without waiting. Because this happens before
                // ProcessCode, the camera stops even when the text has no colon.
                myCaptureDevice.SignalToStop();

                //not checking checksum or manufacturer
                ProcessCode(result.Text);
            }
        }

        private void ProcessCode(string code) 
        {
            // Example: "A1:B2:C3" splits into three parts, so serial "A1" and key "B2" are sent
            // and later parts are ignored. Text with no colon gives one part, and nothing is
            // published.
            string[] splitcode = code.Split(':');

            if (splitcode.Length >= 2)
            {
                var sendMessage = new System.Collections.Generic.Dictionary<string, object>
                {
                    { "label", "validateKeysEvent" },
                    { "serialNumber", splitcode[0] },
                    { "productKey", splitcode[1] }
                };

                //display a message to the user and go to keyview
                PublishKeys(sendMessage);
            }
        }



        private void SwitchToManualKeyEntry() 
        {
            _eventAggregator.PublishOnUIThread(new SimpleMessage("showKeyViewEvent"));
        }

        private void CleanupResources() 
        {
            //throw all the events away and stop the camera
            try
            {
                // Removing with fresh delegate instances works because delegate equality compares
                // target and method. The empty catch also absorbs a null device left by an
                // activation that found no camera.
                myCaptureDevice.NewFrame -= new NewFrameEventHandler(MyCaptureDevice_NewFrame);
                myCaptureDevice.VideoSourceError -= new VideoSourceErrorEventHandler(MyCaptureDevice_VideoSourceError);

                ProcessFrame.Dispose();
                myCaptureDevice.SignalToStop();
            }
            catch 
            {
            }
        }

        private async void PublishKeys(System.Collections.Generic.Dictionary<string, object> msg)
        {
            // On the worker thread this re-enters itself through the dispatcher, and Invoke
            // returns once the UI-thread call reaches its await.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    PublishKeys(msg);
                });
            }
            else
            {
                RectangleFillBrush = new SolidColorBrush(Colors.LightGreen);
                // The await frees the UI thread to show the green fill during the one-second pause
                // before the keys are published.
                await System.Threading.Tasks.Task.Delay(1000);
                _eventAggregator.PublishOnUIThread(new ObjectDictionaryMessage(msg));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the worker is disposed here; the camera is unhooked and stopped through
            // deactivation.
            if (disposing)
            {
                ProcessFrame.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
