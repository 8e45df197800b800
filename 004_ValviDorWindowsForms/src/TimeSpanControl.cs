/*
 * Shows a duration as HH:MM:SS in a text-box style control with a native spin button on the right.
 * Hours, minutes and seconds are kept as separate fields. The user selects one part by clicking or
 * with Left/Right, then changes it by typing digits, pressing Up/Down or clicking the spin button.
 * AutoSizeHeight measures the widest character once and derives the paint cell, the per-part hit
 * rectangles and the control size from it, so OnPaint and OnMouseDown agree on positions. Input
 * handlers clamp against MinTime and MaxTime and assign through the part setters, which raise
 * ValueChanged. Spin clicks arrive in WndProc as WM_NOTIFY messages.
 */
using System;
using System.Windows.Forms;
using ValviDor.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Win32 = ValviDor.Windows.Forms.Win32;

namespace ValviDor.Windows.Forms {
    public class TimeSpanControl : UserControl {
        #region Fields
        /// <summary>
        /// Shared defaults that seed each instance's limits; they must match the DefaultValue
        /// strings on MinTime and MaxTime, or the designer will serialize limits that were never
        /// changed.
        /// </summary>
        private static TimeSpan defaultMin = new TimeSpan(0, 0, 0);
        private static TimeSpan defaultMax = new TimeSpan(1, 3, 46, 39);

        private TimeSpan _minTime = defaultMin;
        private TimeSpan _maxTime = defaultMax;
        /// <summary>
        /// Hours is not limited to 0-23, because Value folds whole days into it.
        /// </summary>
        private ushort _hours;
        private ushort _minutes;
        private ushort _seconds;
        /// <summary>
        /// Hit rectangles for the two-digit parts, built in AutoSizeHeight and tested in
        /// OnMouseDown.
        /// </summary>
        private Rectangle rectHour;
        private Rectangle rectMinute;
        private Rectangle rectSecond;
        /// <summary>
        /// Spin button bounds, recomputed in ResizeSpinButton; CreateHandle uses the current value
        /// when it builds the native window.
        /// </summary>
        private Rectangle rectUpDown;
        private UpDownControl _updown;
        /// <summary>
        /// One character cell, as wide as the widest of the digits and colon; OnPaint steps a copy
        /// of it right once per character.
        /// </summary>
        private Rectangle digitRect;
        /// <summary>
        /// Part that is highlighted and receives digits and spins; None while the control has no
        /// focus.
        /// </summary>
        private SelectedPart selPart;
        private IContainer components;
        #endregion

