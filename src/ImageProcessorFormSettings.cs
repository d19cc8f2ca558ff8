using Mars.Common.FormState;
using System.Drawing;
using System.Windows.Forms;

namespace ImageProcessorModule
{
    /// <summary>
    /// Image processor form saved settings
    /// </summary>
    public class ImageProcessorFormSettings : FormStateSettings
    {
        public ImageProcessorFormSettings(ISaveableForm form) : base(form)
        { }

        /// <summary>
        /// Form location on the screen.
        /// </summary>
        protected override Point SavedLocation
        {
            // Only the window location is persisted. It is stored in the application's user
            // settings.
            get { return Properties.Settings.Default.ProcessingWindowLocation; }
            set { Properties.Settings.Default.ProcessingWindowLocation = value; }
        }

        /// <summary>
        /// Form size.
        /// </summary>
        protected override Size? SavedSize
        {
            // Size and window state are not persisted. The getters yield null and the setters
            // discard the value.
            get { return null; }
            set {  }
        }

        /// <summary>
        /// Form window state.
        /// </summary>
        protected override FormWindowState? SavedWindowsState
        {
            get { return null; }
            set {  }
        }

        /// <summary>
        /// Saves user settings.
        /// </summary>
        protected override void SaveSettings()
        {
            // Save writes every Properties.Settings.Default value, not only the location.
            Properties.Settings.Default.Save();
        }
    }
}
