/*
 * Cross-fades a slide picture and caption whenever the bound slide source updates. The handler
 * splits the semicolon-separated source string into an image URI, a caption and a style key.
 * ChangeSlide then fades the grid out, swaps the content and fades it back in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ZalreRia.ElriNor.Views
{
    /// <summary>
    /// Interaction logic for SlideShowView.xaml
    /// </summary>
    public partial class SlideShowView : UserControl
    {
        /// <summary>
        /// Each fade lasts 1.5 seconds: 0 days, 0 hours, 0 minutes, 1 second, 500 milliseconds.
        /// </summary>
        TimeSpan fadeIn = new TimeSpan(0, 0, 0, 1, 500);
        TimeSpan fadeOut = new TimeSpan(0, 0, 0, 1, 500);
        public SlideShowView()
        {
            InitializeComponent();
        }

        private void OnSlideTargetUpdated(object sender, DataTransferEventArgs args)
        {
            // Any error, such as a bad URI, a missing style key or fewer than five fields, leaves
            // the current slide showing.
            try
            {
                string textSource = "";
                Style imageStyle = null;
                // Field 0 is the image URI, field 1 the caption and field 4 a resource key for the
                // caption's Style; fields 2 and 3 are not read.
                string[] slideComponents = slideSourcePath.Content.ToString().Split(';');
                BitmapImage imageSource = new BitmapImage(new Uri(slideComponents[0]));

                if (!string.IsNullOrEmpty(slideComponents[1]))
                    textSource = slideComponents[1];
                if (!string.IsNullOrEmpty(slideComponents[4]))
                    imageStyle = Application.Current.FindResource(slideComponents[4]) as Style;

                ChangeSlide(imageSource, textSource, imageStyle, fadeOut, fadeIn);
            }
            catch (Exception e)
            {
                // do nothing
            }
        }

        private void ChangeSlide(ImageSource imgsrc, string txtSrc, System.Windows.Style txtStyle, TimeSpan fadeOutTime, TimeSpan fadeInTime)
        {
            // No From value is given, so the fade-in runs from the current opacity up to 1.
            DoubleAnimation fadeInAnimation = new DoubleAnimation(1, fadeInTime);
            // When a picture is already shown, the content is swapped only after the fade-out
            // completes, so the old slide never changes while visible.
            if (image1.Source != null)
            {
                DoubleAnimation fadeOutAnimation = new DoubleAnimation(0, fadeOutTime);
                fadeOutAnimation.Completed += delegate (object o, EventArgs e)
                {
                    image1.Source = imgsrc;
                    textBlock1.Text = txtSrc;
                    if (txtStyle != null)
                        textBlock1.Style = txtStyle;
                    fadeGrid.BeginAnimation(OpacityProperty, fadeInAnimation);
                };
                fadeGrid.BeginAnimation(OpacityProperty, fadeOutAnimation);
            }
            else
            {
                // For the first slide there is no fade-out, so the grid is hidden before the
                // fade-in starts.
                fadeGrid.Opacity = 0;
                image1.Source = imgsrc;
                textBlock1.Text = txtSrc;
                if (txtStyle != null)
                    textBlock1.Style = txtStyle;
                fadeGrid.BeginAnimation(OpacityProperty, fadeInAnimation);
            }
        }
    }
}