        #region Construct/Destruct
        public TimeSpanControl() {
            // InitializeComponent sets Size, which runs ResizeSpinButton before any up-down window
            // exists. AutoSizeHeight then reads Handle, which creates the window and the up-down
            // child. Its Height and Width changes run ResizeSpinButton again and move the child
            // into place.
            _hours = _minutes = _seconds = 0;
            InitializeComponent();

            // these styles make the control behave like a textbox
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            AutoSizeHeight();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Each part setter raises ValueChanged on every assignment, even when the number is
        /// unchanged, so one Value assignment raises it three times.
        /// </summary>
        private ushort Hours {
            get { return _hours; }
            set {
                _hours = value;
                if (ValueChanged != null) ValueChanged(this, new EventArgs());
            }
        }

        private ushort Minutes {
            get { return _minutes; }
            set {
                _minutes = value;
                if (ValueChanged != null) ValueChanged(this, new EventArgs());
            }
        }

        private ushort Seconds {
            get { return _seconds; }
            set {
                _seconds = value;
                if (ValueChanged != null) ValueChanged(this, new EventArgs());
            }
        }

        #region Exposed properties
        /// <summary>
        /// Raising the limit above Value pulls Value up to it. Lowering the limit leaves Value as
        /// it is.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "00:00:00")]
        [Category("Behavior")]
        [Description("Gets or sets the minimum time")]
        public TimeSpan MinTime {
            get { return _minTime; }
            set {
                _minTime = value;
                if (Value < _minTime) Value = _minTime;
            }
        }

        /// <summary>
        /// Example: with Value 05:00:00, setting MaxTime to 02:30:00 assigns 02:30:00 to Value.
        /// </summary>
        [DefaultValue(typeof(TimeSpan), "1.03:46:39")]
        [Category("Behavior")]
        [Description("Gets or sets the maximum time")]
        public TimeSpan MaxTime {
            get { return _maxTime; }
            set {
                _maxTime = value;
                if (Value > _maxTime) Value = _maxTime;
            }
        }
        #endregion

        #region DO NOT USE THIS PROPERTY BROWSER ENTRY
        /// <summary>
        /// DO NOT USE THIS PROPERTY BROWSER ENTRY
        /// </summary>
        [Browsable(false)]
        public TimeSpan Value {
            // The getter rebuilds a TimeSpan from the three parts on each read.
            get { return new TimeSpan(Hours, Minutes, Seconds); }
            set {
                // TotalHours is truncated, so days fold into hours and the fraction is dropped:
                // 1.03:46:39 gives Hours 27, Minutes 46, Seconds 39. This setter does not clamp to
                // MinTime or MaxTime.
                Hours = (ushort)value.TotalHours;
                Minutes = (ushort)value.Minutes;
                Seconds = (ushort)value.Seconds;
                Invalidate();
            }
        }
        #endregion
        #endregion

        #region Events
        [Category("Action")]
        [Description("Occurs when the value of the control changes.")]
        public event EventHandler ValueChanged;
        #endregion

        #region Methods
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            using (SolidBrush brush = new SolidBrush(BackColor))
                e.Graphics.FillRectangle(brush, ClientRectangle);
            // Uses a themed text-box frame when visual styles allow it, and a sunken 3D border
            // otherwise.
            if (TextBoxRenderer.IsSupported)
                TextBoxRenderer.DrawTextBox(e.Graphics, ClientRectangle, System.Windows.Forms.VisualStyles.TextBoxState.Normal);
            else {
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Sunken);
            }
            TextFormatFlags fmtFlags = TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;

