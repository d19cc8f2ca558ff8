// Stand-in for the host library's form state: a window's location, size and state restored when it opens and
// stored when it closes.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mars.Common.FormState
{
    public interface ISaveableForm
    {
        Point Location { get; set; }
        Size Size { get; set; }
        FormWindowState WindowState { get; set; }
        event EventHandler Load;
        event FormClosedEventHandler FormClosed;
    }

    public abstract class FormStateSettings
    {
        private readonly ISaveableForm form;

        protected FormStateSettings(ISaveableForm form)
        {
            this.form = form;
            form.Load += Form_Load;
            form.FormClosed += Form_FormClosed;
        }

        protected abstract Point SavedLocation { get; set; }
        protected abstract Size? SavedSize { get; set; }
        protected abstract FormWindowState? SavedWindowsState { get; set; }
        protected abstract void SaveSettings();

        private void Form_Load(object sender, EventArgs e)
        {
            if (SavedLocation != Point.Empty)
                form.Location = SavedLocation;
            if (SavedSize != null)
                form.Size = SavedSize.Value;
            if (SavedWindowsState != null)
                form.WindowState = SavedWindowsState.Value;
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            SavedLocation = form.Location;
            SavedSize = form.Size;
            SavedWindowsState = form.WindowState;
            SaveSettings();
        }
    }
}
