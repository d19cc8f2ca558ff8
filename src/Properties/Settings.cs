/*
 * Per-user processing settings held in one synchronized instance, Default, which ImageProcessor
 * reads on each calculation and the processing window's PropertyGrid edits in place. Each property
 * reads and writes the settings collection under its own name. When no stored value exists, the
 * DefaultSettingValue string is converted to the property's type.
 */
using System.ComponentModel;
using System.Configuration;
using System.Drawing;

namespace ImageProcessorModule.Properties
{
    /// <summary>
    /// Values are loaded and stored through this provider instead of the default
    /// LocalFileSettingsProvider.
    /// </summary>
    [SettingsProvider(typeof(IPMSettingsProvider))]
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized locks each property access, so the grid and the processing code share this
        /// one instance.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ApplyCropSettings { get { return (bool)this["ApplyCropSettings"]; } set { this["ApplyCropSettings"] = value; } }

        /// <summary>
        /// Together with HeightRatio this gives the frame's aspect ratio; SaveCropSettings writes
        /// the frame's pixel size here, and both must be non-zero.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public int WidthRatio { get { return (int)this["WidthRatio"]; } set { this["WidthRatio"] = value; } }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int HeightRatio { get { return (int)this["HeightRatio"]; } set { this["HeightRatio"] = value; } }

        /// <summary>
        /// Percentage of the frame that the face's binding side fills; 80 makes the frame 1.25
        /// times that side, and 0 divides by zero.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("80")]
        public int ZoomV2 { get { return (int)this["ZoomV2"]; } set { this["ZoomV2"] = value; } }

        /// <summary>
        /// Where the face centre sits across the frame, in percent; 50 centres it, and 0 puts it on
        /// the left edge.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("50")]
        public int HorizontalOffsetV2 { get { return (int)this["HorizontalOffsetV2"]; } set { this["HorizontalOffsetV2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int VerticalOffsetV2 { get { return (int)this["VerticalOffsetV2"]; } set { this["VerticalOffsetV2"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FrameEffect { get { return (bool)this["FrameEffect"]; } set { this["FrameEffect"] = value; } }

        /// <summary>
        /// Corner radius in pixels of the cropped image, before any resizing.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("20")]
        public int RoundedCornerRad { get { return (int)this["RoundedCornerRad"]; } set { this["RoundedCornerRad"] = value; } }

        [UserScopedSetting, DefaultSettingValue("White")]
        public Color RoundedCornerBackground { get { return (Color)this["RoundedCornerBackground"]; } set { this["RoundedCornerBackground"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowFaceRectangle { get { return (bool)this["ShowFaceRectangle"]; } set { this["ShowFaceRectangle"] = value; } }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool ShowFaceCenter { get { return (bool)this["ShowFaceCenter"]; } set { this["ShowFaceCenter"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ConvertToGrayscale { get { return (bool)this["ConvertToGrayscale"]; } set { this["ConvertToGrayscale"] = value; } }

        /// <summary>
        /// Added to every value as a percentage of full scale; 100 turns everything white.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int Brightness { get { return (int)this["Brightness"]; } set { this["Brightness"] = value; } }

        /// <summary>
        /// Slope about mid-grey in percent: 100 doubles it, -100 flattens the image to grey.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int Contrast { get { return (int)this["Contrast"]; } set { this["Contrast"] = value; } }

        /// <summary>
        /// Values are raised to 1/Gamma, so values above 1 lighten the mid-tones and 1 leaves them
        /// as they are.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1")]
        public double Gamma { get { return (double)this["Gamma"]; } set { this["Gamma"] = value; } }

        /// <summary>
        /// Sharpening strength in percent; 0 or less skips it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public int Sharpness { get { return (int)this["Sharpness"]; } set { this["Sharpness"] = value; } }

        /// <summary>
        /// Hidden from the window's PropertyGrid, which shows the other settings.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0, 0"), Browsable(false)]
        public Point ProcessingWindowLocation { get { return (Point)this["ProcessingWindowLocation"]; } set { this["ProcessingWindowLocation"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool ResizingEnabled { get { return (bool)this["ResizingEnabled"]; } set { this["ResizingEnabled"] = value; } }

        /// <summary>
        /// Converted as width 600 and height 800.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("600, 800")]
        public Size ResultSize { get { return (Size)this["ResultSize"]; } set { this["ResultSize"] = value; } }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool EnlargeEnabled { get { return (bool)this["EnlargeEnabled"]; } set { this["EnlargeEnabled"] = value; } }
    }
}
