/*
 * A Windows Forms control that paints a character grid over its client area and lets the user
 * place, select and move text items on it, one character per cell. OnPaint draws blackout
 * rectangles, an optional tinted glass sheet and the grid from GridSettings. Then, clipped to the
 * grid, it draws the caret or selection highlight, the group highlights, the outlined text and any
 * rubber-band rectangle. Mouse and keyboard handlers update the shared caret, selectedItem and
 * itemGroup state and report changes through SelectionChanged, MouseCoordinate and ItemTextMoved.
 * A single item moves by OLE drag and drop, where OnMouseMove builds cursors and starts DoDragDrop
 * and OnDragOver picks dropCoordinate; a group moves directly through MoveItemGroup. Any change to
 * GridSettings reaches OnGridChanged, which clamps the caret, prunes the group and resizes the
 * font.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using ValviDor.Windows.Forms.Design;

namespace ValviDor.Windows.Forms
{
    [DefaultEvent("GridDoubleClick")]
    [DefaultProperty("Grid")]
    [Designer(typeof(VideoOverlayDesigner))]
    public class VideoOverlay : UserControl
    {
        #region Enums, structs, and constants
        // Coordinate structure
        public struct Coordinate
        {
            /// <summary>
            /// Row-and-column cell position. As a struct it is copied on assignment, so changing a
            /// Coordinate read from a property leaves the owner unchanged until it is assigned
            /// back, and Equals compares both fields.
            /// </summary>
            public Coordinate(ushort row, ushort col)
            {
                Row = row;
                Column = col;
            }

            public ushort Row;
            public ushort Column;
        }

        /// <summary>
        /// Drawing colors: a quarter-opaque fill and a solid border for the rubber-band rectangle,
        /// and a half-opaque blue for the caret, selection and group highlights, which are painted
        /// before the text so the characters stay on top.
        /// </summary>
        private static Color DRAG_RECT_FILL_COLOR = Color.FromArgb(64, Color.LightCyan);
        private static Color DRAG_RECT_BORDER_COLOR = Color.Blue;
        private static Color SELECTOR_COLOR = Color.FromArgb(128, Color.Blue);
        #endregion

        #region Delegates and Events
        // GridChanged

        [Category("Property Changed")]
        [Description("Event raised when the value of a Grid property changes on the control.")]
        public event EventHandler GridChanged;

        protected virtual void OnGridChanged(EventArgs e)
        {
            // A smaller grid must still hold the caret, which the selector paints, and the selected
            // and grouped items, whose highlights are painted from their first cells.
            caret = new Coordinate((ushort)Math.Min(caret.Row, _gridSettings.Rows - 1),
                (ushort)Math.Min(caret.Column, _gridSettings.Columns - 1));
            // An item counts as outside when its origin row is at or past Rows or its origin
            // column is at or past Columns. Only the first cell is tested, so an item that starts
            // inside the grid but runs past the new right edge is kept.
            Predicate<IOverlayTextItem> outside = item => item.Coordinate.Row >= _gridSettings.Rows ||
                item.Coordinate.Column >= _gridSettings.Columns;
            // Pruning only touches the group; the items themselves stay in the overlay list even
            // when they now lie outside the grid.
            itemGroup.RemoveAll(outside);
            // Clearing through the SelectedItem property raises SelectionChanged and repaints if
            // no handler did.
            if (selectedItem != null && outside(selectedItem))
                SelectedItem = null;
            // Update font size
            UpdateFont();

            if (GridChanged != null)
                GridChanged(this, e);
        }

        /// <summary>
        /// Carries the selection state to SelectionChanged handlers. Coordinate is the selected
        /// item's origin or, with no selection, the caret. Location is the mouse point, or
        /// Point.Empty for keyboard and property changes. A handler sets Refreshed to true after
        /// repainting the control itself, and the raising code then skips its own Refresh.
        /// </summary>
        public class SelectedItemEventArgs : EventArgs
        {
            private Coordinate _coord;
            private IOverlayTextItem _item;
            private Point _point;
            public bool Refreshed;

            public SelectedItemEventArgs(Coordinate Coordinate,
                IOverlayTextItem Item, Point Point)
            {
                _coord = Coordinate;
                _item = Item;
                _point = Point;
                Refreshed = false;
            }
            public Coordinate Coordinate { get { return _coord; } }
            public IOverlayTextItem Item { get { return _item; } }
            public Point Location { get { return _point; } }
            public int X { get { return _point.X; } }
            public int Y { get { return _point.Y; } }
        }

        // SelectionChanged
        [Category("Behavior")]
        [Description("Event raised when the value of the Selection changes.")]
        public event EventHandler<SelectedItemEventArgs> SelectionChanged;

        protected virtual void OnSelectionChanged(SelectedItemEventArgs e)
        {
            if (SelectionChanged != null)
                SelectionChanged(this, e);
        }

        /// <summary>
        /// Reports the grid cell under the pointer. It is raised only while the point is inside the
        /// grid rectangle, from mouse moves and from drag-over.
        /// </summary>
        public class MouseCoordinateEventArgs : EventArgs
        {
            private Coordinate _coord;

            public MouseCoordinateEventArgs(Coordinate Coordinate)
            {
                _coord = Coordinate;
            }
            public Coordinate Coordinate { get { return _coord; } }
        }

        // MouseCoordinate
        [Category("Mouse")]
        [Description("Event raised when the mouse pointer changes.")]
        public event EventHandler<MouseCoordinateEventArgs> MouseCoordinate;

        protected virtual void OnMouseCoordinate(MouseCoordinateEventArgs e)
        {
            if (MouseCoordinate != null)
                MouseCoordinate(this, e);
        }

        /// <summary>
        /// Group is true when MoveItemGroup moved every item in itemGroup, and false when a single
        /// item was dropped by drag and drop.
        /// </summary>
        public class TextMovedEventArgs : EventArgs
        {
            private bool _group;

            public TextMovedEventArgs(bool group)
            {
                _group = group;
            }
            public bool Group { get { return _group; } }
        }

        // TextMoved
        [Category("Action")]
        [Description("Event raised when item text is moved.")]
        public event EventHandler<TextMovedEventArgs> ItemTextMoved;

        protected virtual void OnItemTextMoved(TextMovedEventArgs e)
        {
            if (ItemTextMoved != null)
                ItemTextMoved(this, e);
        }

        #endregion

        #region Private methods: UpdateFont
        // Update the text label font size
        private void UpdateFont()
        {
            // Update font size
            float height = Math.Max(_gridSettings.Cell.Height - 4, 1);
            // The font height tracks the cell height less four pixels, never going below one: a
            // 20-pixel cell gives a 16-pixel font and a 3-pixel cell gives 1. The control Font
            // only supplies this size; DrawOutlineChar takes the family from fontFamily.
            this.Font = new Font(fontFamily, height,
                FontStyle.Regular,
                GraphicsUnit.Pixel);
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// Font family for the overlay characters. FontName replaces it, and it is combined with
        /// Font.Size whenever a glyph path is built.
        /// </summary>
        FontFamily fontFamily;
        /// <summary>
        /// Grid geometry and colors. The object is created once in the constructor and never
        /// replaced; the Grid setter copies values into it, so the PropertyChanged subscription
        /// stays attached.
        /// </summary>
        GridSettings _gridSettings;
        /// <summary>
        /// Text items in list order. FindOverlayItem returns the first item that contains a
        /// coordinate, and painting follows the same order.
        /// </summary>
        List<IOverlayTextItem> _overlay;
        /// <summary>
        /// Items picked by the rubber-band rectangle. While it is non-empty the caret highlight is
        /// hidden, and a press on one of its items prepares a group move.
        /// </summary>
        List<IOverlayTextItem> itemGroup;
        bool noOverlap;
        bool allowEdit;
        /// <summary>
        /// Caret cell. OnGridChanged, OnKeyDown, OnMouseDown and the drop in OnMouseMove keep it
        /// within Rows and Columns. DrawSelector relies on that, because PointFromCoordinate throws
        /// for out-of-range cells.
        /// </summary>
        Coordinate caret;
        bool drawGlass;
        byte glassAlpha;
        Color glassColor;
        /// <summary>
        /// Client point of the last mouse press; it is one corner of the rubber-band rectangle.
        /// </summary>
        Point mouseDown;
        /// <summary>
        /// Index in itemGroup of the item pressed to start a group move, or -1 when there is none;
        /// MoveItemGroup measures displacement from that item.
        /// </summary>
        int indexGroup;
        /// <summary>
        /// Offset from the pressed group item's top-left pixel to the press point, so that item
        /// keeps the same position under the pointer while the group moves.
        /// </summary>
        Size offsetGroup;
        /// <summary>
        /// Rubber-band rectangle in client pixels, empty when no band is drawn. OnMouseMove clears
        /// it on every move and rebuilds it only while band selecting.
        /// </summary>
        Rectangle dragGroup;
        /// <summary>
        /// Client rectangles painted solid black before anything else; null draws none.
        /// </summary>
        Rectangle[] blackouts;
        #endregion

        #region Public Constructor
        public VideoOverlay()
        {
            // InitializeComponent sets AllowDrop. Without it the control would receive no
            // drag-over events for item moves.
            InitializeComponent();

            noOverlap = false;
            allowEdit = true;
            drawGlass = false;
            glassAlpha = 64;
            glassColor = Color.Blue;
            _overlay = new List<IOverlayTextItem>();
            itemGroup = new List<IOverlayTextItem>();
            mouseDown = Point.Empty;
            indexGroup = -1;
            offsetGroup = Size.Empty;
            dragGroup = Rectangle.Empty;
            
            // Initialize
            fontFamily = new FontFamily("Courier New");
            // The subscription routes every GridSettings change to OnGridChanged, whether it comes
            // from the designer or from code holding this object.
            _gridSettings = new GridSettings();
            _gridSettings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnGridPropertyChanged);

            // Update font
            UpdateFont();

            // Double buffering with all painting done in WM_PAINT keeps the frequent Refresh calls
            // from flickering. Selectable lets the control take focus, so arrow and Delete keys
            // reach OnKeyDown.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, true);
        }
        #endregion

        private void OnGridPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnGridChanged(new EventArgs());
        }

        #region Public Properties

        /// <summary>
        /// Read only in OnDragOver, where true makes a drop onto another item's cells invalid.
        /// </summary>
        [Category("Behavior")]
        [Description("Gets or sets whether overlay items may overlap")]
        [DefaultValue(false)]
        public bool NoOverlap
        {
            get { return noOverlap; }
            set { noOverlap = value; }
        }

        // Gets the caret coordinate
        [Browsable(false)]
        public Coordinate Caret { get { return caret; } }

        // Grid settings
        [Category("Appearance")]
        [Editor(typeof(GridSettingsEditor), typeof(UITypeEditor))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public GridSettings Grid
        {
            get { return _gridSettings; }
            set
            {
                // Each differing value is copied into the existing settings object. Every such
                // assignment already raises PropertyChanged and so reaches OnGridChanged, and the
                // final call runs it once more; values equal to the current ones trigger nothing.
                // Colors are compared by ARGB value, so a named color and an equal unnamed one
                // count as the same.
                bool IsChanged = false;

                // Compare grid colors
                if (_gridSettings.ForeColor.ToArgb() != value.ForeColor.ToArgb())
                {
                    _gridSettings.ForeColor = value.ForeColor;
                    IsChanged = true;
                }
                if (_gridSettings.BackColor.ToArgb() != value.BackColor.ToArgb())
                {
                    _gridSettings.BackColor = value.BackColor;
                    IsChanged = true;
                }

                // Columns and Rows are copied before Size, so when Size differs, its copy
                // recomputes the cells with the new counts.
                if (_gridSettings.Columns != value.Columns)
                {
                    _gridSettings.Columns = value.Columns;
                    IsChanged = true;
                }
                if (_gridSettings.Rows != value.Rows)
                {
                    _gridSettings.Rows = value.Rows;
                    IsChanged = true;
                }
                if (_gridSettings.Alpha != value.Alpha)
                {
                    _gridSettings.Alpha = value.Alpha;
                    IsChanged = true;
                }
                if (_gridSettings.DeciBars != value.DeciBars)
                {
                    _gridSettings.DeciBars = value.DeciBars;
                    IsChanged = true;
                }
                if (!_gridSettings.Location.Equals(value.Location))
                {
                    _gridSettings.Location = value.Location;
                    IsChanged = true;
                }
                if (!_gridSettings.Size.Equals(value.Size))
                {
                    _gridSettings.Size = value.Size;
                    IsChanged = true;
                }
                if (IsChanged)
                    OnGridChanged(new EventArgs());
            }
        }

        // Gets or sets the overlay items
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<IOverlayTextItem> OverlayText
        {
            get { return _overlay; }
            set
            {
                // A null list or the same list instance is ignored. The item at the caret, if any,
                // becomes the selection in the new list; otherwise the selection is cleared. The
                // group, made of old items, is always cleared.
                if (value != null && _overlay != value)
                {
                    _overlay = value;
                    itemGroup.Clear();

                    // Try and locate Selected item
                    IOverlayTextItem caretItem;
                    // FindOverlayItem sets caretItem to null when nothing is at the caret, so an
                    // existing selection is then cleared and reported. With no match and no prior
                    // selection, no event is raised.
                    if (FindOverlayItem(caret, out caretItem) || selectedItem != null)
                    {
                        selectedItem = caretItem;
                        RaiseSelectionChangedEvent(Point.Empty);
                    }

                    // Refresh the overlay
                    Refresh();
                }
            }
        }
        
        // Gets or sets the selected item
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IOverlayTextItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                // Interface values compare by reference here, so assigning the same item does
                // nothing. On a change the handler may repaint and set Refreshed; otherwise the
                // control repaints itself.
                if (value != selectedItem)
                {
                    selectedItem = value;
                    if (!RaiseSelectionChangedEvent(Point.Empty))
                        Refresh();
                }
            }
        }

        // Gets or sets the video black out regions
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rectangle[] Blackouts
        {
            get { return blackouts; }
            set
            {
                // Array Equals compares references, so assigning a new array always repaints even
                // when its contents are equal. Changing elements of the current array in place
                // shows only at the next paint.
                if (blackouts == null || !blackouts.Equals(value))
                {
                    blackouts = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Gates rubber-band selection, group moves, single-item drags and Delete; caret movement
        /// and selection still work when false.
        /// </summary>
        [Category("Behavior")]
        [Description("Allow overlay edits")]
        [DefaultValue(true)]
        public bool AllowEdit
        {
            get { return allowEdit; }
            set
            {
                if (value != allowEdit)
                {
                    allowEdit = value;
                }
            }
        }

        /// <summary>
        /// Color of the glass sheet. When it is painted, its own alpha is replaced by GlassAlpha.
        /// </summary>
        [Category("Appearance")]
        [Description("Glass color")]
        [Editor(typeof(ColorEditor), typeof(UITypeEditor))]
        [DefaultValue(typeof(Color), "Color.Blue")]
        public Color GlassColor
        {
            get { return glassColor; }
            set
            {
                if (glassColor.ToArgb() != value.ToArgb())
                {
                    glassColor = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Changing the family also resizes the font through UpdateFont. new FontFamily throws
        /// ArgumentException for a name that is not installed, which leaves the old family in
        /// place.
        /// </summary>
        [Category("Appearance")]
        [Description("Monospace font name")]
        [TypeConverter(typeof(System.Drawing.FontConverter.FontNameConverter))]
        [Editor(typeof(FontNameEditor), typeof(UITypeEditor))]
        public string FontName
        {
            get { return fontFamily.Name; }
            set
            {
                if (!fontFamily.Name.Equals(value))
                {
                    fontFamily = new FontFamily(value);
                    UpdateFont();
                }
            }
        }

        /// <summary>
        /// When true, DrawGlass tints the whole client area, blackouts included, before the grid is
        /// drawn.
        /// </summary>
        [Category("Appearance")]
        [Description("Show image through sheet of glass")]
        [DefaultValue(false)]
        public bool Glass
        {
            get { return drawGlass; }
            set
            {
                if (drawGlass != value)
                {
                    drawGlass = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Opacity of the glass tint, from 0 to 255; the default of 64 gives a light wash.
        /// </summary>
        [Category("Appearance")]
        [Description("Glass alpha")]
        [DefaultValue(64)]
        public byte GlassAlpha
        {
            get { return glassAlpha; }
            set
            {
                if (glassAlpha != value)
                {
                    glassAlpha = value;
                    Refresh();
                }
            }
        }
        #endregion

        #region Public Methods
        // Returns number of characters between the beginning of the specified
        // item
        // and the next adjacent item
        public int TextLimit(IOverlayTextItem item)
        {
            // Start at the grid's right edge and narrow it to the nearest item that starts to the
            // right on the same row. Example: with 40 columns, an item at column 5 and another on
            // its row at column 12 give 7; with nothing to the right the result is 35. Items
            // starting left of this item are ignored, even if their text reaches into it.
            int colLimit = _gridSettings.Columns;

            foreach (IOverlayTextItem other in _overlay)
            {
                if (!other.Equals(item) &&
                    other.Coordinate.Row == item.Coordinate.Row &&
                    other.Coordinate.Column > item.Coordinate.Column &&
                    other.Coordinate.Column < colLimit)
                {
                    colLimit = other.Coordinate.Column;
                }
            }

            return colLimit - item.Coordinate.Column;
        }
        #endregion

        #region Protected Methods

        // IOverlayTextItem
        [Serializable]
        public class OverlayTextItem : IOverlayTextItem
        {
            /// <summary>
            /// Concrete, serializable IOverlayTextItem. Coordinate is its first cell, and each
            /// character of Text takes one cell further to the right.
            /// </summary>
            private Coordinate _coordinate;
            private string _text;

            public OverlayTextItem()
            {
                _coordinate = new Coordinate();
            }

            public OverlayTextItem(ushort row, ushort col, string text)
            {
                _coordinate = new Coordinate(row, col);
                _text = text;
            }

            public OverlayTextItem(Coordinate coord, string text)
            {
                _coordinate = coord;
                _text = text;
            }

            public Coordinate Coordinate
            {
                get { return _coordinate; }
                set { _coordinate = value; }
            }

            public string Text
            {
                get { return _text; }
                set { _text = value; }
            }

            public bool Contains(Coordinate coord)
            {
                // Hit test over the cells the text spans on its row: an item at column 5 with text
                // "ABC" contains columns 5, 6 and 7. Null or empty text contains nothing, so such
                // items are never found or selected by a click or the caret.
                return !string.IsNullOrEmpty(_text) &&
                        coord.Row == _coordinate.Row &&
                        coord.Column >= _coordinate.Column &&
                        coord.Column < (_coordinate.Column + _text.Length);
            }
        }

        /// <summary>
        /// Contract the control relies on: Coordinate is the first cell, Text is drawn one
        /// character per cell, and Contains is the hit test used by FindOverlayItem. Equals is also
        /// used to match items across the overlay, the group and drag data.
        /// </summary>
        public interface IOverlayTextItem
        {
            Coordinate Coordinate { get; set; }
            string Text { get; set; }
            bool Contains(Coordinate coord);
        }

        // Grid Settings
        [Serializable]
        [TypeConverter(typeof(GridSettingsConverter))]
        [Description("Grid options for the overlay.")]
        public class GridSettings : INotifyPropertyChanged
        {
            /// <summary>
            /// Field initializers run first, so the default 200-by-200 rectangle at (10, 10) is
            /// divided into 10 by 10 cells of 20 pixels.
            /// </summary>
            public GridSettings()
            {
                _rect = new Rectangle(10, 10, 200, 200);
                UpdateCellSize();
            }

            [Browsable(false)]
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Always raised with an empty property name, which by the INotifyPropertyChanged
            /// convention means all properties may have changed; the control reacts the same way to
            /// any change.
            /// </summary>
            private void NotifyPropertyChanged(string info)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(info));
                }
            }

            [Description("Grid forecolor")]
            [Editor(typeof(ColorEditor), typeof(UITypeEditor))]
            [NotifyParentProperty(true)]
            [DefaultValue(typeof(Color), "DarkGreen")]
            public Color ForeColor
            {
                get { return _foreColor; }
                set
                {
                    if (_foreColor.ToArgb() != value.ToArgb())
                    {
                        _foreColor = value;
                        NotifyPropertyChanged("");
                    }
                }
            }

            [Description("Grid backcolor")]
            [Editor(typeof(ColorEditor), typeof(UITypeEditor))]
            [NotifyParentProperty(true)]
            [DefaultValue(typeof(Color), "Transparent")]
            public Color BackColor
            {
                get { return _backColor; }
                set
                {
                    if (_backColor.ToArgb() != value.ToArgb())
                    {
                        _backColor = value;
                        NotifyPropertyChanged("");
                    }
                }
            }

            /// <summary>
            /// Opacity applied to ForeColor for the grid lines; BackColor is drawn with its own
            /// alpha.
            /// </summary>
            [Description("Grid alpha")]
            [NotifyParentProperty(true)]
            [DefaultValue(255)]
            public byte Alpha
            {
                get { return _alpha; }
                set
                {
                    if (_alpha != value)
                    {
                        _alpha = value;
                        NotifyPropertyChanged("");
                    }
                }
            }

            /// <summary>
            /// Makes the border and every tenth vertical line two pixels wide; horizontal lines are
            /// never thickened.
            /// </summary>
            [Description("Sets whether grid has decibar marks or not.")]
            [NotifyParentProperty(true)]
            [DefaultValue(true)]
            public bool DeciBars
            {
                get { return _decibars; }
                set
                {
                    if (_decibars != value)
                    {
                        _decibars = value;
                        NotifyPropertyChanged("");
                    }
                }
            }

            // Position of grid relative to control
            [Description("The coordinates of the upper-left corner of the grid relative to the control.")]
            [NotifyParentProperty(true)]
            [DefaultValue(typeof(Point), "10,10")]
            public Point Location
            {
                get { return _rect.Location; }
                set
                {
                    // Moving the grid keeps the cell size, so this setter notifies directly
                    // instead of going through UpdateCellSize.
                    if (_rect.Location != value)
                    {
                        _rect.Location = value;
                        NotifyPropertyChanged("");
                    }
                }
            }

            [Description("Size of the grid in pixels.")]
            [NotifyParentProperty(true)]
            [DefaultValue(typeof(Size), "200,200")]
            public Size Size
            {
                get { return _rect.Size; }
                set
                {
                    // A new size is rounded down to whole cells by UpdateCellSize, so reading Size
                    // back can give less than was set: 205 wide with 10 columns reads back as 200.
                    if (_rect.Size != value)
                    {
                        _rect.Size = value;
                        UpdateCellSize();
                    }
                }
            }

            [Browsable(false)]
            [Description("Width of the grid in pixels.")]
            [NotifyParentProperty(true)]
            [DefaultValue(200)]
            public int Width
            {
                get { return _rect.Width; }
                set
                {
                    if (_rect.Width != value)
                    {
                        _rect.Width = value;
                        UpdateCellSize();
                    }
                }
            }

            [Browsable(false)]
            [Description("Height of the grid in pixels.")]
            [NotifyParentProperty(true)]
            [DefaultValue(200)]
            public int Height
            {
                get { return _rect.Height; }
                set
                {
                    if (_rect.Height != value)
                    {
                        _rect.Height = value;
                        UpdateCellSize();
                    }
                }
            }

            [Browsable(false)]
            [Description("Left of the grid in pixels.")]
            [NotifyParentProperty(true)]
            [DefaultValue(10)]
            public int Left
            {
                get { return _rect.X; }
                set
                {
                    // The origin does not affect the cell size; UpdateCellSize is called here for
                    // its change notification.
                    if (_rect.X != value)
                    {
                        _rect.X = value;
                        UpdateCellSize();
                    }
                }
            }

            [Browsable(false)]
            [Description("Top of the grid in pixels.")]
            [NotifyParentProperty(true)]
            [DefaultValue(10)]
            public int Top
            {
                get { return _rect.Y; }
                set
                {
                    if (_rect.Y != value)
                    {
                        _rect.Y = value;
                        UpdateCellSize();
                    }
                }
            }

            [Description("Number of rows in the grid.")]
            [NotifyParentProperty(true)]
            [DefaultValue(10)]
            public ushort Rows
            {
                get { return _rows; }
                set
                {
                    // Zero is ignored, which keeps the divisor in UpdateCellSize nonzero. The
                    // rectangle is re-rounded from its current size: 200 pixels going from 10 to
                    // 30 rows gives 6-pixel cells and a 180-pixel height, which stays 180 if the
                    // rows go back to 10.
                    if (_rows != value && value > 0)
                    {
                        _rows = value;
                        UpdateCellSize();
                    }
                }
            }

            [Description("Number of columns in the grid.")]
            [NotifyParentProperty(true)]
            [DefaultValue(10)]
            public ushort Columns
            {
                get { return _cols; }
                set
                {
                    if (_cols != value && value > 0)
                    {
                        _cols = value;
                        UpdateCellSize();
                    }
                }
            }

            [Browsable(false)]
            public Size Cell { get { return _cell; } }

            [Browsable(false)]
            public Rectangle Rectangle
            {
                get { return new Rectangle(_rect.Location, _rect.Size); }
            }

            /// <summary>
            /// Pixel top-left of a cell in control coordinates: with 20-pixel cells at (10, 10),
            /// row 2 column 3 gives (70, 50). Throws ArgumentOutOfRangeException for a row or
            /// column past the grid, so callers keep their coordinates in range.
            /// </summary>
            public Point PointFromCoordinate(Coordinate coordinate)
            {
                if (coordinate.Row >= _rows || coordinate.Column >= _cols)
                    throw new ArgumentOutOfRangeException();

                Point pt = new Point((coordinate.Column * _cell.Width), (coordinate.Row * _cell.Height));
                pt.Offset(_rect.Location);
                return pt;
            }

            /// <summary>
            /// Converts a control point to a cell by removing the grid origin, clamping into the
            /// rectangle and dividing by the cell size. A point left of or above the grid maps to
            /// 0. A point exactly on the right or bottom edge maps to Columns or Rows, so callers
            /// here test Rectangle.Contains, which excludes those edges, first. Example: 20-pixel
            /// cells at (10, 10) turn the point (75, 52) into row 2, column 3.
            /// </summary>
            public Coordinate CoordinateFromPoint(Point point)
            {
                point.Offset(-_rect.Location.X, -_rect.Location.Y);
                point.X = Math.Max(0, point.X);
                point.X = Math.Min(_rect.Width, point.X);
                point.Y = Math.Max(0, point.Y);
                point.Y = Math.Min(_rect.Height, point.Y);

                return new Coordinate(
                    (ushort)(point.Y / _cell.Height),
                    (ushort)(point.X / _cell.Width));
            }

            /// <summary>
            /// Cells are the integer quotient of the rectangle by the counts, and the rectangle is
            /// then shrunk to an exact multiple so the cells tile it with no remainder. Example:
            /// 205 by 199 pixels over 10 by 10 gives 20-by-19 cells and a 200-by-190 grid.
            /// </summary>
            private void UpdateCellSize()
            {
                _cell.Width = _rect.Width / _cols;
                _cell.Height = _rect.Height / _rows;
                _rect.Width = _cell.Width * _cols;
                _rect.Height = _cell.Height * _rows;
                NotifyPropertyChanged("");
            }

            // Private fields
            private Rectangle _rect;
            private Size _cell;
            private Color _foreColor = Color.DarkGreen;
            private Color _backColor = Color.Transparent;
            private ushort _rows = 10;
            private ushort _cols = 10;
            private byte _alpha = 255;
            private bool _decibars = true;
        }
        #endregion

        /// <summary>
        /// Fills BackColor, draws the border, then draws interior lines at every cell boundary; the
        /// border and deci marks use penD and the rest use the one-pixel pen.
        /// </summary>
        protected virtual void DrawGrid(Graphics graphics)
        {
            Color gridColor = Color.FromArgb((int)_gridSettings.Alpha,
                            _gridSettings.ForeColor);

            using (Pen pen = new Pen(gridColor))
            {
                using (Pen penD = new Pen(gridColor, _gridSettings.DeciBars ? 2 : 1))
                {
                    Rectangle gridRect = _gridSettings.Rectangle;
                    // Fill the background
                    using (SolidBrush brushBack = new SolidBrush(_gridSettings.BackColor))
                    {
                        graphics.FillRectangle(brushBack, gridRect);
                    }
                    // Draw the border
                    graphics.DrawRectangle(penD, gridRect);
                    // Vertical lines
                    int x = 0;
                    // Vertical lines stop one pixel short of the top and bottom border and run at
                    // Left plus c cell widths, for c from 1 to Columns - 1.
                    for (int c = 1; c < _gridSettings.Columns; c++)
                    {
                        x = gridRect.Left + c * _gridSettings.Cell.Width;
                        // With DeciBars on, boundaries 10, 20 and so on use the thicker pen,
                        // marking each group of ten columns.
                        if (c % 10 == 0 && _gridSettings.DeciBars)
                            // Draw deciBar mark
                            graphics.DrawLine(penD, x, gridRect.Top + 1,
                                x, gridRect.Bottom - 1);
                        else
                            graphics.DrawLine(pen, x, gridRect.Top + 1,
                                x, gridRect.Bottom - 1);
                    }
                    // Horizontal lines
                    int y = 0;
                    for (int r = 1; r < _gridSettings.Rows; r++)
                    {
                        y = gridRect.Top + r * _gridSettings.Cell.Height;
                        graphics.DrawLine(pen, gridRect.Left, y,
                                gridRect.Right - 1, y);
                    }
                }
            }
        }

        // Draw a single character of a text item
        private void DrawOutlineChar(Graphics graphics, char ch, ushort col,
            ushort row, Point offset)
        {
            // Convert the character to a string
            string s = new string(ch, 1);

            // Determine it's rectangle
            Point pt = new Point(_gridSettings.Cell.Width * col,
                _gridSettings.Cell.Height * row);
            // Each character is centered in its own cell at offset plus column and row times the
            // cell size. The offset is the grid location when painting the control, and (0, 0)
            // when drawing into the drag-cursor bitmap.
            pt.Offset(offset);
            Rectangle rect = new Rectangle(pt, _gridSettings.Cell);

            // Restrict drawing to the rectangle
            graphics.SetClip(rect);

            // The clip set just above replaces any earlier clip with this cell, cutting off glyph
            // parts that spill into neighbouring cells; OnPaint restores the grid clip afterwards.
            using (GraphicsPath path = new GraphicsPath(FillMode.Winding))
            {
                StringFormat stringFormat = new StringFormat();
                stringFormat.Trimming = StringTrimming.None;
                stringFormat.LineAlignment = StringAlignment.Center;
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.FormatFlags = StringFormatFlags.NoWrap;

                // The glyph becomes a path at Font.Size, the pixel height set by UpdateFont, so it
                // can be both stroked and filled; style 0 is regular.
                path.AddString(s, fontFamily, 0, this.Font.Size,
                    rect, stringFormat);
                stringFormat.Dispose();

                // Draw the outline
                using (Pen pen = new Pen(Color.Black, 3.0f))
                {
                    // The three-pixel black stroke with round joins comes first, then the white
                    // fill over it. The fill covers the inner half of the stroke and leaves a
                    // black outline around white letters, readable over any background.
                    pen.LineJoin = LineJoin.Round;
                    graphics.DrawPath(pen, path);
                }

                // Fill the interior of the text characters
                using (SolidBrush brush = new SolidBrush(Color.White))
                {
                    graphics.FillPath(brush, path);
                }
            }
        }

        // Draws an entire overlay text item
        private void DrawTextItem(Graphics graphics, IOverlayTextItem item,
            Point offset)
        {
            // Items with no text draw nothing. The quality settings are set on the shared Graphics
            // and stay in effect for later drawing on it, including the rubber-band rectangle.
            if (string.IsNullOrEmpty(item.Text))
                return;

            // Render text with alpha fill and contour
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

            // Character c goes to column Column + c on the item's row, one cell each.
            for (int c = 0; c < item.Text.Length; c++)
            {
                DrawOutlineChar(graphics, item.Text[c],
                    (ushort)(item.Coordinate.Column + c),
                    item.Coordinate.Row,
                    offset);
            }
        }

        /// <summary>
        /// Highlights the caret cell, or the whole span of a selected item with text, moved one
        /// pixel right and down so it sits inside the grid lines. With no such selection and a
        /// group present, nothing is drawn, because DrawGroupSelection marks the group instead.
        /// </summary>
        protected virtual void DrawSelector(Graphics graphics)
        {
            // Draw cursor
            Point pt = _gridSettings.PointFromCoordinate(caret);
            pt.Offset(1, 1);
            Size sz = new Size(_gridSettings.Cell.Width,
                _gridSettings.Cell.Height);

            // Example: with 20-pixel cells, a selected item "HELLO" gives a 100-by-20 highlight
            // starting one pixel inside its first cell.
            if (selectedItem != null && !string.IsNullOrEmpty(selectedItem.Text))
            {
                // Get selection rectangle
                pt = _gridSettings.PointFromCoordinate(selectedItem.Coordinate);
                pt.Offset(1, 1);
                sz = new Size(selectedItem.Text.Length * _gridSettings.Cell.Width,
                    _gridSettings.Cell.Height);
            }
            else if (itemGroup.Count > 0)
                return;

            using (SolidBrush brushSelector =
                                new SolidBrush(SELECTOR_COLOR))
            {
                graphics.FillRectangle(
                    brushSelector,
                    new Rectangle(pt, sz));
            }
        }

        // Draws a transluscent sheet over the images
        protected virtual void DrawGlass(Graphics graphics)
        {
            // Covers the whole client rectangle, not just the grid, with GlassColor at GlassAlpha
            // opacity.
            if (!drawGlass) return;

            using (SolidBrush brushGlass = new SolidBrush(Color.FromArgb(
                (int)glassAlpha, glassColor)))
            {
                graphics.FillRectangle(brushGlass, this.ClientRectangle);
            }
        }

        // Draws a selection rectangle around grouped items
        protected virtual void DrawGroupSelection(Graphics graphics)
        {
            // Draws one highlight per grouped item, sized and placed like the selection in
            // DrawSelector.
            if (itemGroup.Count == 0) return;

            using (SolidBrush brushSelector = new SolidBrush(SELECTOR_COLOR))
            {
                Point pt;
                Size sz;

                foreach (IOverlayTextItem item in itemGroup)
                {
                    pt = _gridSettings.PointFromCoordinate(item.Coordinate);
                    pt.Offset(1, 1);
                    sz = new Size(item.Text.Length * _gridSettings.Cell.Width,
                        _gridSettings.Cell.Height);

                    graphics.FillRectangle(
                        brushSelector,
                        new Rectangle(pt, sz));
                }
            }
        }

        // Draws selection rectangle
        protected virtual void DrawDragRect(Graphics graphics)
        {
            // Draw background
            using (Pen pen = new Pen(DRAG_RECT_BORDER_COLOR, 2))
            {
                // Draws a two-pixel border, then a fill shrunk by one pixel on each side so the
                // translucent fill does not overlap the border.
                graphics.DrawRectangle(pen, dragGroup);
            }
            using (SolidBrush brush = new SolidBrush(DRAG_RECT_FILL_COLOR))
            {
                Rectangle rect = dragGroup;
                rect.Inflate(-1, -1);
                graphics.FillRectangle(brush, rect);
            }
        }
        #region Private methods: FindOverlayItem
        private bool FindOverlayItem(Point point, out IOverlayTextItem foundItem)
        {
            Coordinate coord = _gridSettings.CoordinateFromPoint(point);
            // CoordinateFromPoint clamps into the grid, so a point outside it finds no item.
            foundItem = null;
            return _gridSettings.Rectangle.Contains(point) && FindOverlayItem(coord, out foundItem);
        }

        /// <summary>
        /// Returns the first item in list order whose span holds the coordinate. Any exception
        /// during the scan gives false with foundItem null.
        /// </summary>
        private bool FindOverlayItem(Coordinate coord,
            out IOverlayTextItem foundItem)
        {
            // Set first so that foundItem is null on every false return.
            foundItem = null;
            try
            {
                foreach (IOverlayTextItem item in _overlay)
                {
                    if (item.Contains(coord))
                    {
                        foundItem = item;
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
        #endregion

        #region Private methods: OverlayItemsOverlap
        // Tests whether item at new location of overlay item will
        // overlap and existing item
        private bool OverlayItemsOverlap()
        {
            // Called from OnDragOver while an item is dragged. The pixel rectangle of the dragged
            // text at dropCoordinate is tested against every other item with text. IntersectsWith
            // needs a shared interior, so items that only touch are allowed: "ABC" dropped at
            // column 5 fills columns 5 to 7 and does not collide with an item starting at column
            // 8.
            Trace.Assert(selectedItem != null);
            
            // Construct a hypothetical overlay item at potential coordinate
            OverlayTextItem OverlayItem = new OverlayTextItem(dropCoordinate,
                                            selectedItem.Text);

            // Calculate the rectangle corresponding to it
            Rectangle rectOverlayItem = GetOverlayTextItemRectangle(OverlayItem);

            // Determine the rectangle of each overlay item
            Rectangle rect;
            foreach (IOverlayTextItem item in _overlay)
            {
                if (!item.Equals(selectedItem) && !string.IsNullOrEmpty(item.Text))
                {
                    rect = GetOverlayTextItemRectangle(item);

                    // Test whether the point lies within the overlay item rectangle
                    if (rectOverlayItem.IntersectsWith(rect))
                        return true;
                }
            }

            return false;
        }
        #endregion

        #region Private methods: SelectItemGroup
        /// <summary>
        /// Rebuilds the group from scratch with the items whose whole text rectangle lies inside
        /// dragGroup; an item only partly covered is left out. Returns the group size.
        /// </summary>
        private int SelectItemGroup()
        {
            itemGroup.Clear();
            foreach (IOverlayTextItem item in _overlay)
            {
                if (dragGroup.Contains(GetOverlayTextItemRectangle(item)))
                {
                    itemGroup.Add(item);
                }
            }
            return itemGroup.Count;
        }
        #endregion

        #region Private methods: MoveItemGroup
        /// <summary>
        /// Moves every grouped item by the same row and column steps, measured from the item at
        /// indexGroup. pt minus offsetGroup is where that item's top-left pixel would land; if that
        /// point is outside the grid, the move is ignored.
        /// </summary>
        private void MoveItemGroup(Point pt)
        {
            if (itemGroup.Count == 0) return;

            // Compute new mouse location offset by offset
            Point ptOffset = new Point(pt.X - offsetGroup.Width,
                    pt.Y - offsetGroup.Height);

            Rectangle gridRect = _gridSettings.Rectangle;
            if (!gridRect.Contains(ptOffset)) return;
            Coordinate coord = _gridSettings.CoordinateFromPoint(ptOffset);

            // Calculate displacement
            int rowDis = coord.Row - itemGroup[indexGroup].Coordinate.Row;
            int colDis = coord.Column - itemGroup[indexGroup].Coordinate.Column;

            if (rowDis == 0 && colDis == 0) return;

            // Determine whether any overlay item will extend beyond right edge?
            int row, col;
            // All-or-nothing check: if any item would leave the grid, its last character included,
            // no item moves. With colDis -2, an item at column 1 would reach column -1 and cancels
            // the whole move.
            foreach (IOverlayTextItem item in itemGroup)
            {
                Coordinate itemCoord = item.Coordinate;
                row = itemCoord.Row + rowDis;
                col = itemCoord.Column + colDis;
                if (col < 0 || col + item.Text.Length - 1 >= _gridSettings.Columns ||
                    row < 0 || row >= _gridSettings.Rows)
                {
                    // Exit without changing coordinates
                    return;
                }
            }

            foreach (IOverlayTextItem item in itemGroup)
            {
                // Coordinate is a struct, so the copy is changed and then assigned back for the
                // move to take effect.
                Coordinate itemCoord = item.Coordinate;
                itemCoord.Row = (ushort)(itemCoord.Row + rowDis);
                itemCoord.Column = (ushort)(itemCoord.Column + colDis);
                item.Coordinate = itemCoord;
            }

            // Each step that changes cells repaints and raises ItemTextMoved with Group true; a
            // step that stays in the same cell returned earlier.
            Refresh();

            // Raise the event
            OnItemTextMoved(new TextMovedEventArgs(true));
        }
        #endregion

        #region Private methods: GetOverlayTextItemRectangle
        /// <summary>
        /// Pixel rectangle covering the item's text on its row, or empty for null. Like
        /// PointFromCoordinate, it throws for an origin outside the grid.
        /// </summary>
        private Rectangle GetOverlayTextItemRectangle(IOverlayTextItem item)
        {
            if (item == null) return Rectangle.Empty;

            Point pt = _gridSettings.PointFromCoordinate(item.Coordinate);
            Size sz = new Size(_gridSettings.Cell.Width * item.Text.Length,
                _gridSettings.Cell.Height);
            return new Rectangle(pt, sz);
        }
        #endregion

        #region Private methods: RaiseSelectionChangedEvent
        // Returns true if event handler "consumed" the event by refreshing the control
        private bool RaiseSelectionChangedEvent(Point pt)
        {
            // This local shadows the caret field. It takes the selected item's origin when there
            // is a selection, and the caret field otherwise.
            Coordinate caret;
            if (selectedItem != null)
                caret = selectedItem.Coordinate;
            else
                caret = this.caret;

            SelectedItemEventArgs args = new SelectedItemEventArgs(caret,
                    selectedItem, pt);
            OnSelectionChanged(args);
            // True when a handler set Refreshed, which tells the caller to skip its own Refresh.
            return args.Refreshed;
        }
        #endregion

        /// <summary>
        /// Drag threshold box centered on the last left press. It is empty when no left press is
        /// active, which keeps OnMouseMove from starting drags.
        /// </summary>
        private Rectangle dragBoxFromMouseDown;
        /// <summary>
        /// Target cell computed by OnDragOver. It is applied to the dragged item after a successful
        /// move, and OverlayItemsOverlap also reads it.
        /// </summary>
        private Coordinate dropCoordinate;
        /// <summary>
        /// Current selection, shared by the painting, keyboard, mouse and drag code; null when
        /// there is none.
        /// </summary>
        private IOverlayTextItem selectedItem;

        /// <summary>
        /// Cursors built for each drag by CreateDragCursor and chosen in OnGiveFeedback; they are
        /// disposed once DoDragDrop returns.
        /// </summary>
        private Cursor dragCursor;
        private Cursor nodragCursor;
        /// <summary>
        /// Position of the press point inside the dragged item, less half a cell. CreateDragCursor
        /// sets it and OnDragOver uses it.
        /// </summary>
        private Point ptCursor;
        /// <summary>
        /// Screen position of the last left press, taken from Cursor.Position before any mouse
        /// movement.
        /// </summary>
        private Point cursorDown;

        #region Private methods: CreateDragCursor
        // Creates a drag cursor
        private Cursor CreateDragCursor(Cursor defaultCursor)
        {
            // Determine the size of the bitmap
            OverlayTextItem item = new OverlayTextItem(0, 0, selectedItem.Text);
            // Draws the selected item's text at (0, 0) with a border, and the given cursor at
            // ptCursor, the press point relative to the item's top-left; the bitmap is the union
            // of both. Requires selectedItem and cursorDown from the same press, and the offset
            // passed with the bitmap is ptCursor.
            Size szText = new Size(_gridSettings.Cell.Width * item.Text.Length,
                _gridSettings.Cell.Height);

            // Compute a location of the default cursor relative to client window
            ptCursor = this.PointToClient(cursorDown)-
                new Size(_gridSettings.PointFromCoordinate(selectedItem.Coordinate));

            // Compute union of Text bitmap rect and default cursor rect
            Rectangle rectUnion = Rectangle.Union(
                    new Rectangle(new Point(0, 0), szText),
                    new Rectangle(ptCursor, defaultCursor.Size));

            // Create a bitmap
            Size sz = rectUnion.Size;
            // The bitmap is one pixel wider than the union so that the right side of the border,
            // drawn at x equal to the text width, fits inside it.
            using (Bitmap bitmap = new Bitmap(sz.Width+1, sz.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Draw a rectangle border around the Text area
                    graphics.DrawRectangle(Pens.Black,
                              new Rectangle(0, 0, szText.Width, szText.Height));

                    // Draw Text
                    DrawTextItem(graphics, item, new Point(0, 0));

                    // Draw default cursor using offset to the Text
                    defaultCursor.Draw(graphics, 
                        new Rectangle(ptCursor, defaultCursor.Size));
                }

                // Create the cursor
                Cursor cursor = Win32.CreateCursor(bitmap,
                    ptCursor.X, ptCursor.Y);

                // Compute top-left as new drag position, corrected by
                // half a cell
                ptCursor = ptCursor -
                    new Size(_gridSettings.Cell.Width / 2,
                        _gridSettings.Cell.Height / 2);

                // Return the cursor
                return cursor;
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Order matters, since later layers paint over earlier ones: text sits over the highlights
        /// and the rubber band over the text. With no items the method stops after the grid, so
        /// neither the caret highlight nor the rubber band is shown.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Draw blackouts
            if (blackouts != null)
            {
                for (int i = 0; i < blackouts.Length; i++)
                    e.Graphics.FillRectangle(Brushes.Black, blackouts[i]);
            }

            // Draw glass
            DrawGlass(e.Graphics);

            // Draw grid
            DrawGrid(e.Graphics);

            // Draw text
            if (_overlay == null || _overlay.Count == 0) return;

            // Limit overlay drawing to inside of grid
            e.Graphics.SetClip(_gridSettings.Rectangle);

            // Draw selector
            DrawSelector(e.Graphics);

            // Draw item group selection
            DrawGroupSelection(e.Graphics);

            // Draw individual text items
            foreach (IOverlayTextItem item in _overlay)
            {
                // DrawOutlineChar replaces the clip with one cell per character, which is why the
                // grid clip is set again afterwards.
                DrawTextItem(e.Graphics, item, _gridSettings.Location);
            }

            // Limit drag selection drawing to inside of grid
            e.Graphics.SetClip(_gridSettings.Rectangle);

            // Draw drag rectangle
            if (!dragGroup.IsEmpty)
                DrawDragRect(e.Graphics);
        }

        /// <summary>
        /// Repaints on every layout pass, such as a resize.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            Refresh();
        }

        /// <summary>
        /// Arrow keys would otherwise be taken for focus navigation; reporting them as input keys
        /// delivers them to OnKeyDown.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Down:
                case Keys.Up:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// A left press either prepares a group move, when it lands on a grouped item, or clears
        /// the group and updates the caret and selection from the press point. Other buttons record
        /// the point and clear the drag box.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Record mouse position
            mouseDown = e.Location;

            // Determine if mouse down on draggable item
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // Construct the drag start rectangle
                // inside which drag doesn't occur
                Size sz = SystemInformation.DragSize;
                // Example: with a 4-by-4 drag size, a press at (100, 50) gives the box (98, 48, 4,
                // 4); moves that stay inside it start nothing.
                dragBoxFromMouseDown = new Rectangle(
                        new Point(e.X - (sz.Width / 2), e.Y - (sz.Height / 2)),
                        sz);

                // Determine if mouse down on a grouped item
                IOverlayTextItem item;
                if (itemGroup.Count > 0)
                {
                    if (FindOverlayItem(e.Location, out item) &&
                        itemGroup.Contains(item))
                    {
                        // Returns before the caret or selection are touched. The SizeAll cursor
                        // left by OnMouseUp makes the following moves run MoveItemGroup.
                        indexGroup = itemGroup.IndexOf(item);

                        // Compute the distance of the mouse to the item
                        Point itemLocation = _gridSettings.PointFromCoordinate(item.Coordinate);
                        // Example: a grouped item at pixel (70, 50) pressed at (85, 58) gives an
                        // offset of (15, 8).
                        offsetGroup = new Size(e.X-itemLocation.X, e.Y-itemLocation.Y);
                        return;
                    }
                    else
                    {
                        indexGroup = -1;
                        itemGroup.Clear();
                    }
                }
                // No group is being moved, so a drag from here draws a new box.
                this.Cursor = Cursors.Default;

                // Save location of mouse on mouse down
                cursorDown = Cursor.Position;
                
                // Change caret
                bool changed = false;
                // The caret only moves for presses inside the grid. A press outside also clears
                // the selection, since no item is found there.
                if (_gridSettings.Rectangle.Contains(e.Location))
                {
                    // Calculate new caret coordinate
                    Coordinate newCaret = _gridSettings.CoordinateFromPoint(e.Location);
                    if (!newCaret.Equals(caret))
                        changed = true;

                    caret = newCaret;
                }

                IOverlayTextItem pressedItem;
                if (FindOverlayItem(e.Location, out pressedItem))
                {
                    // Equals lets a pressed item that compares equal to the current selection keep
                    // it without raising an event.
                    if (selectedItem == null || !selectedItem.Equals(pressedItem))
                    {
                        selectedItem = pressedItem;
                        changed = true;
                    }
                }
                else
                {
                    if (selectedItem != null)
                    {
                        selectedItem = null;
                        changed = true;
                    }
                }

                // Raise "SelectionChanged"
                if (changed)
                {
                    if (!RaiseSelectionChangedEvent(e.Location))
                        Refresh();
                }
            }
            else
                dragBoxFromMouseDown = Rectangle.Empty;
        }

        /// <summary>
        /// Outside edit mode, only the MouseCoordinate event is raised.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Update coordinate status indicator
            if (_gridSettings.Rectangle.Contains(e.Location))
                OnMouseCoordinate(new MouseCoordinateEventArgs(
                    _gridSettings.CoordinateFromPoint(e.Location)));

            // Remove drag rectangle
            dragGroup = Rectangle.Empty;

            // Exit if not allow to edit
            if (!allowEdit) return;

            // Is the mouse moving with left button down?
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // If outside of drag start rectangle...
                if (dragBoxFromMouseDown != Rectangle.Empty &&
                    !dragBoxFromMouseDown.Contains(e.Location))
                {
                    // Start drag
                    IOverlayTextItem item = selectedItem;
                    // With no item with text selected, the move either shifts the group, when the
                    // SizeAll cursor from OnMouseUp is showing, or stretches a rubber band from
                    // mouseDown to the pointer and reselects the group live.
                    if (item == null || string.IsNullOrEmpty(item.Text))
                    {
                        // Just draw drag rectangle over empty space on grid
                        if (this.Cursor.Equals(Cursors.SizeAll))
                        {
                            // Drag group...
                            MoveItemGroup(e.Location);
                        }
                        else
                        {
                            dragGroup = Rectangle.FromLTRB(Math.Min(mouseDown.X, e.X), Math.Min(mouseDown.Y, e.Y),
                                Math.Max(mouseDown.X, e.X), Math.Max(mouseDown.Y, e.Y));
                            SelectItemGroup();
                            Refresh();
                        }
                        return;
                    }

                    // Create "drag" and "no drag" cursors
                    dragCursor = CreateDragCursor(Cursors.Arrow);
                    // Both cursors come from the same press, and CreateDragCursor recomputes
                    // ptCursor from cursorDown each time, so both calls leave the same value.
                    nodragCursor = CreateDragCursor(Cursors.No);

                    // Launch the drag operation...
                    if (this.DoDragDrop(item, DragDropEffects.Move) ==
                                    DragDropEffects.Move)
                    {
                        // Update the coorindate of the text item
                        if (!item.Coordinate.Equals(dropCoordinate))
                        {
                            // DoDragDrop returns after the drop. Only a Move result with a new
                            // cell changes the item, and the caret then follows the item.
                            item.Coordinate = dropCoordinate;
                            caret = dropCoordinate;
                            Refresh();

                            // Raise the event
                            OnItemTextMoved(new TextMovedEventArgs(false));
                        }
                    }
                    if (dragCursor != null)
                        dragCursor.Dispose();
                    if (nodragCursor != null)
                        nodragCursor.Dispose();
                }
            }
        }

        /// <summary>
        /// Ends any drag threshold and rubber band. The cursor carries state: SizeAll while a group
        /// exists tells OnMouseMove that the next left drag moves the group.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragBoxFromMouseDown = Rectangle.Empty;

            // Remove drag rectangle
            if (!dragGroup.IsEmpty)
            {
                dragGroup = Rectangle.Empty;
                Refresh();
            }

            if (itemGroup.Count > 0)
            {
                this.Cursor = Cursors.SizeAll;
            }
            else
                this.Cursor = Cursors.Default;
        }

        protected override void OnQueryContinueDrag(QueryContinueDragEventArgs qcdevent)
        {
            base.OnQueryContinueDrag(qcdevent);
        }

        /// <summary>
        /// Accepts only the item this control is dragging, and only over the grid, and sets
        /// dropCoordinate to the cell where the item's first character would land.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            base.OnDragOver(drgevent);

            // Exit if data under drag cursor is not the overlay item
            // or if it's that of another window.
            string[] formats = drgevent.Data.GetFormats();
            if (formats.Length==0 || !drgevent.Data.GetData(formats[0]).Equals(selectedItem))
            {
                drgevent.Effect = DragDropEffects.None;
                return;
            }

            // Get drop location in client coordinates
            Point pt = this.PointToClient(
                new Point(drgevent.X, drgevent.Y));

            // Update coordinate status indicator
            if (_gridSettings.Rectangle.Contains(pt))
                OnMouseCoordinate(new MouseCoordinateEventArgs(
                _gridSettings.CoordinateFromPoint(pt)));

            // If over grid...
            if (_gridSettings.Rectangle.Contains(pt))
            {
                // Compute new mouse location offset by offset
                Point ptRel = pt;
                // Shifting left by ptCursor.X, the grab offset less half a cell, finds the item's
                // left edge and rounds it to the nearest column. Example: with 20-pixel cells and
                // a grab 45 pixels into the item, ptCursor.X is 35. A pointer 255 pixels into the
                // grid then gives 220, column 11, the column nearest the left edge at 210. The row
                // comes from the pointer.
                ptRel.X -= ptCursor.X;
                if (_gridSettings.Rectangle.Contains(ptRel))
                {
                    // Compute a valid drop coordinate
                    // If the whole Text word might extend beyond
                    // the window, then go back and clip at grid edge

                    ushort maxCol = (ushort)(_gridSettings.Columns -
                        selectedItem.Text.Length);

                    // Example: 40 columns and 5 characters give maxCol 35, so the item may start
                    // at columns 0 to 35 and end no later than column 39. A rejected cell still
                    // replaces dropCoordinate, but the None effect means a drop there is not
                    // applied.
                    dropCoordinate = _gridSettings.CoordinateFromPoint(ptRel);
                    if (dropCoordinate.Column > maxCol ||
                        (noOverlap && OverlayItemsOverlap()))
                    {
                        drgevent.Effect = DragDropEffects.None;
                        return;
                    }

                    // Return move effect
                    drgevent.Effect = DragDropEffects.Move;
                }
                else
                {
                    drgevent.Effect = DragDropEffects.None;
                }
            }
            else
            {
                drgevent.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Drag feedback uses the cursors built for this drag: the text image with an arrow while a
        /// move is allowed, and with the no-entry cursor otherwise.
        /// </summary>
        protected override void OnGiveFeedback(GiveFeedbackEventArgs gfbevent)
        {
            base.OnGiveFeedback(gfbevent);

            gfbevent.UseDefaultCursors = false;
            if ((gfbevent.Effect & DragDropEffects.Move) == DragDropEffects.Move)
                Cursor.Current = dragCursor;
            else
                Cursor.Current = nodragCursor;
        }

        /// <summary>
        /// Arrow keys move the caret within the grid, and the item under the new caret becomes the
        /// selection. When an item with text is selected, Left and Right skip over it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            bool changed = false;
            switch (e.KeyCode)
            {
                case Keys.Down:
                    if (caret.Row < _gridSettings.Rows - 1)
                    {
                        caret.Row++;
                        changed = true;
                    }
                    break;
                case Keys.Up:
                    if (caret.Row>0)
                    {
                        caret.Row--;
                        changed = true;
                    }
                    break;
                // Example: with item "ABC" at column 5 selected, Left puts the caret at column 4
                // and Right at column 8, selecting whatever item lies there.
                case Keys.Left:
                    if (caret.Column > 0)
                    {
                        if (selectedItem != null && !string.IsNullOrEmpty(selectedItem.Text))
                        {
                            if (selectedItem.Coordinate.Column > 0)
                            {
                                caret.Column = (ushort)(selectedItem.Coordinate.Column-1);
                                changed = true;
                            }
                        }
                        else
                        {
                            caret.Column--;
                            changed = true;
                        }
                    }
                    break;
                case Keys.Right:
                    if (caret.Column < _gridSettings.Columns-1)
                    {
                        if (selectedItem != null && 
                            !string.IsNullOrEmpty(selectedItem.Text))
                        {
                            // Right is refused when the item already ends at the last column,
                            // since the next cell would be Columns.
                            if ((selectedItem.Coordinate.Column +
                                selectedItem.Text.Length) <
                                _gridSettings.Columns)
                            {
                                caret.Column = (ushort)(selectedItem.Coordinate.Column +
                                    selectedItem.Text.Length);
                                changed = true;
                            }
                        }
                        else
                        {
                            caret.Column++;
                            changed = true;
                        }
                    }
                    break;
                case Keys.Delete:
                    // Delete removes the selected item from the overlay without moving the caret,
                    // so changed stays false and no second event is raised.
                    if (allowEdit && selectedItem != null)
                    {
                        _overlay.Remove(selectedItem);
                        selectedItem = null;
                        if (!RaiseSelectionChangedEvent(Point.Empty))
                            Refresh();
                    }
                    break;
            }

            if (changed)
            {
                // Locate overlay item at current cursor position
                IOverlayTextItem caretItem;
                // The same lookup a mouse press uses: the first item whose span covers the caret,
                // or none.
                if (FindOverlayItem(caret, out caretItem))
                    selectedItem = caretItem;
                else
                    selectedItem = null;

                if (!RaiseSelectionChangedEvent(Point.Empty))
                    Refresh();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Private methods

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AllowDrop = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.DoubleBuffered = true;
            this.Name = "VideoOverlay";
            this.ResumeLayout(false);
        }
        #endregion

        #region Fields
        private IContainer components;
        #endregion
    }
}
