/*
 * Draws an interactive crop frame over a WinForms control. The user drags eight handles to resize
 * the frame, or presses inside CropRectangle and drags to move it. Mouse down records the start
 * point and the handle under it. Mouse moves while the button is held go to TransformRectangle,
 * which measures each step from the previous point. Changes that would leave LimitRectangle or
 * shrink a side below 12 are rejected. SetControl must run before Enabled, Dispose or any mouse
 * handling, since they all use the attached control. The position is kept in floats and rounded
 * when read.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Mars.Common.Tools;

namespace ImageProcessorModule
{
    public class ResizableRectangle : IDisposable
    {
        /// <summary>
        /// This stays null until SetControl is called.
        /// </summary>
        private Control mControl;
        private bool enabled = true;
        private bool visible = true;
        /// <summary>
        /// Float storage keeps the fractional positions left by offsets and zooms between
        /// operations.
        /// </summary>
        private RectangleF rect;
        /// <summary>
        /// This is true from mouse down to mouse up, and mouse moves change the rectangle only
        /// while it is set.
        /// </summary>
        private bool mIsClick;
        /// <summary>
        /// This is set when a press lands inside CropRectangle, and the Move case in
        /// TransformRectangle does nothing without it.
        /// </summary>
        private bool mMove;
        /// <summary>
        /// The last point processed. Each transform applies the difference from it and then stores
        /// the new point.
        /// </summary>
        private float oldX;
        private float oldY;
        /// <summary>
        /// The side of each square drag handle, in pixels.
        /// </summary>
        private const int sizeNodeRect = 6;

        public event EventHandler<EventArgs> OnChanged;

        public ResizableRectangle(Rectangle initialRectangle)
        {
            // The integer Rectangle converts implicitly to RectangleF.
            rect = initialRectangle;
            mIsClick = false;
        }

        /// <summary>
        /// This only unhooks the four handlers and does not release the control.
        /// </summary>
        public void Dispose()
        {
            mControl.MouseDown -= mControl_MouseDown;
            mControl.MouseUp -= mControl_MouseUp;
            mControl.MouseMove -= mControl_MouseMove;
            mControl.Paint -= mControl_Paint;
        }

        public Rectangle Rectangle
        {
            // Reads are rounded to whole pixels, so an X of 10.6 reads as 11.
            get { return Rectangle.Round(rect); }
            set { rect = value; }
        }

        public Rectangle LimitRectangle
        {
            get;
            set;
        }

        public bool Enabled
        {
            // The stored flag is returned as is and says nothing of whether a control is attached.
            get
            {
                return enabled;
            }

            set
            {
                // All four handlers are removed before any are added, so setting true again never
                // subscribes them twice.
                enabled = value;
                mControl.MouseDown -= mControl_MouseDown;
                mControl.MouseUp -= mControl_MouseUp;
                mControl.MouseMove -= mControl_MouseMove;
                mControl.Paint -= mControl_Paint;

                if (enabled)
                {
                    mControl.MouseDown += mControl_MouseDown;
                    mControl.MouseUp += mControl_MouseUp;
                    mControl.MouseMove += mControl_MouseMove;
                    mControl.Paint += mControl_Paint;
                }
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                // Visible is checked only in Draw. The mouse handlers stay active, so a hidden
                // rectangle can still be dragged.
                visible = value;
            }
        }

        /// <summary>
        /// Move hit-testing uses this rectangle, not the drawn one. Nothing in this class assigns
        /// it.
        /// </summary>
        public Rectangle CropRectangle
        {
            get;
            set;
        }

        /// <summary>
        /// The handle picked at mouse down, which chooses the branch taken in TransformRectangle.
        /// </summary>
        private PosSizableRect nodeSelected = PosSizableRect.None;

        private void mControl_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // An exception raised while drawing is written to the console instead of leaving
                // the Paint handler.
                Draw(e.Graphics);
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }

        private void mControl_MouseDown(object sender, MouseEventArgs e)
        {
            mIsClick = true;
            // A handle hit takes priority. A press inside CropRectangle still sets mMove, even
            // when it lands on a handle.
            nodeSelected = GetNodeSelectable(e.Location);

            if (CropRectangle.Contains(new Point(e.X, e.Y)))
            {
                mMove = true;
            }

            oldX = e.X;
            oldY = e.Y;
        }

        private void mControl_MouseUp(object sender, MouseEventArgs e)
        {
            mIsClick = false;
            mMove = false;
        }

        private void mControl_MouseMove(object sender, MouseEventArgs e)
        {
            // The cursor follows the pointer even when no button is held. The rectangle changes
            // only while pressed, and Invalidate then repaints it.
            ChangeCursor(e.Location);
            if (!mIsClick) return;
            TransformRectangle(new Point(e.X, e.Y));
            mControl.Invalidate();
        }

        private void Draw(Graphics g)
        {
            if (!enabled || !visible) return;
            using (var pen = new Pen(Color.Yellow))
                g.DrawRectangle(pen, Rectangle);
            // Every enum value is visited, and Move and None get Rectangle.Empty from
            // GetHandleRect.
            foreach (PosSizableRect p in Enum.GetValues(typeof(PosSizableRect)))
            {
                var r = GetHandleRect(p);
                g.FillRectangle(Brushes.Black, r);
                g.DrawRectangle(Pens.Yellow, r);
            }
        }

        /// <summary>
        /// The steps run in order: the control is stored, setting Enabled hooks the handlers, the
        /// limit becomes the control's full size at the origin, and then OnChanged fires whether or
        /// not anything moved.
        /// </summary>
        public void SetControl(Control control)
        {
            mControl = control;
            Enabled = true;
            LimitRectangle = new Rectangle(0, 0, mControl.Width, mControl.Height);

            // Notifing changing Rectangle
            if (OnChanged != null)
            {
                OnChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This simulates a drag of the given offset from the last stored point. For example, a
        /// last point of (100,50) and an offset of (5,-3) target (105,47). The drag state is then
        /// set to no move and no handle.
        /// </summary>
        public void OffsetRectangle(PointF offset)
        {
            nodeSelected = PosSizableRect.Move;
            mMove = true;
            var pt = new PointF(oldX + offset.X, oldY + offset.Y);
            TransformRectangle(pt);
            mMove = false;
            nodeSelected = PosSizableRect.None;
        }

        private void TransformRectangle(PointF p)
        {
            // The previous value is kept so that a rejected change can be rolled back whole.
            var old = rect;

            // Each flag checks whether an edge moved by the full delta stays inside the limit, so
            // an edge moves all the way or not at all. For example, with the limit at X 0 and
            // rect.X 3, a dx of -5 gives -2, and the left edge stays put.
            var dx = p.X - oldX;
            var dy = p.Y - oldY;
            var hasRectangleTop = (rect.Y + dy) >= LimitRectangle.Y;
            var hasRectangleLeft = rect.X + dx >= LimitRectangle.X;
            var hasRectangleBottom = rect.Bottom + dy <= LimitRectangle.Bottom;
            var hasRectangleRight = rect.Right + dx <= LimitRectangle.Right;

            switch (nodeSelected)
            {
                // Left and top handles move the origin and shrink the size by the same delta,
                // which keeps the opposite edge fixed. Right and bottom handles change only the
                // size.
                case PosSizableRect.LeftUp:
                    if (hasRectangleLeft)
                    {
                        rect.X += dx;
                        rect.Width -= dx;
                    }
                    if (hasRectangleTop)
                    {
                        rect.Y += dy;
                        rect.Height -= dy;
                    }
                    break;
                case PosSizableRect.LeftMiddle:
                    if (hasRectangleLeft)
                    {
                        rect.X += dx;
                        rect.Width -= dx;
                    }
                    break;
                case PosSizableRect.LeftBottom:
                    if (hasRectangleLeft)
                    {
                        rect.X += dx;
                        rect.Width -= dx;
                    }
                    if (hasRectangleBottom)
                    {
                        rect.Height += dy;
                    }
                    break;
                case PosSizableRect.BottomMiddle:
                    if (hasRectangleBottom)
                    {
                        rect.Height += dy;
                    }
                    break;
                case PosSizableRect.RightUp:
                    if (hasRectangleRight)
                    {
                        rect.Width += dx;
                    }
                    if (hasRectangleTop)
                    {
                        rect.Y += dy;
                        rect.Height -= dy;
                    }
                    break;
                case PosSizableRect.RightBottom:
                    if (hasRectangleRight)
                    {
                        rect.Width += dx;
                    }
                    if (hasRectangleBottom)
                    {
                        rect.Height += dy;
                    }
                    break;
                case PosSizableRect.RightMiddle:
                    if (hasRectangleRight)
                    {
                        rect.Width += dx;
                    }
                    break;
                case PosSizableRect.UpMiddle:
                    if (hasRectangleTop)
                    {
                        rect.Y += dy;
                        rect.Height -= dy;
                    }
                    break;
                case PosSizableRect.Move:
                    if (mMove)
                    {
                        // Each axis is blocked on its own, so a drag into the left limit drops dx
                        // to 0 while dy still applies.
                        dx = dx < 0 ? (hasRectangleLeft ? dx : 0) : (hasRectangleRight ? dx : 0);
                        dy = dy < 0 ? (hasRectangleTop ? dy : 0) : (hasRectangleBottom ? dy : 0);
                        rect.X += dx;
                        rect.Y += dy;
                    }
                    break;
            }

            // To limit minimum rectangle
            if (rect.Width < 12 || rect.Height < 12)
            {
                // The whole step is undone, including the other axis. For example, a 14-wide
                // rectangle dragged by its left handle with a dx of 3 would be 11 wide, so it is
                // reverted.
                rect = old;
            }

            // Notifying changing Rectangle
            if (rect != old && OnChanged != null)
            {
                OnChanged(this, EventArgs.Empty);
            }

            // The point is stored even when the change was rejected, so blocked movement does not
            // build up into a jump later.
            oldX = p.X;
            oldY = p.Y;

        }

        public void ZoomRectangle(float ratio)
        {
            var old = rect;

            // The zoomed result is accepted only if it passes both checks below.
            rect = DrawingUtils.Zoom(rect, ratio);

            // Containment is tested on the rounded Rectangle, not on the float values.
            if (!LimitRectangle.Contains(Rectangle))
                rect = old;

            // To limit minimum rectangle
            if (rect.Width < 12 || rect.Height < 12)
            {
                rect = old;
            }

            // Notifying changing Rectangle
            if (rect != old && OnChanged != null)
            {
                OnChanged(this, EventArgs.Empty);
            }
        }

        private static Rectangle CreateRectSizableNode(float x, float y)
        {
            // This gives a 6-pixel square centred on the point, rounded up by Ceiling. For
            // example, (10,20) gives (7,17,6,6).
            return Rectangle.Ceiling(new RectangleF(x - (sizeNodeRect / 2f), y - (sizeNodeRect / 2f), sizeNodeRect, sizeNodeRect));
        }

        /// <summary>
        /// Handle centres sit at the four corners and the four edge midpoints of the float
        /// rectangle.
        /// </summary>
        private Rectangle GetHandleRect(PosSizableRect p)
        {
            var x = rect.X;
            var y = rect.Y;
            var w = rect.Width;
            var h = rect.Height;
            switch (p)
            {
                case PosSizableRect.LeftUp:
                    return CreateRectSizableNode(x, y);
                case PosSizableRect.LeftMiddle:
                    return CreateRectSizableNode(x, y + (h / 2));
                case PosSizableRect.LeftBottom:
                    return CreateRectSizableNode(x, y + h);
                case PosSizableRect.BottomMiddle:
                    return CreateRectSizableNode(x + (w / 2), y + h);
                case PosSizableRect.RightUp:
                    return CreateRectSizableNode(x + w, y);
                case PosSizableRect.RightBottom:
                    return CreateRectSizableNode(x + w, y + h);
                case PosSizableRect.RightMiddle:
                    return CreateRectSizableNode(x + w, y + (h / 2));
                case PosSizableRect.UpMiddle:
                    return CreateRectSizableNode(x + (w / 2), y);
            }

            return Rectangle.Empty;
        }

        /// <summary>
        /// Handles are tested in enum order before the body. A point off every handle gives Move if
        /// it is inside CropRectangle, and None otherwise.
        /// </summary>
        private PosSizableRect GetNodeSelectable(Point p)
        {
            foreach (PosSizableRect pos in Enum.GetValues(typeof(PosSizableRect)))
            {
                var r = GetHandleRect(pos);
                if (r.Contains(p))
                {
                    return pos;
                }
            }

            return CropRectangle.Contains(p) ? PosSizableRect.Move : PosSizableRect.None;
        }

        private void ChangeCursor(Point p)
        {
            mControl.Cursor = GetCursor(GetNodeSelectable(p));
        }

        /// <summary>
        /// Corner handles get diagonal arrows that match their corner, middle handles get
        /// horizontal or vertical arrows, Move gets NoMove2D and None gets the default cursor.
        /// </summary>
        private static Cursor GetCursor(PosSizableRect p)
        {
            switch (p)
            {
                case PosSizableRect.LeftUp:
                    return Cursors.SizeNWSE;
                case PosSizableRect.LeftMiddle:
                    return Cursors.SizeWE;
                case PosSizableRect.LeftBottom:
                    return Cursors.SizeNESW;
                case PosSizableRect.BottomMiddle:
                    return Cursors.SizeNS;
                case PosSizableRect.RightUp:
                    return Cursors.SizeNESW;
                case PosSizableRect.RightBottom:
                    return Cursors.SizeNWSE;
                case PosSizableRect.RightMiddle:
                    return Cursors.SizeWE;
                case PosSizableRect.UpMiddle:
                    return Cursors.SizeNS;
                case PosSizableRect.Move:
                    return Cursors.NoMove2D;
                default:
                    return Cursors.Default;
            }
        }

        /// <summary>
        /// This order sets the drawing and hit-test order. Move and None are not handles.
        /// </summary>
        private enum PosSizableRect
        {
            UpMiddle,
            LeftMiddle,
            LeftBottom,
            LeftUp,
            RightUp,
            RightMiddle,
            RightBottom,
            BottomMiddle,
            Move,
            None
        }
    }
}
