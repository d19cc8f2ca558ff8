/*
 * Registers the image processor module's settings with the profile system in four groups, Visible,
 * Savable, Global and Extra. Each group is built by naming members of Properties.Settings through
 * lambdas, turning them into a name collection and passing it to AddConfigSettings. The class also
 * gives the base class the module id, Properties.Settings.Default as the backing settings object,
 * and four callbacks. Each callback raises one of the static events, with this instance as the
 * sender.
 */
using System;
using System.Configuration;
using System.Linq.Expressions;
using Mars.Common.Core.Collections;
using Mars.Common.Profiles;
using Mars.Common.Tools;

namespace ImageProcessorModule
{
    public class IMPModuleAppSettings : ModuleAppSettings
    {
        public IMPModuleAppSettings()
        {
            // The lambdas refer to the settings properties themselves, so renaming one breaks the
            // build instead of leaving a stale string name in a group.
            var visibleProfileProperties =
                PropertiesFor<Properties.Settings>()
                    .Property(_ => _.ApplyCropSettings)
                    .Property(_ => _.WidthRatio)
                    .Property(_ => _.HeightRatio)
                    .Property(_ => _.ZoomV2)
                    .Property(_ => _.VerticalOffsetV2)
                    .Property(_ => _.HorizontalOffsetV2)
                    .Property(_ => _.FrameEffect)
                    .Property(_ => _.RoundedCornerRad)
                    .Property(_ => _.RoundedCornerBackground)
                    .Property(_ => _.ShowFaceRectangle)
                    .Property(_ => _.ShowFaceCenter)
                    .Property(_ => _.ConvertToGrayscale)
                    .GetNames();

            // Crop geometry, frame effect, corner style, face overlays and grayscale are
            // registered as Visible.
            AddConfigSettings(visibleProfileProperties, SettingsType.Visible);

            var savableProfileProperties =
                PropertiesFor<Properties.Settings>()
                    .Property(_ => _.Brightness)
                    .Property(_ => _.Contrast)
                    .Property(_ => _.Gamma)
                    .Property(_ => _.Sharpness)
                    .GetNames();

            // The image adjustment values brightness, contrast, gamma and sharpness are registered
            // as Savable.
            AddConfigSettings(savableProfileProperties, SettingsType.Savable);

            var profileIgnorableSettings = 
                PropertiesFor<Properties.Settings>()
                    .Property(_ => _.ProcessingWindowLocation)
                    .GetNames();

            // The window location written by ImageProcessorFormSettings is the only setting placed
            // in the Global group.
            AddConfigSettings(profileIgnorableSettings, SettingsType.Global);

            var extraProfileProperties =
                PropertiesFor<Properties.Settings>()
                    .Property(_ => _.ResizingEnabled)
                    .Property(_ => _.ResultSize)
                    .Property(_ => _.EnlargeEnabled)
                    .GetNames();

            // The resizing and enlarge options form the Extra group.
            AddConfigSettings(extraProfileProperties, SettingsType.Extra);
        }

        public override string ModuleId
        {
            // This is the same constant that IPMSettingsProvider passes to its base class, which
            // ties that provider to these settings.
            get { return IMPModuleId; }
        }

        public override ApplicationSettingsBase ModuleSettings
        {
            get { return Properties.Settings.Default; }
        }

        public override Action<string> ProfileChangedCallback
        {
            // Each read returns a new lambda that wraps the profile name in EventArgs<string> and
            // raises the static event.
            get { return name => ProfileChanged(this, new EventArgs<string>{Data = name}); }
        }

        public override Action<string> ProfileUpdatedCallback
        {
            get { return name => ProfileUpdated(this, new EventArgs<string> { Data = name }); }
        }

        public override Action ProfileSavingCallback
        {
            get { return () => ProfileSaving(this, EventArgs.Empty); }
        }

        public override Action LatestProfileModifiedCallback
        {
            get { return () => LatestProfileModified(this, EventArgs.Empty); }
        }

        public const string IMPModuleId = "ImageProcessorModule";
        /// <summary>
        /// The events are static and start with no-op handlers, so the callbacks can raise them
        /// with no null check when nobody has subscribed, and subscribers hear from every instance.
        /// </summary>
        public static event EventHandler<EventArgs<string>> ProfileChanged = (s, e) => { };
        public static event EventHandler<EventArgs<string>> ProfileUpdated = (s, e) => { };
        public static event EventHandler ProfileSaving = (s, e) => { };
        public static event EventHandler LatestProfileModified = (s, e) => { };
    }
}
