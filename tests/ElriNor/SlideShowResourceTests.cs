using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using Xunit;
using ZalreRia.ElriNor.Resources;

namespace ZalreRia.Tests.ElriNor
{
    public class SlideShowResourceTests
    {
        private static readonly string[] Keys =
        {
            "WelcomeBgImage", "GetStartedBgImage", "KeyBgImage", "QrBgImage", "SafetyBgImage", "SettingsBgImage",
            "SlidesImagePath", "TotalLoopSlides", "SlidesDefaultIntervalSeconds", "SlidesFinalImage",
            "SetupCompleteStyle", "RebootRequiredStyle", "_slide_Estimate", "_slide_Almost"
        };

        public static TheoryData<ResourceManager> Devices() => new TheoryData<ResourceManager>
        {
            EmpSlideShowData.ResourceManager, TALBETORSlideShowData.ResourceManager, I110SlideShowData.ResourceManager,
            TD110SlideShowData.ResourceManager, ISGGSlideShowData.ResourceManager, ISeriesSlideShowData.ResourceManager,
            Indi7SlideShowData.ResourceManager, IndiSlideShowData.ResourceManager
        };

        [Theory]
        [MemberData(nameof(Devices))]
        public void SlideShowDataHasItsKeysAndSlidesTheReadersTake(ResourceManager resources)
        {
            var set = resources.GetResourceSet(CultureInfo.CurrentUICulture, true, true);
            Assert.All(Keys, key => Assert.False(string.IsNullOrEmpty(set.GetString(key)), key));

            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, set.GetString("SlidesImagePath"));
            var images = Directory.GetFiles(folder).Length;
            var entries = set.Cast<System.Collections.DictionaryEntry>().Where(e => ((string)e.Key).StartsWith("_slide_")).ToList();
            Assert.True(int.Parse(set.GetString("TotalLoopSlides")) < images);
            Assert.Equal(int.Parse(set.GetString("TotalLoopSlides")) + 3, entries.Count);
            foreach (var entry in entries)
            {
                // The model reads the image number and the seconds; the view, behind the image URI,
                // the text and the style key.
                var fields = string.Format((string)entry.Value, 5).Split(';');
                Assert.Equal(4, fields.Length);
                Assert.InRange(int.Parse(fields[1]), 0, images - 1);
                Assert.True(int.Parse(fields[2]) > 0);
                Assert.NotEmpty(fields[0]);
            }
        }
    }
}
