/*
 * Shows the public instance fields of a monitored object as name/value rows inside a titled frame,
 * with a size toggle button in the bottom corner. Assigning DataObject reads the fields by
 * reflection into a cache keyed by field name and a list that keeps their display order; the
 * object can hide fields and reformat values. Painting draws the frame, then the rows, then the
 * button, because DrawFrame computes the data rectangle that row layout, font sizing and hit
 * testing all read. AutoSizeFont chooses between one name/value pair per row and two pairs side by
 * side, whichever allows the larger font. Arrow keys and clicks move a selected row index, and
 * clicks raise the selection and size events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Specialized;
using ValviDor.Windows.Forms.Properties;
using ValviDor.Windows.Forms.Design;

namespace ValviDor.Windows.Forms
{
    /// <summary>
    /// A value cell the monitored object can supply, drawn with its own background, text colour,
    /// alignment and optional picture; the two-argument constructor uses black text, no picture and
    /// right alignment.
    /// </summary>
    public struct ColorText
    {
        private Color _bkColor;
        private Color _txtColor;
        private string _text;
        private Image _img;
        private TextFormatFlags _fmt;

        public ColorText(string Text, Color BkColor)
        {
            _text = Text;
            _bkColor = BkColor;
            _txtColor = Color.Black;
            _img = null;
            _fmt = TextFormatFlags.Right;
        }
        public ColorText(string Text, Color ForeColor, Color BkColor, Image Img, TextFormatFlags Fmt)
        {
            _text = Text;
            _txtColor = ForeColor;
            _bkColor = BkColor;
            _img = Img;
            _fmt = Fmt;
        }

        public Color BkColor { get { return _bkColor; } }
        public Color ForeColor { get { return _txtColor; } }
        public string Text { get { return _text; } }
        public Image Picture { get { return _img; } }
        public TextFormatFlags Format { get { return _fmt; } }
    }

    /// <summary>
    /// Carries the size state the control switched to when its size button was clicked.
    /// </summary>
    public class SizeButtonClickEventArgs : EventArgs
    {
        private DataMonitorSize size;
        public SizeButtonClickEventArgs(DataMonitorSize newSize)
        {
            this.size = newSize;
        }

        public DataMonitorSize Size { get { return this.size; } }
    }
    [Designer(typeof(DataMonitorDesigner))]
    [DefaultEvent("SizeButtonClick")]
    [DefaultProperty("Title")]
    public class DataMonitor : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Lower bound, in pixels, that GetFontHeight will not shrink the data font below.
        /// </summary>
        private const float MIN_FONT_HEIGHT = 10.0f;
        /// <summary>
        /// When the client area is below either of these sizes, IsWindowMinimized is true and
        /// painting and font sizing are skipped.
        /// </summary>
        private const int MIN_WINDOW_HEIGHT = 10;
        private const int MIN_WINDOW_WIDTH = 10;

        private IMonitorObject _data;
        /// <summary>
        /// Formatted value for each visible field name; values that are string, Color, ProgressBar
        /// or ColorText get a drawn value cell, and any other type shows only its name.
        /// </summary>
        private Dictionary<string, object> cache;
        /// <summary>
        /// Visible field names in reflection order; position n here is row n, and selIndex indexes
        /// into it.
        /// </summary>
        private StringCollection sortOrder;
        /// <summary>
        /// Longest visible field name by character count, used as the sample text when fitting the
        /// font.
        /// </summary>
        private string widestName;
        protected Font fontTitle;
        private FontFamily dataFontFamily;

        /// <summary>
        /// Area that holds the rows, recomputed by each DrawFrame call.
        /// </summary>
        private Rectangle rcData;
        /// <summary>
        /// Stays empty until the first DrawSizeButton call, and the mouse handlers ignore input
        /// while it is empty.
        /// </summary>
        private Rectangle rcBtn;
        private Image imgSize;
        private DataMonitorSize wndSize;
        private int selIndex;

        private uint fmtFlags;
        /// <summary>
        /// Either 2 (name, value) or 4 (name, value, name, value), set by AutoSizeFont.
        /// </summary>
        private int _cols;
        private bool gridlines;
        private string nullData;

        private IContainer components;

        [Category("Action")]
        [Description("Event raised when the user clicks the data monitor size button.")]
        public event EventHandler<SizeButtonClickEventArgs> SizeButtonClick;
        [Category("Property Changed")]
        [Description("Event raised when the user clicks a list item.")]
        public event EventHandler SelectedIndexChanged;
        [Browsable(false)]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public DataMonitor()
        {
            cache = new Dictionary<string, object>();
            sortOrder = new StringCollection();

            fontTitle = SystemFonts.DefaultFont;
            rcData = Rectangle.Empty;
            rcBtn = Rectangle.Empty;
            imgSize = Resources.maximize;
            wndSize = DataMonitorSize.Normal;
            dataFontFamily = new FontFamily("Courier New");

            selIndex = -1;
            fmtFlags = 0;
            _cols = 2;
            gridlines = false;
            nullData = "";

            // Initial data font is 13 pixels in the data font family; AutoSizeFont replaces it
            // once there are fields and a usable size.
            base.Font = new Font(dataFontFamily.Name, 13.0F, GraphicsUnit.Pixel);

            InitializeComponent();

            // Double buffering with all painting in WM_PAINT avoids flicker from the frequent
            // Refresh calls; Selectable lets the control take focus so arrow keys reach OnKeyDown.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.Selectable, true);
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #region user visible properties
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(typeof(DataObject), "null")]
        public IMonitorObject DataObject
        {
            get { return _data; }
            set
            {
                // The cache is reset when either the old or the new object is null or their
                // runtime types differ; another instance of the same type keeps the existing
                // entries, font and column layout and only overwrites values.
                bool resetCache = _data == null || value == null ||
                    ((value.GetType() == _data.GetType()) == false);

                _data = value;
                if (resetCache)
                {
                    // Clearing drops the keys of the previous type; for a null value UpdateCache
                    // returns at once, so the cache stays empty.
                    cache.Clear();
                }
                UpdateCache();

                if (resetCache == true)
                {
                    // The font is refitted only when the field set may have changed.
                    this.AutoSizeFont();
                }

                base.Refresh();
            }
        }

        [Category("Appearance")]
        [Description("Title")]
        [Bindable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
            }
        }

        [Category("Appearance")]
        [Description("Title font")]
        [TypeConverter(typeof(FontConverter))]
        [Editor(typeof(System.Drawing.Design.FontEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue(typeof(Font), "SystemFonts.DefaultFont")]
        public Font TitleFont
        {
            get { return fontTitle; }
            set
            {
                fontTitle = value;
                this.NotifyPropertyChanged("TitleFont");
            }
        }

        [Category("Appearance")]
        [Description("Data font name")]
        [TypeConverter(typeof(FontConverter.FontNameConverter))]
        [Editor(typeof(System.Drawing.Design.FontNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DefaultValue("Courier New")]
        public string DataFontName
        {
            get
            {
                return dataFontFamily.Name;
            }
            set
            {
                if (dataFontFamily.Name.Equals(value) == false)
                {
                    dataFontFamily = new FontFamily(value);
                    // Refits the font in the new family before repainting.
                    AutoSizeFont();
                    base.Refresh();
                    this.NotifyPropertyChanged("DataFontName");
                }
            }
        }
        [Category("Appearance")]
        [Description("Gets or sets whether grid lines are visible")]
        [DefaultValue(false)]
        public bool GridLines
        {
            get
            {
                return this.gridlines;
            }
            set
            {
                if (this.gridlines != value)
                {
                    this.gridlines = value;
                    base.Refresh();
                    this.NotifyPropertyChanged("GridLines");
                }
            }
        }

        [Browsable(false)]
        [DefaultValue(-1)]
        public int SelectedIndex { get { return this.selIndex; } }

        [Browsable(false)]
        [DefaultValue(0)]
        public uint FormatFlags
        {
            get { return fmtFlags; }
            // The new flags reach the cached values only when DataObject is next assigned, because
            // only that setter calls UpdateCache.
            set
            {
                fmtFlags = value;
                base.Refresh();
                this.NotifyPropertyChanged("FormatFlags");
            }
        }

        [Browsable(false)]
        [DefaultValue("")]
        public string NullDataString
        {
            get { return this.nullData; }
            set
            {
                if (this.nullData.Equals(value) == false)
                {
                    this.nullData = value;
                    base.Refresh();
                    this.NotifyPropertyChanged("NullDataString");
                }
            }
        }
        #endregion

        #region member functions
        /// <summary>
        /// Rebuilds the display order and writes each visible field's formatted value. Removing
        /// hidden names, together with the clear on type change, keeps the cache keys equal to the
        /// names in sortOrder, so cache.Count is the row count used by layout and hit testing.
        /// </summary>
        void UpdateCache()
        {
            if (_data == null)
                return;

            FieldInfo[] fields = _data.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            object value;
            int maxLength = 0;

            sortOrder.Clear();
            for (int n = 0; n < fields.Length; n++)
            {
                if (_data.IsHidden(fields[n].Name))
                {
                    cache.Remove(fields[n].Name);
                    continue;
                }

                sortOrder.Add(fields[n].Name);
                // Strictly greater, so of several equally long names the first one found is kept.
                if (fields[n].Name.Length > maxLength)
                {
                    widestName = fields[n].Name;
                    maxLength = fields[n].Name.Length;
                }

                value = fields[n].GetValue(_data);
                // FormatString receives the raw value by reference and may replace it, for example
                // with a string, Color, ProgressBar or ColorText.
                _data.FormatString(fields[n].Name, fmtFlags, ref value);
                cache[fields[n].Name] = value;
            }
        }

        /// <summary>
        /// The new dictionary has its own entries, but its values are the same object references as
        /// the cache holds.
        /// </summary>
        public Dictionary<string, object> CopyFieldCache()
        {
            // return a copy of the dictionary
            return new Dictionary<string, object>(cache);
        }

        /// <summary>
        /// Lays the cached fields out in rows inside rcData and draws each name left-aligned with
        /// its value in the next column, choosing the value rendering by the value's runtime type.
        /// </summary>
        protected virtual void DrawDataObjectFields(Graphics graphics)
        {
            // if a null DataObject, draw the null string
            if (_data == null)
            {
                if (string.IsNullOrEmpty(nullData) == false)
                {
                    TextFormatFlags fmt = TextFormatFlags.HorizontalCenter |
                        TextFormatFlags.SingleLine |
                        TextFormatFlags.VerticalCenter;
                    TextRenderer.DrawText(graphics, nullData, base.Font, rcData, ForeColor, fmt);
                }
                return;
            }
            if (cache.Count == 0)
                return;

            // Rows in each pair when two pairs sit side by side; with 5 fields this is 3, so rows
            // 0 to 2 go left and rows 3 and 4 go right.
            int rowsPerPair = (int)Math.Ceiling((float)cache.Count / 2.0f);
            // With 4 columns each name or value cell is a quarter of the data width, with 2
            // columns a half.
            int colWidth = rcData.Width / _cols;
            // Integer division; a 100-pixel high area with 5 fields gives rows of 20, while in
            // 4-column mode 100 / 3 gives 33.
            int rowHeight = rcData.Height / cache.Count;

            // change height of each text line.
            if (_cols == 4)
                rowHeight = rcData.Height / rowsPerPair;

            Rectangle rcText = Rectangle.Empty;
            TextFormatFlags leftFlags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
            TextFormatFlags rightFlags = TextFormatFlags.Right | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;

            int x = 0;
            int y = 0;
            // Half-transparent foreground colour, disposed after the loop.
            Pen gridPen = new Pen(Color.FromArgb(128, ForeColor));
            for (int n = 0; n < sortOrder.Count; n++)
            {
                string key = sortOrder[n];
                y = n * rowHeight;
                // Fields from rowsPerPair onward go to the right pair. x is never reset because the
                // order only moves from left to right.
                if (_cols == 4 && n >= rowsPerPair)
                {
                    x = colWidth * 2;
                    y = (n - rowsPerPair) * rowHeight;
                }

                rcText = new Rectangle(x, y, colWidth, rowHeight);
                rcText.Offset(rcData.Location);

                // A line under every row except the very last one and, in 4-column mode, except
                // the last row of the left pair; each line spans the row's name and value cells.
                if (gridlines == true && 
                    n != cache.Count - 1 &&
                    (_cols == 2 || n != rowsPerPair - 1))
                {
                    graphics.DrawLine(gridPen, rcText.Left, rcText.Bottom,
                        rcText.Left + colWidth * 2, rcText.Bottom);
                }

                Color bk = this.BackColor;
                Color txt = this.ForeColor;
                // The highlight fills both the name and the value cell of the selected row.
                if (n == this.selIndex)
                {
                    // highlighted 
                    bk = SystemColors.Highlight;
                    txt = SystemColors.HighlightText;

                    graphics.FillRectangle(SystemBrushes.Highlight,
                        new Rectangle(rcText.Left, rcText.Top, colWidth * 2, rowHeight));
                }

                TextRenderer.DrawText(graphics, key, base.Font, rcText, txt, bk, leftFlags);

                // Moves from the name cell to the value cell.
                rcText.Offset(colWidth, 0);

                if (cache[key] is string)
                {
                    TextRenderer.DrawText(graphics, (string)cache[key], base.Font, rcText, txt, bk, rightFlags);
                }
                else if (cache[key] is Color)
                {
                    // Non-text values use a band one font line high centred in the row; with a
                    // 33-pixel row and a 13-pixel font the band starts 10 pixels down.
                    rcText.Y += (rcText.Height - this.Font.Height) / 2;
                    rcText.Height = this.Font.Height;

                    using (SolidBrush brush = new SolidBrush((Color)cache[key]))
                        graphics.FillRectangle(brush, rcText);
                }
                else if (cache[key] is ProgressBar)
                {
                    rcText.Y += (rcText.Height - this.Font.Height) / 2;
                    rcText.Height = this.Font.Height;

                    ProgressBar pb = (ProgressBar)cache[key];
                    Rectangle cellRect = rcText;
                    GradientFill.Fill(graphics, cellRect, Color.White,
                        pb.BackColor, GradientFill.FillDirection.TopToBottom);
                    graphics.DrawRectangle(SystemPens.ControlDarkDark, cellRect);

                    Rectangle orig = rcText;
                    // Inflating by -1 and then growing width and height by one starts the bar one
                    // pixel inside the outline drawn around cellRect.
                    rcText.Inflate(-1, -1);
                    rcText.Height++;
                    rcText.Width++;

                    // Fraction of the bar's range scaled to the inner width; Minimum 0, Maximum
                    // 200, Value 50 gives 0.25, so a 40-pixel inner width fills 10 pixels and the
                    // label reads 25%.
                    float width = rcText.Width * ((float)(pb.Value - pb.Minimum) / (float)(pb.Maximum - pb.Minimum));
                    rcText.Width = (int)Math.Ceiling(width);
                    GradientFill.Fill(graphics, rcText, Color.White,
                        Color.FromArgb(0, 255, 0), GradientFill.FillDirection.TopToBottom);

                    // The percentage is centred over the whole cell in black, on top of the bar.
                    string percent = string.Format("{0}%",
                        Math.Round(((float)(pb.Value - pb.Minimum) / (float)(pb.Maximum - pb.Minimum) * 100.0f)));
                    TextRenderer.DrawText(graphics, percent, base.Font,
                        orig, Color.Black, Color.Transparent,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);
                }
                else if (cache[key] is ColorText)
                {
                    rcText.Y += (rcText.Height - this.Font.Height) / 2;
                    rcText.Height = this.Font.Height;

                    ColorText colTxt = (ColorText)cache[key];
                    using (SolidBrush brush = new SolidBrush(colTxt.BkColor))
                        graphics.FillRectangle(brush, rcText);
                    // The value's own alignment is kept and combined with single line and vertical
                    // centring.
                    TextFormatFlags fmt = colTxt.Format;
                    fmt |= TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
                    TextRenderer.DrawText(graphics, colTxt.Text, base.Font, rcText, colTxt.ForeColor,
                        colTxt.BkColor, fmt);

                    if (colTxt.Picture != null)
                    {
                        // A square at the left of the value band, as wide as the band is high and
                        // shrunk by a tenth of that height on each side; a 13-pixel band gives an
                        // 11 by 11 image.
                        Rectangle imgPos = rcText;
                        imgPos.Width = imgPos.Height;
                        imgPos.Inflate(-imgPos.Height / 10, -imgPos.Height / 10);
                        using (ImageAttributes ia = new ImageAttributes())
                        {
                            // White pixels of the picture are drawn transparent.
                            ia.SetColorKey(Color.White, Color.White);
                            graphics.DrawImage(colTxt.Picture, imgPos, 0, 0, colTxt.Picture.Width, colTxt.Picture.Height, GraphicsUnit.Pixel, ia);
                        }
                    }
                }
            }
            gridPen.Dispose();
        }

        /// <summary>
        /// Finds a pixel font size at which widestName fits in one cell. Starts with the cell
        /// height, measures, scales the size down by the ratio of the overshooting width or height,
        /// truncates to whole pixels and measures again until the text fits or the floor is
        /// reached. Example: a 60 by 20 cell where the name measures 120 wide at size 20 gives 20 *
        /// 60 / 120 = 10, which is also MIN_FONT_HEIGHT. A non-positive cell height is returned
        /// unchanged.
        /// </summary>
        float GetFontHeight(SizeF bounds, Graphics g)
        {
            float height = Size.Truncate(bounds).Height;
            if (height <= 0)
                return height;

            Font testFont = new Font(dataFontFamily.Name, height, GraphicsUnit.Pixel);
            Size fitSize = new Size(int.MaxValue, int.MaxValue);

            TextFormatFlags fmt = TextFormatFlags.SingleLine;

            while (true)
            {
                SizeF textBounds = TextRenderer.MeasureText(g, widestName, testFont, fitSize, fmt);
                if (textBounds.Width > bounds.Width)
                {
                    height *= bounds.Width / textBounds.Width;
                }
                else if (textBounds.Height > bounds.Height)
                {
                    height *= bounds.Height / textBounds.Height;
                }
                else
                {
                    break;
                }

                // At the floor the loop stops and returns the minimum even if the text still
                // overshoots.
                if (height < MIN_FONT_HEIGHT)
                {
                    height = MIN_FONT_HEIGHT;
                    break;
                }

                height = (int)Math.Truncate(height);

                // Each trial font is disposed before the next is made, and the last one after the
                // loop.
                testFont.Dispose();
                testFont = new Font(dataFontFamily.Name, height, GraphicsUnit.Pixel);
            }
            testFont.Dispose();
            return height;
        }

        protected virtual bool IsWindowMinimized()
        {
            if (this.ClientSize.Height < MIN_WINDOW_HEIGHT)
                return true;
            if (this.ClientSize.Width < MIN_WINDOW_WIDTH)
                return true;
            return false;
        }

        /// <summary>
        /// Fits the data font and picks the column layout for the current client size; does nothing
        /// with no fields or a window below the minimum size.
        /// </summary>
        protected virtual void AutoSizeFont()
        {
            // no font sizing to perform when object is empty
            if (this.cache.Count == 0 || IsWindowMinimized())
                return;

            float fontHeight = 0.0f;
            using (Graphics g = Graphics.FromHwnd(this.Handle))
            {
                // DrawFrame is called here to recompute rcData for the current client size; what
                // it draws on this window graphics is replaced by the next repaint.
                DrawFrame(g);

                // make one column
                this._cols = 2;
                // Cell for the 2-column layout: half the data width, one row per field.
                SizeF bounds = new Size(rcData.Width / 2, rcData.Height / cache.Count);
                fontHeight = GetFontHeight(bounds, g);

                // make two column
                int rowsPerPair = (int)Math.Ceiling((float)cache.Count / 2.0f);
                // Cell for the 4-column layout: a quarter of the width and one row per pair row.
                // Example: a 200 by 100 area with 6 fields gives 100 by 16 cells here in 2 columns
                // and 50 by 33 cells in 4 columns.
                bounds = new Size(rcData.Width / 4, rcData.Height / rowsPerPair);
                float twoPairFontHeight = GetFontHeight(bounds, g);
                // Strictly greater, so a tie keeps the 2-column layout.
                if (twoPairFontHeight > fontHeight)
                {
                    this._cols = 4;
                    fontHeight = twoPairFontHeight;
                }
            }
            // A zero cell height leaves the current font in place.
            if (fontHeight <= 0.0f)
                return;

            base.Font = new Font(dataFontFamily.Name, fontHeight, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Draws the outer frame and the centred title and sets rcData. The frame is shrunk by one
        /// pixel so its right and bottom edges fall inside the client area. With a title, the data
        /// area is inset by the full title height and the frame by half of it, so the frame line
        /// runs through the middle of the title; the title is drawn on BackColor, which breaks the
        /// line behind it. A 16-pixel title gives an 8-pixel frame inset and a 17-pixel data inset.
        /// </summary>
        protected virtual void DrawFrame(Graphics graphics)
        {
            Rectangle rcFrame = this.ClientRectangle;
            TextFormatFlags fmt;

            rcFrame.Height -= 1;
            rcFrame.Width -= 1;
            rcData = rcFrame;

            bool hasTitle = string.IsNullOrEmpty(this.Text) == false;
            Size titleSize = Size.Empty;
            if (hasTitle == true)
            {
                fmt = TextFormatFlags.SingleLine;
                Size fitSize = new Size(int.MaxValue, int.MaxValue);

                titleSize = TextRenderer.MeasureText(graphics, this.Text, fontTitle, fitSize, fmt);

                int spacer = titleSize.Height / 2;
                rcData.Inflate(-titleSize.Height, -titleSize.Height);
                rcFrame.Inflate(-spacer, -spacer);
            }
            
            // One more pixel keeps the rows off the frame line.
            rcData.Inflate(-1, -1);


            using (Pen framePen = new Pen(this.ForeColor))
            {
                graphics.DrawRectangle(framePen, rcFrame);
            }

            if (hasTitle)
            {
                Rectangle rc = new Rectangle(new Point((this.ClientRectangle.Width - titleSize.Width) / 2, 0), titleSize);
                fmt = TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;

                TextRenderer.DrawText(graphics, this.Text, fontTitle, rc, this.ForeColor, this.BackColor, fmt);
            }
        }

        /// <summary>
        /// Places the size image flush with the bottom edge, its right side one image width left of
        /// the control's right edge, and stores that rectangle in rcBtn for hit testing. The remap
        /// table swaps near-white for BackColor and black for ForeColor, so the icon follows the
        /// control's colours.
        /// </summary>
        protected virtual void DrawSizeButton(Graphics graphics)
        {
            GraphicsUnit unit = GraphicsUnit.Pixel;
            RectangleF rcF = imgSize.GetBounds(ref unit);
            rcF.Offset(this.ClientSize.Width - rcF.Width * 2, this.ClientSize.Height - rcF.Height);
            this.rcBtn = Rectangle.Truncate(rcF);

            ColorMap[] maps = new ColorMap[2];
            maps[0] = new ColorMap();
            maps[0].OldColor = Color.FromArgb(250, 250, 250);
            maps[0].NewColor = this.BackColor;
            maps[1] = new ColorMap();
            maps[1].OldColor = Color.Black;
            maps[1].NewColor = this.ForeColor;

            using (ImageAttributes attrib = new ImageAttributes())
            {
                attrib.SetRemapTable(maps);
                graphics.DrawImage(imgSize, rcBtn, 0, 0, rcBtn.Width, rcBtn.Height, GraphicsUnit.Pixel, attrib);
            }
        }
        #endregion

        #region base class overrides
        /// <summary>
        /// The order matters: DrawFrame sets rcData before the rows use it, and the button is drawn
        /// last, on top, and sets rcBtn.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (IsWindowMinimized())
                return;

            DrawFrame(e.Graphics);
            DrawDataObjectFields(e.Graphics);
            DrawSizeButton(e.Graphics);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Refits font and columns for the new size before repainting.
            AutoSizeFont();
            Refresh();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Without this, Up and Down are consumed as dialog navigation keys and never reach
            // OnKeyDown.
            if (keyData == Keys.Down || keyData == Keys.Up)
                return true;
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Alt || e.Control || e.Shift)
                return;

            if (e.KeyCode == Keys.Down)
                this.selIndex++;
            else if (e.KeyCode == Keys.Up)
                this.selIndex--;
            else
                return;

            // Wraps around: Up with no selection (-1) goes to -2 and then to the last row, and
            // Down on the last row goes to 0; with 4 fields, index 3 plus Down gives 4 and becomes
            // 0. Keyboard moves do not raise SelectedIndexChanged, only clicks do.
            if (selIndex < 0)
                selIndex = cache.Count - 1;
            if (selIndex >= cache.Count)
                selIndex = 0;
            Refresh();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Focusing on click lets later arrow keys reach this control.
            this.Focus();

            if (this.rcBtn.IsEmpty)
                return;
            // clicked the window size button
            if (this.rcBtn.Contains(e.Location))
            {
                // Toggles between Normal and Maximize, swaps the icon to match, repaints, then
                // reports the new state.
                if (wndSize == DataMonitorSize.Normal)
                {
                    wndSize = DataMonitorSize.Maximize;
                    this.imgSize = Resources.minimize;
                }
                else
                {
                    wndSize = DataMonitorSize.Normal;
                    this.imgSize = Resources.maximize;
                }
                Refresh();

                if (SizeButtonClick != null)
                {
                    SizeButtonClick(this, new SizeButtonClickEventArgs(wndSize));
                }
            }
            else if (rcData.Contains(e.Location))
            {
                if (cache.Count == 0)
                    return;

                int rowsPerPair = (int)Math.Ceiling((float)cache.Count / 2.0f);
                // Half the data width, which in 4-column mode is the boundary between the left and
                // the right pair.
                int colWidth = rcData.Width / 2;
                int rowHeight = rcData.Height / cache.Count;

                // change height of each text line.
                if (_cols == 4)
                    rowHeight = rcData.Height / rowsPerPair;
                // Rows under a pixel high are drawn with no height, so no row is hit.
                if (rowHeight == 0)
                    return;

                // determine our item
                int curIndex = (e.Y - rcData.Y) / rowHeight;
                if (_cols == 4 && (e.X - rcData.X) > colWidth)
                    curIndex += rowsPerPair;
                // Clicks in the leftover pixels below the last row, or in the right pair's empty
                // slot, select the last row.
                if (curIndex >= cache.Count)
                    curIndex = cache.Count - 1;

                // Clicking the selected row again clears the selection to -1.
                if (curIndex != this.selIndex)
                    selIndex = curIndex;
                else
                    selIndex = -1;
                Refresh();

                if (SelectedIndexChanged != null)
                {
                    SelectedIndexChanged(this, new EventArgs());
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (this.rcBtn.IsEmpty)
                return;

            if (rcBtn.Contains(e.Location))
            {
                // Changes the cursor only when it differs, showing a hand over the size button and
                // the default cursor elsewhere.
                if (Cursor.Current.Equals(Cursors.Hand) == false)
                    Cursor.Current = Cursors.Hand;
            }
            else
            {
                if (Cursor.Current.Equals(Cursors.Default) == false)
                    Cursor.Current = Cursors.Default;
            }
        }
        #endregion

        #region Windows Forms Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Default size of 144 by 132 pixels with automatic scaling turned off.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.Name = "DataMonitor";
            this.Size = new Size(144, 132);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
