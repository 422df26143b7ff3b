/*
 * Tests MainPage's static save helpers by pointing XDG_DATA_HOME at a temporary folder, capturing
 * console output, and checking the JPEGs that appear under that folder's Pictures directory. A
 * sized Border is expected to be saved at its own pixel size. An unsized Border is expected to
 * print the error message and leave no file. A PivotItem capture is expected to come out at 480 by
 * 800.
 */
using System;
using System.IO;
using Border = System.Windows.Controls.Border;
using Microsoft.Phone.Controls;
using SixLabors.ImageSharp;
using Xunit;

namespace GeoWatcher.Tests
{
    // the page's public helpers, called directly
    public class PublicHelperJobs : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary folder,
        /// and Dispose deletes it with everything inside.
        /// </summary>
        private readonly string data = Directory.CreateTempSubdirectory("phone").FullName;
        public void Dispose() { Directory.Delete(data, true); }

        [Fact]
        public void SaveToMediaLibraryAndCaptureScreenSaveJpegs()
        {
            // The helpers put the media library under this folder, which is why the assertions
            // below look in data/Pictures.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            TextWriter console = Console.Out;
            var screen = new StringWriter();
            // Console output is redirected so the success and error messages can be asserted; the
            // finally block restores it even if a helper throws.
            Console.SetOut(screen);
            try
            {
                MainPage.SaveToMediaLibrary(new Border { Width = 200, Height = 100 }, "speed");
                MainPage.SaveToMediaLibrary(new Border(), "nothing");
                MainPage.CaptureScreen(new PivotItem(), "gps.jpg");
            }
            finally { Console.SetOut(console); }

            Assert.Contains("Done: Saved in your media library!", screen.ToString());
            Assert.Contains("Cannot save: There was an error.", screen.ToString());
            IImageInfo speed = Image.Identify(Path.Combine(data, "Pictures", "speed.jpg"));
            Assert.Equal((200, 100, "JPEG"), (speed.Width, speed.Height, Image.DetectFormat(Path.Combine(data, "Pictures", "speed.jpg")).Name));
            IImageInfo gps = Image.Identify(Path.Combine(data, "Pictures", "gps.jpg"));
            // The PivotItem is never given a size, yet the capture is expected at 480 by 800.
            Assert.Equal((480, 800), (gps.Width, gps.Height));
            Assert.False(File.Exists(Path.Combine(data, "Pictures", "nothing.jpg")));
        }
    }
}
