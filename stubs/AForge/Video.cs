// Stand-in for AForge's camera classes (AForge.Video, AForge.Video.DirectShow, AForge.Imaging). The
// camera is a device that is not here: no video input device is listed, and a capture device has
// no capabilities and delivers no frame.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public class VideoSourceErrorEventArgs : EventArgs
    {
        public VideoSourceErrorEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
        }

        public string MonikerString { get; }
    }

    /// <summary>
    /// The devices of a category: none here.
    /// </summary>
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
        }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
    }

    public class VideoCaptureDevice
    {
        public VideoCaptureDevice(string deviceMoniker)
        {
        }

        public event NewFrameEventHandler NewFrame;

        public event VideoSourceErrorEventHandler VideoSourceError;

        public VideoCapabilities[] VideoCapabilities { get; } = new VideoCapabilities[0];

        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// There is no device to start: reports that as a video source error.
        /// </summary>
        public void Start()
        {
            VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs("The video device is not available"));
        }

        public void SignalToStop()
        {
            IsRunning = false;
        }

        public void WaitForStop()
        {
        }

        public void Stop()
        {
            IsRunning = false;
        }
    }
}

namespace AForge.Imaging
{
    public static class Image
    {
        public static Bitmap Clone(Bitmap source)
        {
            return new Bitmap(source);
        }
    }
}