            // The selected part always uses highlight colors, even when disabled; only unselected
            // characters turn GrayText.
            Color forecolor = Enabled ? ForeColor : SystemColors.GrayText;
            // Each character is drawn in its own fixed cell of digitRect width, not as one string,
            // so the painted positions match the hit rectangles built in AutoSizeHeight. Every
            // branch must advance cellRect once per character or later parts shift.
            string displayText = String.Format("{0:D2}:{1:D2}:{2:D2}", Hours, Minutes, Seconds);
            // With two-digit hours, characters 0-1 are hours, 2 is a colon, 3-4 are minutes, 5 is
            // a colon and 6-7 are seconds.
            int chrIdx = 0;
            Rectangle cellRect = digitRect;
            // The first cell is drawn at digitRect without an offset, so both hour branches offset
            // only between their two digits.
            if (selPart == SelectedPart.Hour) {
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, SystemColors.HighlightText, SystemColors.Highlight, fmtFlags);
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, SystemColors.HighlightText, SystemColors.Highlight, fmtFlags);
            } else {
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);
            }
            cellRect.Offset(cellRect.Width, 0);
            TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);


            if (selPart == SelectedPart.Minute) {
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, SystemColors.HighlightText, SystemColors.Highlight, fmtFlags);
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, SystemColors.HighlightText, SystemColors.Highlight, fmtFlags);
            } else {
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);
            }
            
            cellRect.Offset(cellRect.Width, 0);
            TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);
            // Second colon drawn above; the second digits follow it.
            if (selPart == SelectedPart.Second) {
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, SystemColors.HighlightText, SystemColors.Highlight, fmtFlags);
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, SystemColors.HighlightText, SystemColors.Highlight, fmtFlags);
            } else {
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);
                cellRect.Offset(cellRect.Width, 0);
                TextRenderer.DrawText(e.Graphics, displayText.Substring(chrIdx++, 1), Font, cellRect, forecolor, BackColor, fmtFlags);
            }
        }

        /// <summary>
        /// Re-measures so cells, hit rectangles and control size follow the new font.
        /// </summary>
        protected override void OnFontChanged(EventArgs e) {
            base.OnFontChanged(e);
            AutoSizeHeight();
        }

        /// <summary>
        /// Keeps the spin button at the right edge after any resize, including the one done by
        /// AutoSizeHeight.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            ResizeSpinButton();
        }

        /// <summary>
        /// The up-down window needs this control's handle as its parent, so it is created after
        /// base.CreateHandle, at the bounds last computed by ResizeSpinButton.
        /// </summary>
        protected override void CreateHandle() {
            base.CreateHandle();
            _updown = new UpDownControl(this, rectUpDown);
        }

        private void ResizeSpinButton() {
            this.rectUpDown = ClientRectangle;
            // Example: with a scrollbar width of 17 and ClientRectangle 0,0,112,20, the button
            // gets X 94, Y 1, width 17 and height 18, inset one pixel from the border.
            this.rectUpDown.X = this.rectUpDown.Right - SystemInformation.VerticalScrollBarWidth - 1;
            this.rectUpDown.Y += 1;
            this.rectUpDown.Width = SystemInformation.VerticalScrollBarWidth;
            this.rectUpDown.Height -= 2;
            // Before the up-down exists, only the rectangle is stored for CreateHandle to use.
            if (_updown != null)
                Win32.MoveWindow(_updown.Handle, rectUpDown.X, rectUpDown.Y, rectUpDown.Width, rectUpDown.Height, true);
        }

        private void AutoSizeHeight() {
            // Measures each of 0-9 and the colon with GenericTypographic and keeps the widest, so
            // every character gets the same cell and the digits stay aligned whatever the value.
            using (Graphics g = Graphics.FromHwnd(this.Handle)) {
                Point point = new Point(0);
                string sampleText = "0123456789:";
                Size sz = Size.Empty;
                int maxWidth = 0;
                for (int i = 0; i < sampleText.Length; i++) {
                    sz = (g.MeasureString(sampleText.Substring(i, 1), Font, point, StringFormat.GenericTypographic)).ToSize();
                    if (sz.Width > maxWidth)
                        maxWidth = sz.Width;
                }
                // The height comes from the last character measured, the colon. The cell starts at
                // 3,3, inside the border.
                digitRect = new Rectangle(3, 3, maxWidth, sz.Height);
                Height = sz.Height + 8;
                // Eight cells, plus 6 pixels of border, plus the spin button. With maxWidth 8 and
                // a scrollbar width of 17, Width is 87.
                Width = maxWidth * 8 + 6 + SystemInformation.VerticalScrollBarWidth;

                // Each part spans two cells. Parts start three cells apart because a colon sits
                // between them: with maxWidth 8, hours start at x 3, minutes at 27 and seconds at
                // 51.
                sz.Width = maxWidth * 2;
                point.Offset(3, 3);
                rectHour = new Rectangle(point, sz);
                point.Offset(maxWidth * 3, 0);
                rectMinute = new Rectangle(point, sz);
                point.Offset(maxWidth * 3, 0);
                rectSecond = new Rectangle(point, sz);
            }
        }

        /// <summary>
        /// Subtracts from the selected part and floors it at zero. It then steps the part back up
        /// until the whole value reaches MinTime.
        /// </summary>
        private void SpinDown(ushort decrement) {
            int newVal = 0;
            switch (selPart) {
                case SelectedPart.Hour:
                    newVal = Hours - decrement;
                    if (newVal < 0) newVal = 0;
                    while (new TimeSpan(newVal, Minutes, Seconds) < _minTime)
                        newVal++;

                    Hours = (ushort)newVal;
                    break;
                case SelectedPart.Minute:
                    newVal = Minutes - decrement;
                    if (newVal < 0) newVal = 0;
                    // Example: MinTime 01:30:00, value 01:40:00, decrement 15 gives 25, which is
                    // raised to 30. If no minute up to 59 reaches MinTime, Minutes stays as it
                    // was.
                    while (newVal < 60 && new TimeSpan(Hours, newVal, Seconds) < _minTime)
                        newVal++;

                    if (newVal < 60) Minutes = (ushort)newVal;
                    break;
                case SelectedPart.Second:
                    newVal = Seconds - decrement;
                    if (newVal < 0) newVal = 0;
                    while (newVal < 60 && new TimeSpan(Hours, Minutes, newVal) < _minTime)
                        newVal++;

                    if (newVal < 60) Seconds = (ushort)newVal;
                    break;
                default:
                    break;
            }
            Invalidate();
        }

        /// <summary>
        /// Adds to the selected part, caps minutes and seconds at 59, then steps down until the
        /// whole value is within MaxTime.
        /// </summary>
        private void SpinUp(ushort increment) {
            int newVal = 0;
            switch (selPart) {
                case SelectedPart.Hour:
                    newVal = (ushort)(Hours + increment);
                    // If no value down to zero is within MaxTime, the part is left unchanged.
                    while (newVal >= 0 && new TimeSpan(newVal, Minutes, Seconds) > _maxTime)
                        newVal--;

                    if (newVal >= 0) Hours = (ushort)newVal;
                    break;
                case SelectedPart.Minute:
                    // Example: Minutes 50 plus 15 is 65, capped at 59. With MaxTime 00:55:00 and
                    // zero hours and seconds, it then steps down to 55.
                    newVal = (ushort)(Minutes + increment);
                    if (newVal > 59) newVal = 59;
                    while (newVal >= 0 && new TimeSpan(Hours, newVal, Seconds) > _maxTime)
                        newVal--;

                    if (newVal >= 0) Minutes = (ushort)newVal;
                    break;
                case SelectedPart.Second:
                    newVal = (ushort)(Seconds + increment);
                    if (newVal > 59) newVal = 59;
                    while (newVal >= 0 && new TimeSpan(Hours, Minutes, newVal) > _maxTime)
                        newVal--;

                    if (newVal >= 0) Seconds = (ushort)newVal;
                    break;
                default:
                    break;
            }

            Invalidate();
        }
        #endregion
        #region Events Implementation

        /// <summary>
        /// A digit is first appended to the selected part as old*10+digit. If that breaks a limit,
        /// or exceeds 59 for minutes or seconds, the digit alone replaces the part when it fits.
        /// Otherwise nothing changes. Example: Minutes 04 plus 7 gives 47; typing 2 next gives 472,
        /// so Minutes becomes 2.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e) {
            if (e.KeyChar >= '0' && e.KeyChar <= '9') {
                ushort newDigit = UInt16.Parse(e.KeyChar.ToString());
                TimeSpan newTimeSpan;
                switch (selPart) {
                    case SelectedPart.Hour:
                        newTimeSpan = new TimeSpan(Hours * 10 + newDigit, Minutes, Seconds);
                        TimeSpan digitTimeSpan = new TimeSpan(newDigit, Minutes, Seconds);
                        if (newTimeSpan <= _maxTime && newTimeSpan >= _minTime)
                            Hours = (ushort)newTimeSpan.TotalHours;
                        else if (digitTimeSpan <= _maxTime && digitTimeSpan >= _minTime)
                            Hours = newDigit;
                        break;
                    case SelectedPart.Minute:
                        newTimeSpan = new TimeSpan(Hours, Minutes * 10 + newDigit, Seconds);
                        digitTimeSpan = new TimeSpan(Hours, newDigit, Seconds);
                        if (newTimeSpan <= _maxTime && newTimeSpan >= _minTime &&
                            Minutes * 10 + newDigit < 60)
                            Minutes = (ushort)newTimeSpan.Minutes;
                        else if (digitTimeSpan <= _maxTime && digitTimeSpan >= _minTime)
                            Minutes = newDigit;
                        break;
                    case SelectedPart.Second:
                        newTimeSpan = new TimeSpan(Hours, Minutes, Seconds * 10 + newDigit);
                        digitTimeSpan = new TimeSpan(Hours, Minutes, newDigit);
                        if (newTimeSpan <= _maxTime && newTimeSpan >= _minTime &&
                            Seconds * 10 + newDigit < 60)
                            Seconds = (ushort)newTimeSpan.Seconds;
                        else if (digitTimeSpan <= _maxTime && digitTimeSpan >= _minTime)
                            Seconds = newDigit;
                        break;
                    default:
                        break;
                }
                Invalidate();
                // Every digit is marked handled, even with no part selected. Other characters pass
                // on with Handled unchanged.
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            switch (e.KeyCode) {
                // From None, Right selects Hour and Left does nothing; at either end, the
                // selection stays where it is.
                case Keys.Left:
                    if (selPart > SelectedPart.Hour)
                        selPart--;
                    break;
                case Keys.Right:
                    if (selPart < SelectedPart.Second)
                        selPart++;
                    break;
                case Keys.Up:
                    SpinUp(1);
                    break;
                case Keys.Down:
                    SpinDown(1);
                    break;
                default:
                    break;
            }
            Invalidate();
        }
        #endregion
        #region Helper Methods/Classes
        /// <summary>
        /// Claims the arrow keys as input so they reach OnKeyDown instead of moving focus to
        /// another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData) {
            switch (keyData) {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(keyData);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            // A click outside all three parts keeps the current selection, but still captures the
            // mouse and takes focus.
            if (rectHour.Contains(e.Location)) {
                selPart = SelectedPart.Hour;
            } else if (rectMinute.Contains(e.Location)) {
                selPart = SelectedPart.Minute;
            } else if (rectSecond.Contains(e.Location)) {
                selPart = SelectedPart.Second;
            }
            Capture = true;
            Focus();
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e) {
            base.OnLostFocus(e);
            // Clearing the selection removes the highlight, and makes the next spin click start at
            // Second.
            selPart = SelectedPart.None;
            Invalidate();
        }

        protected override void WndProc(ref Message m) {
            // The up-down child sends WM_NOTIFY to this parent with an NMUPDOWN in LParam; only
            // UDN_DELTAPOS is acted on.
            if (m.Msg == Win32.WM_NOTIFY) {
                Win32.NMUPDOWN upDownNotify = (Win32.NMUPDOWN)Marshal.PtrToStructure(m.LParam, typeof(Win32.NMUPDOWN));

                if (upDownNotify.hdr.code == Win32.UDN_DELTAPOS) {
                    if (selPart == SelectedPart.None)
                        selPart = SelectedPart.Second;
                    // A negative iDelta runs SpinUp by its magnitude and a positive one runs
                    // SpinDown. The message then still goes on to base.WndProc.
                    if (upDownNotify.iDelta < 0)
                        SpinUp((ushort)Math.Abs(upDownNotify.iDelta));
                    else
                        SpinDown((ushort)upDownNotify.iDelta);
                    // Takes focus so later typing and arrow keys reach this control.
                    Focus();
                }
            }
            base.WndProc(ref m);
        }

        protected override void DestroyHandle() {
            // The child up-down window is destroyed before this control's own handle.
            _updown.DestroyHandle();
            base.DestroyHandle();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AutoScaleMode None leaves sizing to AutoSizeHeight, which replaces this initial 112x60
        /// size.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // TimeSpanControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "TimeSpanControl";
            this.Size = new System.Drawing.Size(112, 60);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// OnKeyDown moves the selection with ++ and -- and compares values, so Hour, Minute and
        /// Second must stay consecutive and in display order.
        /// </summary>
        private enum SelectedPart : byte {
            None = 0,
            Hour,
            Minute,
            Second
        }
        #endregion
    }
}
