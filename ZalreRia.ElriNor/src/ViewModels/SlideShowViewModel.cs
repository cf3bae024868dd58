using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Windows;
using System.Windows.Threading;

namespace ZalreRia.ElriNor.ViewModels
{
    /// <summary>
    /// Timed slideshow shown while setup runs; each tick shows one slide, and an estimate slide and
    /// an almost-finished slide are each slipped in at most once.
    /// </summary>
    class SlideShowViewModel : Screen
    {
        #region data
        readonly Stopwatch elapsedTime;                 // slideShow's own stopwatch
        private readonly int defaultInterval;           // default image show interval
        private int estMinutesMinimum;                  // factor for Estimater slide showing 
        readonly DispatcherTimer dispatcherTimer;      // timer for got to next slide
        private readonly FileInfo[] slides;             // slides from directory
        private readonly string imagePath;              // images' path defined resources .RESX

        public SlideShowViewModel(TimeSpan estimate, ResourceSet slideRes)
        {
            // The estimate slide is shown only when the estimate's whole minutes are at least this
            // value.
            estMinutesMinimum = 2;      // force configurator in 2 min waiting time
            _estimate = estimate;
            rd = slideRes;
            // fill some read resources
            imagePath = rd.GetString("SlidesImagePath");
            var d = new DirectoryInfo(imagePath); 
            // Slide images are picked by position in this file list, so the numbers in slide
            // entries must match the order of the files in the folder.
            slides = d.GetFiles("*.*");
            // get loop slide as defined and if it incorrect use all slides
            totalLoopSlides = Convert.ToInt32(rd.GetString("TotalLoopSlides"));
            // A missing or below-one count falls back to the last file index, so the loop covers
            // every file in the folder.
            if (totalLoopSlides < 1) totalLoopSlides = slides.Length - 1;

            // default interval
            defaultInterval = Convert.ToInt32(rd.GetString("SlidesDefaultIntervalSeconds"));
            // timer for slides
            dispatcherTimer = new DispatcherTimer(DispatcherPriority.Send);
            // Each tick stops the timer before the next slide sets a new interval, so slides can
            // have different lengths.
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);

            // State of the estimation showing status
            almostFinishedShown = false;    // Notify when time to show is about '30' seconds left
            estimateShown = false;          // Notify when time to show setup setup time estimation
 
            // Init setup time estimation counter
            elapsedTime = new Stopwatch();
            // Elapsed time is measured from construction and compared against the estimate for the
            // almost-finished check.
            elapsedTime.Start();

            // init stage
            almostString = "";
            estimateString = "";
            // Slide entries must be parsed before the first slide is picked, or the first slide
            // gets the empty default.
            SlideShowInit();
            NextSlide();
        }

        protected override void OnActivate()
        {
            dispatcherTimer.Start();
        }

        protected override void OnDeactivate(bool close)
        {
            // A slideshow that is no longer shown stops turning slides until it is shown again.
            dispatcherTimer.Stop();

            base.OnDeactivate(close);
        }

        public string SlideSource
        {
            get { return _SlideSource; }
            set
            {
                _SlideSource = value; 
                NotifyOfPropertyChange(() => SlideSource);
            }
        }

        public string SlideText
        {
            get { return _SlideText; }
            set
            {
                _SlideText = value;
                NotifyOfPropertyChange(() => SlideText);
            }
        }
        #endregion    // data end

        #region private void SlideShowInit()
        /* Loads the slideshowState from resource file one by one
         * Generates dictionary with installer slide command.
         * Every command specify next slide loading
         * and it's defined interval time
         */
        private void SlideShowInit()
        {
            // first loop though all slide states from RESX
            foreach (System.Collections.DictionaryEntry i in rd)
            {
                // get slide states
                if(i.Key.ToString().StartsWith("_slide_"))
                {
                    // get slide state from resource
                    string[] slideState = i.Value.ToString().Split(';');
                    // handle Estimate setup time
                    if (i.Key.ToString() == "_slide_Estimate") estimateString = i.Value.ToString();
                    // handle Almost has to be finish
                    else if (i.Key.ToString() == "_slide_Almost") almostString = i.Value.ToString();
                    else
                    {
                        // handle normal slide states
                        try
                        {
                            // Entries are keyed by their second field, the image number. An entry
                            // with a missing or non-numeric field, or a repeated number, is
                            // dropped silently.
                            slideStrings.Add(Convert.ToInt32(slideState[1]),i.Value.ToString());
                        }
                        catch { };
                    }
                }
            }
        }
        #endregion

