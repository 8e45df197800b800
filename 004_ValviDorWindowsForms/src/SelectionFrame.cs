/*
 * Lets a user select, drag and resize controls on a parent by wrapping each selected control in a
 * SelectionFrame. A frame takes one control as its only child and puts itself at that control's
 * place and z-order in the parent, with a BORDER_SIZE margin on each side; on release it gives the
 * control back at the same spot. During a drag the frame can shrink to the child's bounds (a
 * hidden frame) and grow back when the drag ends, and sizes are held between a minimum, an
 * optional maximum and a clip rectangle. SelectionFrameManager registers controls and opens a
 * frame when one is left-clicked, keeping earlier frames only while Control is held. It releases
 * every frame when the parent itself is clicked, repeats each frame's ChildResized on the other
 * frames, and aligns or sizes the unfocused frames to the focused one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;

namespace ValviDor.Windows.Forms
{
	public class SelectionFrame : GrabFrame
	{
		/// <summary>
		/// The delegates are kept so ReleaseChild can unsubscribe the same instances it subscribed.
		/// </summary>
		private MouseEventHandler mouseMoveHandler;
		private MouseEventHandler mouseDownHandler;
		private MouseEventHandler mouseUpHandler;
		/// <summary>
		/// Z-order index the child had in its parent, -1 before adoption; the frame takes this
		/// index and ReleaseChild gives it back to the child.
		/// </summary>
		private int childIndex;
		/// <summary>
		/// True while the frame is shrunk to the child's bounds and paints no border.
		/// </summary>
		private bool hideFrame = false;
		/// <summary>
		/// When true, BeforeRefresh neither hides nor reshows the frame.
		/// </summary>
		private bool noHideFrame = false;
		/// <summary>
		/// Size.Empty means no upper limit in LimitSize.
		/// </summary>
		private Size maxSize = Size.Empty;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public bool NoHideFrame { get { return noHideFrame; } set { noHideFrame = value; } }

		/// <summary>
		/// The control must already have a Parent, since AdoptChild reads its z-order index there.
		/// </summary>
		public SelectionFrame(Control control)
		{
			childIndex = -1;
			InitializeComponent();
			AdoptChild(control);
		}

		/// <summary>
		/// Also recorded so that a later ReleaseChild puts the child back at this index; needs the
		/// frame to have a Parent.
		/// </summary>
		public void SetZOrder(int index)
		{
			this.childIndex = index;
			Parent.Controls.SetChildIndex(this, index);
		}

		/// <summary>
		/// The index is read before Controls.Add, because adding the control to the frame takes it
		/// out of its old parent. With a border of 4, a child at (10,10,100,50) gives a frame at
		/// (6,6,108,58); OnResize then lays the child inside the margin.
		/// </summary>
		public void AdoptChild(Control control)
		{
			if(Controls.Count > 0)
				ReleaseChild();
			
			Control parent = control.Parent;

			Rectangle newBounds = control.Bounds;
			newBounds.Inflate(BORDER_SIZE, BORDER_SIZE);

			childIndex = parent.Controls.GetChildIndex(control);

			Controls.Add(control);

			mouseMoveHandler = new MouseEventHandler(control_MouseMove);
			control.MouseMove += mouseMoveHandler;
			
			mouseDownHandler = new MouseEventHandler(control_MouseDown);
			control.MouseDown += mouseDownHandler;

			mouseUpHandler = new MouseEventHandler(control_MouseUp);
			control.MouseUp += mouseUpHandler;
			
			// Kept invisible while it is inserted and placed, so it does not show at its default
			// bounds first.
			Visible = false;
			parent.Controls.Add(this);
			parent.Controls.SetChildIndex(this, childIndex);
			this.Bounds = newBounds;
			Visible = true;
		}

		/// <summary>
		/// Needs a parent and a child. The child goes back at the frame's location plus the border,
		/// so it lands where it was shown inside a visible frame, and it gets the frame's saved
		/// z-order index.
		/// </summary>
		public void ReleaseChild()
		{
			Control parent = this.Parent;
			parent.Controls.Remove(this);
			Control ctrl = Controls[0];
			ctrl.MouseMove -= mouseMoveHandler;
			ctrl.MouseDown -= mouseDownHandler;
			ctrl.MouseUp -= mouseUpHandler;
			ctrl.Visible = false;
			parent.Controls.Add(ctrl);
			parent.Controls.SetChildIndex(ctrl, this.childIndex);
			Point loc = this.Location;
			loc.Offset(BORDER_SIZE, BORDER_SIZE);
			ctrl.Location = loc;
			ctrl.Visible = true;
		}

		/// <summary>
		/// Null when no child is held.
		/// </summary>
		public Control GetChild()
		{
			if(Controls.Count > 0)
				return Controls[0];
			else
				return null;
		}

		public Size MaximumSize
		{
			get
			{
				return maxSize;
			}
			// Setting re-clamps the current size at once; when that changes it, the parent
			// repaints the frame's area widened by the border so no stale border is left.
			set
			{
				maxSize = value;
				Rectangle r = Bounds;
				if(LimitSize(ref r))
				{
					Size = r.Size;
					r.Inflate(BORDER_SIZE, BORDER_SIZE);
					Parent.Invalidate(r, true);
				}
			}
		}
		/// <summary>
		/// Converts the child's bounds from frame to parent coordinates. Hiding makes the frame
		/// exactly the child's rectangle; showing widens it by the border. When hiding during a
		/// resize, the frame's origin moves in by the border, so the drag box is shifted back to
		/// stay on the same screen spot.
		/// </summary>
		private void HideFrame(bool hide)
		{
			hideFrame = hide;
			if(Controls.Count > 0)
			{
				Rectangle newBounds = RectangleToScreen(Controls[0].Bounds);
				newBounds = Parent.RectangleToClient(newBounds);
				if(hideFrame == false)
					newBounds.Inflate(BORDER_SIZE, BORDER_SIZE);
				else if(dragMode != DragMode.Move)
					dragBoxFromMouseDown.Offset(-BORDER_SIZE, -BORDER_SIZE);
				Bounds = newBounds;
			}
		}
		/// <summary>
		/// All other members rely on Controls[0] being the single child, so a second child throws.
		/// </summary>
		protected override void OnControlAdded(ControlEventArgs e)
		{
			if(Controls.Count > 1)
				throw new System.ArgumentOutOfRangeException("Only one child control allowed");

			base.OnControlAdded(e);
		}

		/// <summary>
		/// A hidden frame paints nothing, so only the child is visible.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			if(hideFrame)
				return;
			base.OnPaint (e);

		}

		/// <summary>
		/// With no drag a hidden frame is shown again; during any drag a visible frame is hidden.
		/// noHideFrame blocks both changes.
		/// </summary>
		protected override void BeforeRefresh()
		{
			if(dragMode == DragMode.None)
			{
				if(hideFrame && noHideFrame == false)
					HideFrame(false);
			}
			else
			{
				if(hideFrame == false && noHideFrame == false)
					HideFrame(true);
			}
		}
		/// <summary>
		/// The base ratio is meant for the child, so a visible frame's border is stripped before
		/// and added back after. With ratio 2 and border 4, a 100x50 child sits in a 108x58 frame
		/// whose own ratio is about 1.86.
		/// </summary>
		protected override void GetNewRectangleKeepAspectRatio(ref Rectangle newRect, Size offset)
		{
			if(hideFrame)
			{
				base.GetNewRectangleKeepAspectRatio (ref newRect, offset);
				return;
			}

			Rectangle ctrlRect = newRect;
			ctrlRect.Inflate(-BORDER_SIZE, -BORDER_SIZE);

			base.GetNewRectangleKeepAspectRatio (ref ctrlRect, offset);
			ctrlRect.Inflate(BORDER_SIZE, BORDER_SIZE);
			newRect = ctrlRect;

		}
		
		/// <summary>
		/// Only these drag modes are fitted into the clip; the size limits apply in every drag
		/// mode.
		/// </summary>
		protected override void BeforeResize(ref Rectangle newRect)
		{
			if(dragMode == DragMode.None || dragMode == DragMode.TopRight || dragMode == DragMode.BottomLeft || dragMode == DragMode.BottomRight)
			{
				Rectangle r = clipRectangle;
				// A hidden frame equals the child, so the clip is shrunk to keep the child as far
				// from the clip edge as a visible frame would. An empty clip stays empty.
				if(hideFrame && !r.IsEmpty)
					r.Inflate(-BORDER_SIZE, -BORDER_SIZE);

				AutoFit(ref newRect, r);
			}
			if(dragMode != DragMode.None)
				LimitSize(ref newRect);
		}

		/// <summary>
		/// Only Width and Height change, so the left and top edges stay put. A visible frame's
		/// limits grow by twice the border: with MIN_WIDTH 20 and border 4 the frame can't go under
		/// 28. Returns whether anything was clamped.
		/// </summary>
		private bool LimitSize(ref Rectangle newRect)
		{
			bool adjusted = false;
			Rectangle lim = new Rectangle (new Point (0, 0), new Size (MIN_WIDTH, MIN_HEIGHT));
			if(hideFrame == false)
				lim.Inflate(BORDER_SIZE, BORDER_SIZE);
			if(newRect.Width < lim.Width)
			{
				newRect.Width = lim.Width;
				adjusted = true;
			}
			if(newRect.Height < lim.Height)
			{
				newRect.Height = lim.Height;
				adjusted = true;
			}
			
			if(maxSize.IsEmpty)
				return adjusted;

			lim = new Rectangle(new Point(0, 0), maxSize);
			if(hideFrame == false)
				lim.Inflate(BORDER_SIZE, BORDER_SIZE);

			if(newRect.Width > lim.Width)
			{
				newRect.Width = lim.Width;
				adjusted = true;
			}
			if(newRect.Height > lim.Height)
			{
				newRect.Height = lim.Height;
				adjusted = true;
			}
			return adjusted;
		}

		/// <summary>
		/// An empty clip means no limit. Otherwise the rectangle is shifted vertically, then
		/// horizontally, into the clip, and cut down where it is larger than the clip, with the
		/// other side rescaled when the ratio is kept. Clip (0,0,200,100) and rect (150,-10,80,40):
		/// moved down 10 to (150,0), then left 30 to (120,0,80,40).
		/// </summary>
		private void AutoFit(ref Rectangle newRect, Rectangle clip)
		{
			if(clip.IsEmpty || clip.Contains(newRect))
				return;

			if(newRect.Top < clip.Top)
			{
				newRect.Offset(0, clip.Top - newRect.Top);
				if(newRect.Bottom > clip.Bottom)
				{
					newRect.Height -= newRect.Bottom - clip.Bottom;
					if(keepAspectRatio)
						newRect.Width = (int)(newRect.Height * aspectRatio);
				}
			}
			if(newRect.Bottom > clip.Bottom)
			{
				newRect.Offset(0, clip.Bottom - newRect.Bottom);
				if(newRect.Top < clip.Top)
				{
					newRect.Height -= clip.Top - newRect.Top;
					newRect.Y = clip.Top;
					if(keepAspectRatio)
						newRect.Width = (int)(newRect.Height * aspectRatio);
				} 
			}
			if(newRect.Right > clip.Right)
			{
				newRect.Offset(clip.Right - newRect.Right, 0);
				if(newRect.Left < clip.Left)
				{
					newRect.Width -= clip.Left - newRect.Left;
					if(keepAspectRatio)
						newRect.Height = (int)(newRect.Width / aspectRatio);
				}
			}
			if(newRect.Left < clip.Left)
			{
				newRect.Offset(clip.Left - newRect.Left, 0);
				if(newRect.Right > clip.Right)
				{
					newRect.Width -= newRect.Right - clip.Right;
					if(keepAspectRatio)
						newRect.Height = (int)(newRect.Width / aspectRatio);
				}
			}
		}

		/// <summary>
		/// Float division, so a zero-height child yields infinity or NaN rather than an exception.
		/// </summary>
		protected override float GetAspectRatio()
		{
			return ((float)(Controls[0].Width))/(Controls[0].Height);
		}

		/// <summary>
		/// The minimum here is the child's own, without the border; a hidden frame uses the clip
		/// shrunk by the border, as in BeforeResize.
		/// </summary>
		protected override bool ParentContains(Rectangle newRect)
		{

			Rectangle clip = clipRectangle;
			if(hideFrame)
				clip.Inflate(-BORDER_SIZE, -BORDER_SIZE);

			return (newRect.Width >= MIN_WIDTH && newRect.Height >= MIN_HEIGHT &&
				clip.Contains(newRect));
		}

		/// <summary>
		/// In Move mode the offset is the pointer minus the drag box centre, which is the
		/// mouse-down point: a press at (50,20) and a pointer at (65,12) give (15,-8). A move
		/// starts only once the left button is held and the pointer leaves the drag box.
		/// </summary>
		private void control_MouseMove(object sender, MouseEventArgs e)
		{
			// Under Mono a child just moved into its frame gets moves in the old parent's or the
			// frame's coordinates, some with no real motion, so the pointer's own position is used.
			Point pt = ((Control)sender).PointToClient(MousePosition);
			if(dragMode == DragMode.Move)
			{
				Size offset = new Size (pt.X - (dragBoxFromMouseDown.X + dragBoxFromMouseDown.Width/2),
					pt.Y - (dragBoxFromMouseDown.Y + dragBoxFromMouseDown.Height/2));
				ResizeChild(dragMode, offset, true, false);
			}
			else if ((e.Button & MouseButtons.Left) == MouseButtons.Left && dragBoxFromMouseDown != Rectangle.Empty
				&& dragBoxFromMouseDown.Contains(pt) == false)
			{
				Cursor = Cursors.Arrow;
				dragMode = DragMode.Move;
			}
			else
			{
				Cursor = Cursors.SizeAll;
			}
		}

		/// <summary>
		/// Ends any drag or resize through the base class, whatever the button.
		/// </summary>
		private void control_MouseUp(object sender, MouseEventArgs e)
		{
			EndResizeChild(Cursors.SizeAll);
		}
		
		/// <summary>
		/// Public so the manager can forward the click that created the frame, letting the same
		/// press start a drag. The drag box is centred on the press in child coordinates. The
		/// cursor is confined to the clip, widened by half the drag size, in screen coordinates.
		/// Any button without the left one clears the drag box, so no move can start.
		/// </summary>
		public void control_MouseDown(object sender, MouseEventArgs e)
		{
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				Size dragSize = SystemInformation.DragSize;
				dragBoxFromMouseDown = new Rectangle(new Point(e.X - (dragSize.Width / 2),
					e.Y - (dragSize.Height / 2)), dragSize);
				Cursor.Current = Cursors.SizeAll;
				Focus();
				if(this.clipRectangle != Rectangle.Empty)
				{
					Rectangle cr = Parent.RectangleToScreen(clipRectangle);
					cr.Inflate(dragSize.Width / 2, dragSize.Height / 2);
					Cursor.Clip = cr;
				}
			}
			else
				dragBoxFromMouseDown = Rectangle.Empty;
		}
		
		/// <summary>
		/// In the frame's client coordinates.
		/// </summary>
		protected override Rectangle GetChildRectangle()
		{
			return Controls[0].Bounds;
		}

		/// <summary>
		/// The child's rectangle in the parent's client coordinates, taken through screen
		/// coordinates.
		/// </summary>
		public Rectangle GetActualChildRectangle()
		{
			Rectangle actual = RectangleToScreen(GetChildRectangle());
			return Parent.RectangleToClient(actual);
		}

		/// <summary>
		/// Write-only; the manager reads the state back through IsPrimary.
		/// </summary>
		public bool Primary
		{
			set
			{
				primary = value;
			}
		}

		/// <summary>
		/// A hidden frame's child fills it; otherwise it is inset by the border on each side, so a
		/// 108x58 frame with border 4 holds the child at (4,4,100,50).
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			if(Controls.Count == 0)
				return;
			
			if(hideFrame)
				Controls[0].Bounds = new Rectangle(new Point(0, 0), Size);
			else
				Controls[0].Bounds = new Rectangle(new Point(BORDER_SIZE, BORDER_SIZE), new Size(Width-2*BORDER_SIZE, Height-2*BORDER_SIZE));
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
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
			// SelectionFrame
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "SelectionFrame";
			this.ResumeLayout(false);

		}
		#endregion

	}

	/// <summary>
	/// Owns the frames for one parent; a control becomes selectable only after Add.
	/// </summary>
	public class SelectionFrameManager : IDisposable
	{
		/// <summary>
		/// When true, clicks on registered controls open no frames, but a click on the parent still
		/// releases them all.
		/// </summary>
		public bool Locked {get; set;}
		/// <summary>
		/// The frame made by the last CreateSelectionFrame; Control_MouseDown forwards the first
		/// click to it.
		/// </summary>
		private SelectionFrame createdFrame;
		
		public enum Alignment
		{
			Lefts = 0,
			Centers,
			Rights,
			Tops,
			Middles,
			Bottoms,
			SameWidth,
			SameHeight,
			SameSize
		}

		public enum Rotation
		{
			Mirror = 0,
			Flip,
		}

		private List<SelectionFrame> _frames;
		private List<Control> _controls;
		/// <summary>
		/// Fixed width/height ratios for controls added with maintainAspect, given to each new
		/// frame.
		/// </summary>
		private Dictionary<Control, float> _aspects;
		private Control _parent;
		/// <summary>
		/// Copied into each frame at creation; changing it later does not reach frames already
		/// open.
		/// </summary>
		private Rectangle clipRectangle;

		public SelectionFrameManager(Control parent)
		{
			Locked = false;
			_parent = parent;
			clipRectangle = Rectangle.Empty;
			_frames = new List<SelectionFrame>();
			_aspects = new Dictionary<Control, float>();
			_controls = new List<Control>();
			parent.MouseDown += Parent_MouseDown;
		}

		/// <summary>
		/// Unhooks every event and drops all subscribers; open frames are not released.
		/// </summary>
		public void Dispose()
		{
			_parent.MouseDown -= Parent_MouseDown;
			foreach(Control child in _controls)
				child.MouseDown -= Control_MouseDown;
			FrameResized = null;
			SelectionChanged = null;
			SelectionFrameCreated = null;
		}

		public class SelectionFrameEventArgs : EventArgs
		{
			SelectionFrame _frame;
			bool _complete;

			public SelectionFrameEventArgs(SelectionFrame frame, bool complete) : base()
			{
				_frame = frame;
				_complete = complete;
			}

			public SelectionFrame Frame { get { return _frame; } }
			/// <summary>
			/// Read from the frame at each call, so it is null once the frame has released its
			/// child.
			/// </summary>
			public Control Child { get { return _frame.GetChild(); } }
			public bool Complete { get { return _complete; } }
		}

		public event EventHandler<SelectionFrameEventArgs> FrameResized;
		protected virtual void OnFrameResized(SelectionFrameEventArgs e)
		{
			if(FrameResized != null)
				FrameResized(this, e);
		}

		public event EventHandler SelectionChanged;
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if(SelectionChanged != null)
				SelectionChanged(this, e);
		}

		public event EventHandler<SelectionFrameEventArgs> SelectionFrameCreated;
		protected virtual void OnSelectionFrameCreated(SelectionFrameEventArgs e)
		{
			if(SelectionFrameCreated != null)
				SelectionFrameCreated(this, e);
		}

		/// <summary>
		/// The ratio is taken from the current size. Adding a control twice with maintainAspect
		/// throws from Dictionary.Add, and adding it twice at all subscribes its handler twice.
		/// </summary>
		public void Add(Control child, bool maintainAspect)
		{
			_controls.Add(child);
			if(maintainAspect)
				_aspects.Add(child, ((float)child.Width/(float)child.Height));
			child.MouseDown += Control_MouseDown;
		}

		public SelectionFrame this [Control child] { get { return Find(child); } }
		public int SelectionFrameCount { get { return _frames.Count; } }

		/// <summary>
		/// Linear search; null when the control has no open frame.
		/// </summary>
		public SelectionFrame Find(Control child)
		{
			Control ctl;
			foreach(SelectionFrame f in _frames)
			{
				ctl = f.GetChild();
				if(ctl != null && ctl == child)
					return f;
			}
			return null;
		}

		/// <summary>
		/// The live list, not a copy.
		/// </summary>
		public List<SelectionFrame> SelectionFrames { get { return _frames; } }

		public SelectionFrame PrimaryFrame
		{
			get
			{
				foreach(SelectionFrame f in _frames)
					if(f.IsPrimary)
						return f;
				return null;
			}
		}

		/// <summary>
		/// Raises SelectionChanged only if a frame was found.
		/// </summary>
		public void Release(Control child)
		{
			SelectionFrame frame = Find(child);
			if(frame != null)
			{
				_frames.Remove(frame);
				frame.ReleaseChild();
				frame.Dispose();
				OnSelectionChanged(new EventArgs());
			}
		}

		/// <summary>
		/// Stored for future frames whether or not the key exists, and pushed to an open frame if
		/// there is one; the open frame's MaintainAspectRatio is left as it is.
		/// </summary>
		public void SetChildAspectRatio(Control child, float aspect)
		{
			_aspects[child] = aspect;
			foreach(SelectionFrame frame in _frames)
			{
				Control ctl = frame.GetChild();
				if(ctl != null && ctl == child)
				{
					frame.AspectRatio = aspect;
					return;
				}
			}
		}

		/// <summary>
		/// Changes the images in place for PictureBox children only. Rotate180FlipX is the same as
		/// a vertical flip.
		/// </summary>
		public void Rotate(Rotation rotate)
		{
			foreach(SelectionFrame frame in _frames)
			{
				if(frame.Controls[0] is PictureBox)
				{
					PictureBox picBox = (PictureBox)frame.Controls[0];
					if(rotate == Rotation.Mirror)
					{

						picBox.Image.RotateFlip(RotateFlipType.RotateNoneFlipX);
					}
					else if (rotate == Rotation.Flip)
					{
						picBox.Image.RotateFlip(RotateFlipType.Rotate180FlipX);
					}
					frame.Controls[0].Invalidate();
				}
			}
		}

		/// <summary>
		/// The first focused frame gives the reference value and drag mode: Move for edges and
		/// centres, BottomRight for sizes. Each unfocused frame gets the reference minus its own
		/// value, so with focused Left 40 and another at Left 100 the offset is -60. Ratio keeping
		/// is off during that resize so a one-axis change is not rescaled. All frames are released
		/// afterwards.
		/// </summary>
		public void Align(Alignment align)
		{
			Size align_size = Size.Empty;
			GrabFrame.DragMode mode = GrabFrame.DragMode.None;
			foreach(SelectionFrame frame in _frames)
			{
				align_size = Size.Empty;
				if(frame.Focused)
				{
					switch(align)
					{
						case(Alignment.Lefts):
							align_size.Width = frame.Left;
							mode = GrabFrame.DragMode.Move;
							break;
						case(Alignment.Centers):
							align_size.Width = frame.Left + frame.Width/2;
							mode = GrabFrame.DragMode.Move;
							break;
						case(Alignment.Rights):
							align_size.Width = frame.Right;
							mode = GrabFrame.DragMode.Move;
							break;
						case(Alignment.Tops):
							align_size.Height = frame.Top;
							mode = GrabFrame.DragMode.Move;
							break;
						case(Alignment.Middles):
							align_size.Height = frame.Top + frame.Height/2;
							mode = GrabFrame.DragMode.Move;
							break;
						case(Alignment.Bottoms):
							align_size.Height = frame.Bottom;
							mode = GrabFrame.DragMode.Move;
							break;
						case(Alignment.SameWidth):
							align_size.Width = frame.Width;
							mode = GrabFrame.DragMode.BottomRight;
							break;
						case(Alignment.SameHeight):
							align_size.Height = frame.Height;
							mode = GrabFrame.DragMode.BottomRight;
							break;
						case(Alignment.SameSize):
							align_size.Width = frame.Width;
							align_size.Height = frame.Height;
							mode = GrabFrame.DragMode.BottomRight;
							break;
					}
					break;
				}
			}
			bool oldMaintainAspectRatio = false;
			foreach(SelectionFrame frame in _frames)
			{
				Size align_offset = align_size;
				if(frame.Focused == false)
				{
					switch(align)
					{
						case(Alignment.Lefts):
							align_offset.Width -= frame.Left;
							break;
						case(Alignment.Centers):
							align_offset.Width -= (frame.Left + frame.Width/2);
							break;
						case(Alignment.Rights):
							align_offset.Width -= frame.Right;
							break;
						case(Alignment.Tops):
							align_offset.Height -= frame.Top;
							break;
						case(Alignment.Middles):
							align_offset.Height -= (frame.Top + frame.Height/2);
							break;
						case(Alignment.Bottoms):
							align_offset.Height -= frame.Bottom;
							break;
						case(Alignment.SameWidth):
							align_offset.Width -= frame.Width;
							break;
						case(Alignment.SameHeight):
							align_offset.Height -= frame.Height;
							break;
						case(Alignment.SameSize):
							align_offset.Width -= frame.Width;
							align_offset.Height -= frame.Height;
							break;
					}
					oldMaintainAspectRatio = frame.MaintainAspectRatio;
					frame.MaintainAspectRatio = false;
					frame.ResizeChild(mode, align_offset, false, false);
					frame.MaintainAspectRatio = oldMaintainAspectRatio;
					frame.ResizeChild(GrabFrame.DragMode.None, Size.Empty, true, true);
				}
			}
			ReleaseChildren();
		}

		/// <summary>
		/// Only frames created after a change use the new value.
		/// </summary>
		public Rectangle ClipRectangle
		{
			get { return clipRectangle; }
			set { clipRectangle = value; }
		}

		/// <summary>
		/// A framed control gives its child rectangle in parent coordinates; a registered but
		/// unframed one gives its own bounds; any other gives Rectangle.Empty.
		/// </summary>
		public Rectangle GetChildRectangle(Control child)
		{
			SelectionFrame frame = Find(child);
			if(frame != null)
				return frame.GetActualChildRectangle();
			else
			{
				if(_controls.Contains(child))
					return child.Bounds;
				else
					return Rectangle.Empty;
			}
		}


		/// <summary>
		/// Repeats the sender's change on every other frame so a group moves together; FrameResized
		/// is raised for every frame, sender included. The parent is updated so the repaint happens
		/// at once.
		/// </summary>
		private void frame_ChildResized(object sender, GrabFrame.ResizeEventArgs e)
		{
			foreach(SelectionFrame frame in _frames)
			{
				if(frame != sender)
					frame.ResizeChild(e.Mode, e.Offset, false, e.Refresh);
				OnFrameResized(new SelectionFrameEventArgs(frame, e.Complete));
			}
			(sender as SelectionFrame).Parent.Update();
		}
		/// <summary>
		/// Without multiple all open frames are released; with it they become secondary, so the new
		/// frame is always the only primary.
		/// </summary>
		public SelectionFrame CreateSelectionFrame(Control child, bool multiple)
		{
			// avoid having many frames
			if(multiple == false)
				ReleaseChildren();
			else
				SetSecondaryStatus();

			createdFrame = new SelectionFrame (child);
			createdFrame.ClipRectangle = clipRectangle;
			createdFrame.Primary = true;
			float aspect = 0;
			if(_aspects.TryGetValue(child, out aspect))
			{
				createdFrame.MaintainAspectRatio = true;
				createdFrame.AspectRatio = aspect;
			}
			createdFrame.ChildResized += new EventHandler<GrabFrame.ResizeEventArgs>(frame_ChildResized);
			_frames.Add(createdFrame);
			OnSelectionFrameCreated(new SelectionFrameEventArgs(createdFrame, true));
			OnSelectionChanged(new EventArgs());
			return createdFrame;
		}

		/// <summary>
		/// A control still directly in the parent is unselected and gets a new frame; one already
		/// wrapped has the frame as parent, so it is only made primary. Only Control alone counts
		/// as the multi-select key.
		/// </summary>
		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			if(Locked)
				return;

			Control child = (Control)sender;

			if((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				if(_parent.Controls.IndexOf(child) > -1)
				{
					CreateSelectionFrame(child, Control.ModifierKeys == Keys.Control);
					createdFrame.control_MouseDown(sender, e);
				} 
				else
				{
					SelectionFrame frame = Find(child);
					if(frame != null)
					{
						frame.Primary = true;
						foreach(SelectionFrame f in _frames)
						{
							if(f != frame)
								f.Primary = false;
						}
					}
				}

			}
		}
		/// <summary>
		/// Raised only for presses on the parent itself, so a click on empty space clears the
		/// selection.
		/// </summary>
		private void Parent_MouseDown(object sender, MouseEventArgs e)
		{
			ReleaseChildren();
		}

		/// <summary>
		/// Raises SelectionChanged even when no frames were open.
		/// </summary>
		public void ReleaseChildren()
		{
			foreach(SelectionFrame f in _frames)
			{
				f.ReleaseChild();
				f.Dispose();
			}
			_frames.Clear();
			OnSelectionChanged(new EventArgs());
		}

		private void SetSecondaryStatus()
		{
			foreach(SelectionFrame f in _frames)
			{
				f.Primary = false;
			}
		}

		/// <summary>
		/// Traces each frame's bounds and its z-order index in the parent.
		/// </summary>
		public void DumpZOrder()
		{
			foreach(SelectionFrame f in _frames)
			{
				Trace.TraceInformation("Bounds {0} {1}", f.Bounds, f.Parent.Controls.GetChildIndex(f));
			}
		}
	}

}
