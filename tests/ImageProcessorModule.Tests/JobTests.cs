/*
 * Drives the image processor service end to end against the module's settings: detection and crop
 * placement, automatic processing, resetting, profile groups and events, persistence, and the
 * interactive window in configure and manual modes. Settings.Default and its file on disk are
 * shared by every test, so parallel runs are turned off and the base class clears both before each
 * test. Tests that open the window first register a one-shot idle handler, then make the call that
 * shows the window, which returns once the handler has ended it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ImageProcessorModule.Properties;
using Mars.Common.Core.Collections;
using Mars.Common.Processing;
using Mars.Common.Profiles;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImageProcessorModule.Tests
{
    // Each test starts from the default settings, with no settings file.
    public abstract class SettingsTest
    {
        /// <summary>
        /// Fresh for each test, since xUnit builds a new class instance for every test case.
        /// </summary>
        protected readonly ObjectImageProcessorService Service = new ObjectImageProcessorService();
        protected readonly Bitmap TestImage = new ObjectImageProcessing().TestImage;

        protected SettingsTest()
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ImageProcessorModule.config"));
            // Reload drops values held in memory; deleting the file alone would leave an earlier
            // test's changes in the shared Settings.Default.
            Settings.Default.Reload();
        }

        // Runs act on the processing window once it is open; act closes it.
        protected static void WhenOpen(Action<ImageProcessorForm> act)
        {
            // Declared before assignment so the lambda can unsubscribe itself.
            EventHandler idle = null;
            idle = (s, e) =>
            {
                // Removed first so act runs only once, on the first idle of the window's message
                // loop.
                Application.Idle -= idle;
                // Single throws unless exactly one processing window is open.
                act(Application.OpenForms.OfType<ImageProcessorForm>().Single());
            };
            Application.Idle += idle;
        }
    }

    public class JobTests : SettingsTest
    {
        [Fact]
        public void DetectFindsTheObjectAndPlacesTheCropFromTheSettings()
        {
            // Default offsets centre the crop on the face: face centre (180 + 61/2, 70 + 81/2) and
            // crop centre (160 + 101/2, 60 + 101/2) are both (210.5, 110.5).
            var found = Service.DetectFace(TestImage);
            Assert.Equal(FaceDetectionState.Found, found.State);
            Assert.Equal(new Rectangle(180, 70, 61, 81), found.Face);
            Assert.Equal(new Rectangle(160, 60, 101, 101), found.Crop);
            Assert.False(found.NotFit);

            // ZoomV2 below the default 80 is expected to give a crop flagged NotFit.
            Settings.Default.ZoomV2 = 20;
            Assert.True(Service.DetectFace(TestImage).NotFit);

            var none = Service.DetectFace(new Bitmap(50, 40));
            Assert.Equal(FaceDetectionState.NotFound, none.State);
            Assert.Equal(Rectangle.Empty, none.Crop);
        }

        [Fact]
        public void ProcessAutoCropsAndKeepsTheTags()
        {
            var photo = new Bitmap("photo.jpg");
            var result = Service.ProcessImage(photo, "photo.jpg", ImageProcessorMode.Auto, false);

            Assert.Equal(new Size(101, 101), result.Image.Size);
            // Guards the next check: Except over an empty list is empty and would pass without
            // proving anything.
            Assert.NotEmpty(photo.PropertyIdList);
            // Every property item id of the source must also be on the result, so metadata
            // survives the crop.
            Assert.Empty(photo.PropertyIdList.Except(result.Image.PropertyIdList));
        }

        [Fact]
        public void ResetRestoresTheCropSettingsOnly()
        {
            Settings.Default.ZoomV2 = 30;
            Settings.Default.WidthRatio = 3;
            Settings.Default.HorizontalOffsetV2 = 10;
            Settings.Default.Brightness = 40;
            Service.ResetSettings();
            // The crop settings return to their defaults (ratio 1:1, offsets 50/50, zoom 80) while
            // Brightness keeps 40.
            Assert.Equal(new[] { 1, 1, 50, 50, 80, 40 }, new[] { Settings.Default.WidthRatio, Settings.Default.HeightRatio,
                Settings.Default.HorizontalOffsetV2, Settings.Default.VerticalOffsetV2, Settings.Default.ZoomV2, Settings.Default.Brightness });
        }

        [Fact]
        public void ProfilesDeclareTheGroupsAndCallbacksRaiseTheEvents()
        {
            var settings = new IMPModuleAppSettings();
            Assert.Equal(new[] { "Brightness", "Contrast", "Gamma", "Sharpness" }, settings.GetConfigSettings(SettingsType.Savable));
            Assert.Equal(new[] { "ProcessingWindowLocation" }, settings.GetConfigSettings(SettingsType.Global));
            Assert.Equal(12, settings.GetConfigSettings(SettingsType.Visible).Count());
            Assert.Equal(3, settings.GetConfigSettings(SettingsType.Extra).Count());

            var received = "";
            // Each handler appends True when the sender is this very instance, plus the data for
            // the string events, so one string records order, sender and data.
            EventHandler<EventArgs<string>> named = (s, e) => received += (s == settings) + e.Data;
            EventHandler unnamed = (s, e) => received += s == settings;
            IMPModuleAppSettings.ProfileChanged += named;
            IMPModuleAppSettings.ProfileUpdated += named;
            IMPModuleAppSettings.ProfileSaving += unnamed;
            IMPModuleAppSettings.LatestProfileModified += unnamed;
            settings.ProfileChangedCallback("a");
            settings.ProfileUpdatedCallback("b");
            settings.ProfileSavingCallback();
            settings.LatestProfileModifiedCallback();
            // The events are static, so the handlers are removed before the assertion; left
            // attached they would fire in later tests even if it fails.
            IMPModuleAppSettings.ProfileChanged -= named;
            IMPModuleAppSettings.ProfileUpdated -= named;
            IMPModuleAppSettings.ProfileSaving -= unnamed;
            IMPModuleAppSettings.LatestProfileModified -= unnamed;
            // Four raises in call order: Changed with a, Updated with b, then Saving and
            // LatestProfileModified.
            Assert.Equal("TrueaTruebTrueTrue", received);
        }

        [Fact]
        public void SettingsAreKeptAcrossInstances()
        {
            Settings.Default.Brightness = 30;
            Settings.Default.Save();
            var other = new Settings();
            Assert.Equal(30, other.Brightness);
            // A property never set comes back as its default, White.
            Assert.Equal(Color.White, other.RoundedCornerBackground);
        }

        [Fact]
        public void ConfigureFollowsTheFrameAndTheProfileAndCancelDropsTheChanges()
        {
            WhenOpen(form =>
            {
                // Moving the frame 10 px sets HorizontalOffsetV2 from the default 50 to 40 at
                // once, before any answer.
                form.frame.OffsetRectangle(new PointF(10, 0));
                Assert.Equal(40, Settings.Default.HorizontalOffsetV2);

                Settings.Default.ZoomV2 = 40;
                new IMPModuleAppSettings().ProfileChangedCallback("p");
                // After the callback the frame follows ZoomV2: halving it from 80 to 40 gives 202,
                // twice the 101 crop seen at the default.
                Assert.Equal(new Size(202, 202), form.frame.Rectangle.Size);

                form.Location = new Point(123, 45);
                form.DialogResult = DialogResult.Cancel;
            });
            Service.Configure();

            // Cancel restores offset and zoom as they were before the window opened but keeps the
            // window location, a Global setting.
            Assert.Equal(50, Settings.Default.HorizontalOffsetV2);
            Assert.Equal(80, Settings.Default.ZoomV2);
            Assert.Equal(new Point(123, 45), Settings.Default.ProcessingWindowLocation);
            var location = Point.Empty;
            // Reopening shows the window at the location kept from the cancelled session.
            WhenOpen(form =>
            {
                location = form.Location;
                form.Close();
            });
            Service.Configure();
            Assert.Equal(new Point(123, 45), location);
        }

        /// <summary>
        /// Only OK on an unlocked frame keeps the 10 px move (offset 40); a locked frame or Cancel
        /// leaves the default 50, and only OK yields an image.
        /// </summary>
        [Theory]
        [InlineData(DialogResult.OK, false, 40)]
        [InlineData(DialogResult.OK, true, 50)]
        [InlineData(DialogResult.Cancel, false, 50)]
        public void ProcessManualTakesTheFrameAsTheUserLeftIt(DialogResult answer, bool locked, int offset)
        {
            WhenOpen(form =>
            {
                // The title ends with the file name passed to ProcessImage.
                Assert.EndsWith("photo.png", form.Text);
                form.frame.OffsetRectangle(new PointF(10, 0));
                form.DialogResult = answer;
            });
            var result = Service.ProcessImage(TestImage, "photo.png", ImageProcessorMode.Manual, locked);

            Assert.Equal(answer == DialogResult.OK, result.Image != null);
            Assert.Equal(offset, Settings.Default.HorizontalOffsetV2);
        }
    }
}
