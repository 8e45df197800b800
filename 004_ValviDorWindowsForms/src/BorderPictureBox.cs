/*
 * A PictureBox that, after the normal image paint, can stroke a rectangle around its client area
 * and write a caption over the picture. Every property setter stores its value and calls
 * Invalidate only when the value actually changes, so the next OnPaint uses the current settings.
 * The border is drawn before the label, so the text sits on top. DrawBorder and DrawLabel are
 * virtual, so a subclass can replace either step.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ValviDor.Windows.Forms
{
    #region class BorderPictureBox

    public class BorderPictureBox : PictureBox
    {
        /// <summary>
        /// Pen width in pixels used by DrawBorder.
        /// </summary>
        private int _borderWidth;
        private Color _borderColor;
        private bool _showBorder;
        private bool _showLabel;
        private string _label;

        /// <summary>
        /// Resizing forces a full repaint, so the border and label are drawn again at the new size.
        /// </summary>
        public BorderPictureBox()
        {
            _borderWidth = 2;
            _borderColor = Color.White;
            _showBorder = false;

            _showBorder = false;
            base.SetStyle(ControlStyles.ResizeRedraw, true);             
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            // The base paints the image first, so the border and label are drawn over it rather
            // than being covered by it.
            base.OnPaint(pe);

            DrawBorder(pe.Graphics);
            DrawLabel(pe.Graphics);
        }

        [Description("Gets and sets width of border")]
        [DefaultValue(2)]
        public int BorderWidth
        {
            get { return _borderWidth; }
            set
            {
                // Skipping Invalidate when the value is unchanged avoids needless repaints.
                if (_borderWidth != value)
                {
                    _borderWidth = value;
                    Invalidate();
                }
            }
        }

        [Description("Gets and sets border color")]
        [DefaultValue(typeof(Color), "Color.White")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                // Comparing ARGB values rather than using Color.Equals, which also compares names,
                // means Color.White and an unnamed white built from its ARGB value count as equal
                // and cause no repaint.
                if (_borderColor.ToArgb() != value.ToArgb())
                {
                    _borderColor = value;
                    Invalidate();
                }
            }
        }

        [Description("Gets and sets whether border is shown")]
        [DefaultValue(false)]
        public bool ShowBorder
        {
            get { return _showBorder; }
            set
            {
                if (_showBorder != value)
                {
                    _showBorder = value;
                    Invalidate();
                }
            }
        }

        [Description("Gets and sets whether label is shown")]
        [DefaultValue(false)]
        public bool ShowLabel
        {
            get { return _showLabel; }
            set
            {
                if (_showLabel != value)
                {
                    _showLabel = value;
                    Invalidate();
                }
            }
        }

        [Description("Gets and sets label text")]
        [DefaultValue("")]
        public string Label
        {
            get { return _label; }
            set
            {
                if (_label != value)
                {
                    _label = value;
                    Invalidate();
                }
            }
        }

        protected virtual void DrawBorder(Graphics g)
        {
            if (!_showBorder)
                return;

            Rectangle r = this.ClientRectangle;
            // DrawRectangle covers width+1 by height+1 pixels, so shrinking by one on each side
            // keeps it inside the control. For example, a 100x50 client becomes (1,1,98,48).
            r.Inflate(-1, -1);

            // A new pen is created for each paint and disposed straight away.
            using (Pen p = new Pen(_borderColor, _borderWidth))
            {
                g.DrawRectangle(p, r);
            }
        }

        protected virtual void DrawLabel(Graphics g)
        {
            if (!_showLabel)
                return;

            Rectangle r = this.ClientRectangle;
            // Leaves a 4-pixel margin, e.g. 100x50 becomes (4,4,92,42), and the text wraps inside
            // that box.
            r.Inflate(-4, -4);

            // The text is always white in the dialog font, whatever the border color.
            g.DrawString(_label, SystemFonts.DialogFont, Brushes.White, r);
        }
    }

    #endregion
}