        #region private void NextSlide()
        /*
         * load next slide, update label and set slide show time
         */
        private void NextSlide()
        {
            // handle slide in addition to slide stack string parse this string
            string slideString;
            // Only ordinary slides move the loop forward; the inserted slides keep the index, so
            // the loop picks up again where it left off.
            bool loopSlide = true;
            int image;

            //  Force setup time estimation if user waiting too long time, this screen
            //  will be showed only once at specified delay and subsequent times
            if ((slideIndex > 0) && ((int)_estimate.TotalMinutes >= estMinutesMinimum) 
                && (estimateShown == false) 
                && !String.IsNullOrEmpty(estimateString))
            {
                // The estimate text may hold a {0} placeholder that is filled with the whole
                // minutes of the estimate; for 3 min 20 s it gets 3, for 1 h 1 min 61.
                slideString = String.Format(estimateString, (int)_estimate.TotalMinutes);
                string[] ss = slideString.Split(';');
                // Field layout is key;image;seconds;text..., so the second field picks the image
                // and the third gives the display time in seconds.
                nextInterval = Convert.ToInt32(ss[2]);
                image = Convert.ToInt32(ss[1]);
                estimateShown = true;
                loopSlide = false;
            }
            // Show setup, setup is Almost finished if needed.
            // if rest of setup under 30s show them 'ALMOST FINISHED'
            else if ((_estimate.TotalSeconds > 60) // do not override estimate message.  
                && ((_estimate.TotalSeconds - elapsedTime.Elapsed.TotalSeconds) < 30) 
                && (almostFinishedShown == false)
                && !String.IsNullOrEmpty(almostString))
            {
                slideString = almostString;
                string[] ss = slideString.Split(';');
                nextInterval = Convert.ToInt32(ss[2]);
                image = Convert.ToInt32(ss[1]);
                almostFinishedShown = true;
                loopSlide = false;
            }
            else
            {
                // prepare string, else show normal installer slide
                bool exist = slideStrings.TryGetValue(slideIndex,out slideString);
                if (exist)
                {
                    // The matching entry's second field is not used here; the loop index itself
                    // picks the image.
                    string[] ss = slideString.Split(';');
                    nextInterval = Convert.ToInt32(ss[2]);
                    image = slideIndex;     // this is image number
                }
                else
                {
                    // empty slide if configuration is empty
                    slideString = ";;;";
                    nextInterval = defaultInterval;
                    image = slideIndex;     // this is image number
                }
            }
            // The entry text follows the image path after a ';', and the view splits it back out.
            SlideSource = "pack://application:,,,/" + imagePath + slides[image] + ";" + slideString;

            if (loopSlide)
            {
                ++slideIndex;
                // Wraps after totalLoopSlides, so indices run from 0 through totalLoopSlides
                // inclusive.
                if (slideIndex > totalLoopSlides) slideIndex = 0;
            }

            // A zero interval from the resources gives a zero-length timer interval.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, nextInterval);
            dispatcherTimer.Start();
        }
        #endregion

        #region DispatcherTimer_Tick
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            NextSlide();
        }
        #endregion

        #region data
        Dictionary<int, string> slideStrings = new Dictionary<int, string>();   // Generated only once in SlideShowInit()

        private string _SlideSource;
        private string _SlideText;
        private string almostString;        // else Estimator exist, this show slide text defined in res.
        private string estimateString;      // first Estimator then slide defined res.
        int slideIndex;                 // index of the slide to be loaded
        int nextInterval;               // next image to loaded interval
        readonly int totalLoopSlides;   // total slides to be loaded before loop
        bool estimateShown;             // handle sending slide Estimate once
        bool almostFinishedShown;       // handle sending slide almost finished once
        TimeSpan _estimate;             // setup time estimation for installer setup
        readonly ResourceSet rd;        // resources (*.RESX) from out application
        #endregion
    }
}
