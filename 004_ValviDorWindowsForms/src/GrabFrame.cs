/*
 * Provides a transparent overlay control with a dotted frame and eight grab handles that the user
 * drags to resize it from an edge or corner, or drags from the inside to move it. A left press
 * stores an anchor box around the pointer, and each later move turns the pointer's distance from
 * the anchor's centre into an offset. Once the pointer leaves that box, the press position picks
 * the drag mode. ResizeChild applies each offset to Bounds, optionally holding the aspect ratio
 * and confining the result to ClipRectangle, and raises ChildResized with the same step so
 * listeners can repeat it. Releasing the button sends one last empty step, flagged Complete when a
 * drag was under way.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace ValviDor.Windows.Forms
{
    public class GrabFrame : UserControl
    {
        public const int MIN_WIDTH = 10;
        public const int MIN_HEIGHT = 10;

        /// <summary>
        /// Values 0 to 7 double as indexes into grabRect, clockwise from the top-left handle.
        /// </summary>
        public enum DragMode
        {
            None = -1,
            TopLeft = 0, Top = 1, TopRight = 2, Right = 3,
            BottomRight = 4, Bottom = 5, BottomLeft = 6, Left = 7,
            Move = 8
        }

        /// <summary>
        /// One step of a drag: Offset is the change applied in this step, Refresh asks listeners to
        /// repaint, and Complete marks the step that ends a drag.
        /// </summary>
        public class ResizeEventArgs : EventArgs
        {
            private DragMode _mode;
            private Size _offset;
            private bool _refresh;
            private bool _complete;

            public ResizeEventArgs(DragMode mode, Size offset, bool refresh, bool complete)
            {
                _mode = mode; _offset = offset; _refresh = refresh; _complete = complete;
            }

            public DragMode Mode
            {
                get { return _mode; }
            }

            public Size Offset
            {
                get { return _offset; }
            }

            public bool Refresh
            {
                get { return _refresh; }
            }

            public bool Complete
            {
                get { return _complete; }
            }
        }

        public event EventHandler<ResizeEventArgs> ChildResized;

        protected virtual void OnChildResized(ResizeEventArgs e)
        {
            if (ChildResized != null)
            {
                ChildResized(this, e);
            }
        }

        /// <summary>
        /// Handle hit boxes in client coordinates, rebuilt by each OnPaint; until the first paint
        /// they are empty and match no point.
        /// </summary>
        protected Rectangle[] grabRect;
        protected DragMode dragMode;
        /// <summary>
        /// Handle size and inner margin; the inner move area starts this far from every client
        /// edge.
        /// </summary>
        protected const int BORDER_SIZE = 7;

        /// <summary>
        /// Anchor box of drag size around the press point; its centre is the reference for each
        /// move's offset, and an empty box means no drag is armed.
        /// </summary>
        protected Rectangle dragBoxFromMouseDown;
        protected Point mouseDown;

        /// <summary>
        /// Area in parent coordinates that the frame must stay inside; an empty rectangle turns
        /// clipping off.
        /// </summary>
        protected Rectangle clipRectangle;

        protected bool keepAspectRatio;
        protected float aspectRatio;

        protected bool primary;

        protected Point lastMousePos;

        public GrabFrame()
        {
            primary = true;
            grabRect = new Rectangle[8];
            dragMode = DragMode.None;
            aspectRatio = 1;
            keepAspectRatio = false;
            clipRectangle = Rectangle.Empty;

            InitializeComponent();

            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// Hides the base Dispose, so subscribers are cleared only when this is called through a
        /// GrabFrame reference.
        /// </summary>
        public new void Dispose()
        {
            ChildResized = null;

            base.Dispose();
        }

        public Rectangle ClipRectangle
        {
            get { return this.clipRectangle; }
            set { clipRectangle = value; }
        }

        public bool IsPrimary
        {
            get { return primary; }
        }

        public bool MaintainAspectRatio
        {
            get { return keepAspectRatio; }
            set { keepAspectRatio = value; }
        }

        public float AspectRatio
        {
            get { return aspectRatio; }
            set { aspectRatio = value; }
        }

        public bool IsAspectCorrect
        {
            get
            {
                // Accepts a ratio within 1 percent of the target; e.g. a target of 1.5 accepts
                // 1.485 to 1.515.
                float fAspect = this.GetAspectRatio();
                return fAspect >= aspectRatio - (aspectRatio * 0.01f)
                       && fAspect <= aspectRatio + (aspectRatio * 0.01f);
            }
        }

        public bool IsPerfectAspect
        {
            get
            {
                return GetAspectRatio() == aspectRatio;
            }
        }

        protected virtual float GetAspectRatio()
        {
            return (float)Width / (float)Height;
        }

        /// <summary>
        /// Corner handles are tested before edges. A point level with the inner area but above or
        /// below it gets the vertical arrow, one beside it the horizontal arrow, and one inside it
        /// the move arrow. A point that matches none of these leaves the cursor unchanged.
        /// </summary>
        private void SetCursor(Point pt)
        {
            Rectangle r = GetChildRectangle();

            if (grabRect[0].Contains(pt))
            {
                Cursor = Cursors.SizeNWSE;
            }
            else if (grabRect[2].Contains(pt))
            {
                Cursor = Cursors.SizeNESW;
            }
            else if (grabRect[4].Contains(pt))
            {
                Cursor = Cursors.SizeNWSE;
            }
            else if (grabRect[6].Contains(pt))
            {
                Cursor = Cursors.SizeNESW;
            }
            else if (pt.X >= r.Left && pt.X <= r.Right && (pt.Y <= r.Top || pt.Y >= r.Bottom))
            {
                Cursor = Cursors.SizeNS;
            }
            else if (pt.Y >= r.Top && pt.Y <= r.Bottom && (pt.X <= r.Left || pt.X >= r.Right))
            {
                Cursor = Cursors.SizeWE;
            }
            else if (r.Contains(pt))
            {
                Cursor = Cursors.SizeAll;
            }
        }

        /// <summary>
        /// Client area shrunk by BORDER_SIZE on each side, e.g. a 168x160 control gives (7, 7, 154,
        /// 146).
        /// </summary>
        protected virtual Rectangle GetChildRectangle()
        {
            Rectangle rc = this.ClientRectangle;
            rc.Inflate(-BORDER_SIZE, -BORDER_SIZE);
            return rc;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = this.ClientRectangle;
            Rectangle borderRect = rect;
            // The dotted line runs 3 pixels in, through the middle of the 7-pixel handles.
            borderRect.Inflate(-3, -3);
            // Taking one handle width off makes rect.Width the left edge of the right-hand
            // handles, so they end flush with the client edge; e.g. width 168 puts handles at x 0,
            // 80 and 161.
            rect.Width -= BORDER_SIZE;
            rect.Height -= BORDER_SIZE;

            ControlPaint.DrawBorder(e.Graphics, borderRect, Color.Gray, ButtonBorderStyle.Dotted);

            grabRect[0] = new Rectangle(0, 0, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[0], primary, Enabled);

            grabRect[1] = new Rectangle(rect.Width / 2, 0, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[1], primary, Enabled);

            grabRect[2] = new Rectangle(rect.Width, 0, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[2], primary, Enabled);

            grabRect[3] = new Rectangle(rect.Width, rect.Height / 2, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[3], primary, Enabled);

            grabRect[7] = new Rectangle(0, rect.Height / 2, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[7], primary, Enabled);

            grabRect[6] = new Rectangle(0, rect.Height, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[6], primary, Enabled);

            grabRect[5] = new Rectangle(rect.Width / 2, rect.Height, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[5], primary, Enabled);

            grabRect[4] = new Rectangle(rect.Width, rect.Height, BORDER_SIZE, BORDER_SIZE);
            ControlPaint.DrawGrabHandle(e.Graphics, grabRect[4], primary, Enabled);
        }

        /// <summary>
        /// Steps one pixel at a time from the current width, downward if either offset component is
        /// negative and upward otherwise, until the width is a whole multiple of aspectRatio. It
        /// then sets Height to the width divided by the ratio, truncated. Example with ratio 1.5
        /// and width 100: stepping down stops at 99 with height 66, and stepping up stops at 102
        /// with height 68. A starting width of zero or less leaves the rectangle unchanged.
        /// </summary>
        protected virtual void GetNewRectangleKeepAspectRatio(ref Rectangle newRect, Size offset)
        {
            int width = newRect.Width;
            bool stepDown = (offset.Width < 0) || (offset.Height < 0);

            while (width > 0)
            {
                // The float ratio is off by up to one part in 2^24, an error in the remainder that
                // grows with the width, so the tolerance grows with it.
                if (Math.Abs(Math.IEEERemainder(width, this.aspectRatio)) <= width * 1e-7)
                {
                    newRect.Width = width;
                    newRect.Height = (int)(newRect.Width / aspectRatio);
                    break;
                }
                width = stepDown ? width - 1 : width + 1;
            }
        }

        public virtual void ResizeChild(DragMode mode, Size offset, bool broadcast, bool refresh)
        {
            // True only on the call where a drag mode gives way to None; it is sent as Complete.
            bool wasResizing = (dragMode != DragMode.None) && (mode == DragMode.None);
            dragMode = mode;

            Rectangle bounds = Bounds;
            int adjust = 0;

            // The four switches handle the left, top, right and bottom edges in turn; a corner
            // mode passes through the two switches for its edges.
            switch (dragMode)
            {
                case DragMode.TopLeft:
                case DragMode.Left:
                case DragMode.BottomLeft:
                    {
                        bounds.Width -= offset.Width;
                        // Here and in the right-edge switch, a corner drag with the ratio held
                        // derives the height from the new width. Top corners then raise Y by the
                        // height gain so the bottom edge stays put. Bottom corners shift the
                        // anchor by that gain, because the pointer's edge has moved down.
                        if (keepAspectRatio && dragMode != DragMode.Left)
                        {
                            GetNewRectangleKeepAspectRatio(ref bounds, offset);

                            adjust = bounds.Height - Height;
                            if (dragMode == DragMode.TopLeft)
                            {
                                bounds.Y -= adjust;
                            }
                            else
                            {
                                dragBoxFromMouseDown.Offset(0, adjust);
                            }
                        }
                        // Moving X by the width change keeps the right edge fixed; e.g. Width 100
                        // and offset -10 give width 110 with X moved 10 to the left. Client
                        // coordinates shift with X, so the anchor needs no change.
                        adjust = Width - bounds.Width;
                        bounds.X += adjust;
                        break;
                    }
            }

            switch (dragMode)
            {
                case DragMode.TopLeft:
                case DragMode.Top:
                case DragMode.TopRight:
                    {
                        // Corners under a held ratio ignore the vertical offset, because the
                        // height was already derived from the width.
                        if (!keepAspectRatio || dragMode == DragMode.Top)
                        {
                            bounds.Y += offset.Height;
                            bounds.Height -= offset.Height;
                        }
                        break;
                    }
            }

            switch (dragMode)
            {
                case DragMode.TopRight:
                case DragMode.Right:
                case DragMode.BottomRight:
                    {
                        bounds.Width += offset.Width;

                        if (keepAspectRatio && dragMode != DragMode.Right)
                        {
                            GetNewRectangleKeepAspectRatio(ref bounds, offset);

                            adjust = bounds.Height - Height;
                            if (dragMode == DragMode.TopRight)
                            {
                                bounds.Y -= adjust;
                            }
                            else
                            {
                                dragBoxFromMouseDown.Offset(0, adjust);
                            }
                        }
                        // The right edge moves away from the client origin, so the anchor follows
                        // it by the width change and the next offset holds only new movement.
                        dragBoxFromMouseDown.Offset(bounds.Width - Width, 0);
                        break;
                    }
            }

            switch (dragMode)
            {
                case DragMode.BottomRight:
                case DragMode.Bottom:
                case DragMode.BottomLeft:
                    {
                        if (!keepAspectRatio || dragMode == DragMode.Bottom)
                        {
                            bounds.Height += offset.Height;
                            // The anchor follows the bottom edge in the same way.
                            dragBoxFromMouseDown.Offset(0, offset.Height);
                        }
                        break;
                    }
            }

            // Moving shifts the client origin along with the pointer, so the anchor stays where it
            // is and the next offset is again only new movement.
            if (dragMode == DragMode.Move)
            {
                bounds.X += offset.Width;
                bounds.Y += offset.Height;
                // If the move is refused, advancing the anchor discards this step, so the frame
                // does not jump once the pointer comes back inside, and the broadcast step is
                // empty, so the other selected frames stay put too.
                if (!clipRectangle.IsEmpty && !ParentContains(bounds))
                {
                    dragBoxFromMouseDown.Offset(offset.Width, offset.Height);
                    offset = Size.Empty;
                }
            }

            // Subclass hook that may adjust the proposed bounds before they are checked and
            // applied.
            BeforeResize(ref bounds);

            // A None step or an empty offset leaves the bounds alone. With clipping on, a result
            // that is smaller than 10 by 10 or lies outside ClipRectangle is dropped.
            if (dragMode != DragMode.None && !offset.IsEmpty)
            {
                if (clipRectangle.IsEmpty || ParentContains(bounds))
                {
                    this.Bounds = bounds;
                }
            }
            
            BeforeRefresh();

            // Listeners get the mode and offset, not the resulting bounds, so each applies the
            // step to its own frame.
            if (broadcast)
            {
                OnChildResized(new ResizeEventArgs(dragMode, offset, refresh, wasResizing));
            }
            // Repaints the parent and its children over the frame's area, which is what the
            // transparent frame shows through. This happens on a forced refresh or after any drag
            // step with an offset.
            if (refresh || !offset.IsEmpty && dragMode != DragMode.None)
            {
                if (Parent != null)
                {
                    Parent.Invalidate(Bounds, true);
                }
            }
        }

        protected virtual void BeforeRefresh()
        {
        }

        protected virtual void BeforeResize(ref Rectangle newRect)
        {
        }

        /// <summary>
        /// Example: a clip of (0, 0, 640, 480) rejects (630, 10, 20, 20), whose right edge 650
        /// passes 640.
        /// </summary>
        protected virtual bool ParentContains(Rectangle newRect)
        {
            return (newRect.Width >= MIN_WIDTH) && (newRect.Height >= MIN_HEIGHT) && clipRectangle.Contains(newRect);
        }

        /// <summary>
        /// Clears the anchor so no drag stays armed and frees the cursor clip. It then sends a
        /// final empty step with broadcast and refresh on, so listeners learn that the drag ended
        /// and the frame repaints.
        /// </summary>
        protected virtual void EndResizeChild(Cursor newCursor)
        {
            dragBoxFromMouseDown = Rectangle.Empty;
            Cursor.Clip = Rectangle.Empty;
            Cursor = newCursor;

            ResizeChild(DragMode.None, Size.Empty, true, true);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Capture keeps move and up events coming after the pointer leaves the control
            // mid-drag.
            Capture = true;

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                Size dragSize = SystemInformation.DragSize;

                mouseDown = e.Location;
                // The anchor is the system drag box centred on the press; e.g. a 4x4 drag size at
                // (50, 50) gives (48, 48, 4, 4).
                dragBoxFromMouseDown = new Rectangle(new Point(
                    e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);

                Focus();

                // Keeps the pointer inside the clip area in screen coordinates, grown by one
                // handle width. This needs Parent to be set, because ClipRectangle is in the
                // parent's coordinates.
                if (!clipRectangle.IsEmpty)
                {
                    Rectangle rcScreen = Parent.RectangleToScreen(clipRectangle);
                    rcScreen.Inflate(BORDER_SIZE, BORDER_SIZE);
                    Cursor.Clip = rcScreen;
                }
            }
            else
            {
                dragBoxFromMouseDown = Rectangle.Empty;
            }

            SetCursor(e.Location);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Drops move events that report no change of position.
            if (lastMousePos.Equals(e.Location))
                return;

            lastMousePos = e.Location;

            Trace.TraceInformation("OnMouseMove {0} {1} {2}", dragBoxFromMouseDown, e.X, e.Y);

            Size offset = new Size(
               e.X - (dragBoxFromMouseDown.X + dragBoxFromMouseDown.Width / 2),
               e.Y - (dragBoxFromMouseDown.Y + dragBoxFromMouseDown.Height / 2));

            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Runs even before a mode is chosen; with mode None it changes no bounds but still
                // notifies listeners.
                ResizeChild(dragMode, offset, true, false);
            }

            if (dragMode != DragMode.None)
                return;

            Point pt = e.Location;
            // The mode is picked only after the pointer leaves the anchor box, and it is taken
            // from the press point rather than the current one. A drag that starts on a handle
            // therefore still resizes after the pointer has moved off it. The first real step
            // comes with the next move, still measured from the press anchor, so no movement is
            // lost.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left && !dragBoxFromMouseDown.IsEmpty
                && !dragBoxFromMouseDown.Contains(e.X, e.Y))
            {
                pt = mouseDown;
                Rectangle r = GetChildRectangle();

                if (grabRect[0].Contains(pt))
                {
                    dragMode = DragMode.TopLeft;
                }
                else if (grabRect[2].Contains(pt))
                {
                    dragMode = DragMode.TopRight;
                }
                else if (grabRect[4].Contains(pt))
                {
                    dragMode = DragMode.BottomRight;
                }
                else if (grabRect[6].Contains(pt))
                {
                    dragMode = DragMode.BottomLeft;
                }
                else if (pt.X >= r.Left && pt.X <= r.Right && (pt.Y < r.Top || pt.Y >= r.Bottom))
                {
                    dragMode = pt.Y < r.Top ? DragMode.Top : DragMode.Bottom;
                }
                else if (pt.Y >= r.Top && pt.Y <= r.Bottom && (pt.X < r.Left || pt.X >= r.Right))
                {
                    dragMode = pt.X < r.Left ? DragMode.Left : DragMode.Right;
                }
                else if (r.Contains(pt))
                {
                    dragMode = DragMode.Move;
                }
            }

            SetCursor(pt);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            EndResizeChild(Cursors.Default);
        }

        /// <summary>
        /// With the transparent extended style, leaving the background unpainted lets whatever lies
        /// beneath show through.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x20;  // WS_EX_TRANSPARENT
                return cp;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GrabFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "GrabFrame";
            this.Size = new System.Drawing.Size(168, 160);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
    }
}
