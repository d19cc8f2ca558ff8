/*
 * Dialog around one ImageProcessor: the source image with a draggable frame and red face marks,
 * and beside it a PropertyGrid bound to Settings.Default above a preview and a status line.
 * Dragging the frame writes the crop into the processor and, unless locked, back into the
 * settings. A grid edit or a profile event recomputes the frame from the settings instead. Each
 * change ends in UpdateView, which reprocesses the whole image for the preview. Closing with
 * anything but OK reloads the settings, dropping what was changed here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mars.Common.Core.Collections;
using Mars.Common.FormState;
using ImageProcessorModule.Properties;

namespace ImageProcessorModule
{
    /// <summary>
    /// Lets the user place the crop frame on the image and set the processing settings, with a preview of the result.
    /// </summary>
    public class ImageProcessorForm : Form, ISaveableForm
    {
        private readonly ImageProcessor processor;
        private readonly bool isLockedMode;
        internal readonly ResizableRectangle frame;
        private PictureBox picture, preview;
        private PropertyGrid grid;
        private Label status;

        public ImageProcessorForm(ImageProcessor processor, bool isLockedMode)
        {
            this.processor = processor;
            this.isLockedMode = isLockedMode;
            // Creates the controls that the lines below use, so it must come first.
            InitializeComponent();
            Text = processor.Algorithm.Title;
            // libgdiplus draws no 24-bit bitmap (a JPEG, an RGB PNG) on screen; a 32-bit copy draws everywhere.
            picture.Image = new Bitmap(processor.Image);
            // Mono sizes an AutoSize picture only when its parent lays it out; the frame needs the size now.
            picture.Parent.PerformLayout();
            // The grid edits the same instance that ImageProcessor reads, so an edit takes effect
            // on the next Process call.
            grid.SelectedObject = Settings.Default;
            grid.Enabled = !isLockedMode;

            frame = new ResizableRectangle(processor.CropRectangle);
            frame.SetControl(picture);
            frame.CropRectangle = frame.Rectangle;
            frame.OnChanged += Frame_OnChanged;
            picture.Paint += Picture_Paint;
            grid.PropertyValueChanged += (s, e) => UpdateCropRectangle();
            // Static events keep a reference to the form; OnFormClosed removes both handlers so a
            // closed form is not called again.
            IMPModuleAppSettings.ProfileChanged += Profile_Changed;
            IMPModuleAppSettings.ProfileUpdated += Profile_Changed;

            // The instance is not kept, so only what its constructor does to this form has any
            // effect.
            new ImageProcessorFormSettings(this);
            UpdateView();
        }

        private void InitializeComponent()
        {
            var panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            picture = new PictureBox { SizeMode = PictureBoxSizeMode.AutoSize };
            panel.Controls.Add(picture);

            var side = new Panel { Dock = DockStyle.Right, Width = 320 };
            grid = new PropertyGrid { Dock = DockStyle.Fill };
            preview = new PictureBox { Dock = DockStyle.Bottom, Height = 220, SizeMode = PictureBoxSizeMode.Zoom };
            status = new Label { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            side.Controls.AddRange(new Control[] { grid, preview, status, buttons });

            Controls.AddRange(new Control[] { panel, side });
            // A click on the image takes the keyboard from the grid, for the arrow, + and - keys.
            picture.MouseDown += (s, e) => ok.Focus();
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(900, 600);
        }

        private void Frame_OnChanged(object sender, EventArgs e)
        {
            // The frame wins here: the processor crops to the dragged rectangle. In locked mode
            // the settings are left alone, so the drag affects only this image.
            processor.CropRectangle = frame.Rectangle;
            frame.CropRectangle = frame.Rectangle;
            if (!isLockedMode)
            {
                processor.SaveCropSettings();
                // The grid shows the values SaveCropSettings just wrote.
                grid.Refresh();
            }
            UpdateView();
        }

        private void Profile_Changed(object sender, EventArgs<string> e)
        {
            UpdateCropRectangle();
        }

        /// <summary>
        /// Moves the frame to where the settings place it.
        /// </summary>
        private void UpdateCropRectangle()
        {
            // The settings win here: the frame jumps to where the ratio, zoom and offsets put it.
            processor.CropRectangle = processor.CalcCropRectangle();
            frame.Rectangle = processor.CropRectangle;
            frame.CropRectangle = frame.Rectangle;
            UpdateView();
        }

        private void UpdateView()
        {
            frame.Visible = Settings.Default.ApplyCropSettings && !processor.NotFound;
            // Each preview is a new bitmap from Process; the old one is disposed before it is
            // replaced.
            preview.Image?.Dispose();
            preview.Image = processor.Process();
            // The status line is empty when the frame fits; otherwise the resource text is
            // formatted with the algorithm's object name.
            status.Text = string.Format(processor.NotFound ? Resources.ObjectNotFound : processor.NotFit ? Resources.ObjectNotFit : "",
                processor.Algorithm.ObjectName);
            picture.Invalidate();
        }

        private void Picture_Paint(object sender, PaintEventArgs e)
        {
            if (processor.NotFound)
                return;
            var face = processor.FaceRectangle;
            if (Settings.Default.ShowFaceRectangle)
                e.Graphics.DrawRectangle(Pens.Red, face);
            if (Settings.Default.ShowFaceCenter)
            {
                // Integer halves, so a face at x 200 that is 101 wide is marked at 250; the cross
                // arms reach 5 pixels each way.
                var x = face.X + face.Width / 2;
                var y = face.Y + face.Height / 2;
                e.Graphics.DrawLine(Pens.Red, x - 5, y, x + 5, y);
                e.Graphics.DrawLine(Pens.Red, x, y - 5, x, y + 5);
            }
        }

        /// <summary>
        /// Arrow keys move the frame by a pixel, + and - zoom it; not while the grid has the keyboard.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (!grid.ContainsFocus)
                switch (keyData & Keys.KeyCode)
                {
                    case Keys.Left: frame.OffsetRectangle(new PointF(-1, 0)); return true;
                    case Keys.Right: frame.OffsetRectangle(new PointF(1, 0)); return true;
                    case Keys.Up: frame.OffsetRectangle(new PointF(0, -1)); return true;
                    case Keys.Down: frame.OffsetRectangle(new PointF(0, 1)); return true;
                    case Keys.Add:
                    // Returning true consumes the key, so the focus does not move. A 1.1 zoom-in
                    // followed by a 1/1.1 zoom-out returns the original factor.
                    case Keys.Oemplus: frame.ZoomRectangle(1.1f); return true;
                    case Keys.Subtract:
                    case Keys.OemMinus: frame.ZoomRectangle(1 / 1.1f); return true;
                }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Anything but OK drops what the window changed before the location is saved.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing by the window's close box also ends here, because its result is not OK.
            if (DialogResult != DialogResult.OK)
                Settings.Default.Reload();
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            IMPModuleAppSettings.ProfileChanged -= Profile_Changed;
            IMPModuleAppSettings.ProfileUpdated -= Profile_Changed;
            frame.Dispose();
            base.OnFormClosed(e);
        }
    }
}
