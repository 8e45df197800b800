/*
 * Fills a tile list view with screen templates read from XML files and lets the user pick one to
 * start a screen. LoadTemplates creates one Template per file and starts an asynchronous read; a
 * successful read starts an asynchronous draw, and a finished draw adds a thumbnail, an item and,
 * where needed, a category group. Selecting an item shows its rendered image and enables Create,
 * and double-clicking an item presses Create. Items are sorted by a comparer that orders equal
 * name prefixes by their trailing numbers.
 */
namespace ValviDor.Windows.Forms.LCDDash {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Windows.Forms;

  using Drawing = System.Drawing;

  /// <summary>
  /// User control to enable the user to select a template to begin the screen configuration.
  /// </summary>
  public class TemplateSelector : UserControl {
    #region Private Fields

    private IContainer components;
    public Button uxClose;
    private Label label3;
    private TextBox uxCount;
    private Label label2;
    private Label label1;
    public Button uxCreate;
    private PictureBox uxPreview;
    private ListView uxTemplateListView;
    /// <summary>
    /// Holds every Template created by the last load, including ones still reading or drawing.
    /// </summary>
    private List<Template> templates = new List<Template>();
    /// <summary>
    /// Thumbnail list shared by all items, keyed by template name; this control owns it and
    /// disposes it.
    /// </summary>
    private ImageList imgList = new ImageList();
    /// <summary>
    /// Counts only templates whose drawing has finished; it is shown in uxCount.
    /// </summary>
    private int availableCount;

    #endregion Private Fields

    #region Public Constructors

    public TemplateSelector() {
      this.InitializeComponent();
      this.Text = "Template Selector";
      // Used because InitializeComponent sets Sorting to Ascending.
      this.uxTemplateListView.ListViewItemSorter = new TemplateNameComparer();
    }

    #endregion Public Constructors

    #region Private Methods

    /// <summary>
    /// When the selection is cleared, SelectedTemplate is null, and the preview and Create button
    /// keep their last state.
    /// </summary>
    private void uxTemplateListView_SelectedIndexChanged(object sender, EventArgs e) {
      Template template = this.SelectedTemplate;
      if (template != null) {
        this.uxPreview.Image = template.RenderedImage;
        this.uxCreate.Enabled = true;
      }
    }

    #endregion Private Methods

    /// <summary>
    /// MultiSelect is off, so at most one item is selected; its Tag holds the Template set when the
    /// item was added.
    /// </summary>
    public Template SelectedTemplate {
      get {
        if (this.uxTemplateListView.SelectedItems.Count == 0) {
          return null;
        }
        else {
          return this.uxTemplateListView.SelectedItems[0].Tag as Template;
        }
      }
    }

    /// <summary>
    /// Load all of the templates in the specified template path
    /// </summary>
    public void LoadTemplates(string ImagePath, string TemplatePath) {
      // Create one template object per file we discover in the template directory.
      Template tmpl = null;

      // Both folders are checked before anything is cleared, so a bad argument leaves the current
      // list untouched.
      if (string.IsNullOrEmpty(ImagePath) || !Directory.Exists(ImagePath)) {
        throw new ArgumentException("Image folder must exist!");
      }

      if (string.IsNullOrEmpty(TemplatePath) || !Directory.Exists(TemplatePath)) {
        throw new ArgumentException("Template folder must exist!");
      }

      // Every collection and the count are reset, so a second call replaces the list rather than
      // adding to it.
      this.templates.Clear();
      this.imgList.Images.Clear();
      this.uxTemplateListView.Groups.Clear();
      this.uxTemplateListView.Items.Clear();
      this.availableCount = 0;

      // Thumbnails are generated at this 200x120 size when each template finishes drawing.
      this.imgList.ImageSize = new Drawing.Size(200, 120); ;
      this.imgList.ColorDepth = ColorDepth.Depth32Bit;

      // Setup item view
      this.uxTemplateListView.TileSize = new Drawing.Size(260, 140);

      // Add standard groups
      this.uxTemplateListView.Groups.Add("NASCAR", "NASCAR Templates");

      // Only top-level .xml files are read. Handlers are attached before the read starts so that a
      // fast completion is not missed.
      foreach (string file in Directory.EnumerateFiles(TemplatePath, "*.xml", SearchOption.TopDirectoryOnly)) {
        tmpl = new Template();
        this.templates.Add(tmpl);

        // Load a template
        tmpl.TemplateLoaded += new EventHandler(t_TemplateLoaded);
        tmpl.TemplateDrawCompleted += new EventHandler(t_TemplateDrawCompleted);
        tmpl.ReadTemplateAsync(ImagePath, file);
      } // foreach

      this.uxTemplateListView.LargeImageList = this.imgList;
    }

    /// <summary>
    /// The handler is removed after the first call, so each template adds at most one item.
    /// </summary>
    private void t_TemplateDrawCompleted(object sender, EventArgs e) {
      Template template = sender as Template;
      template.TemplateDrawCompleted -= new EventHandler(this.t_TemplateDrawCompleted);

      // Find existing or create group
      ListViewGroup group = null;
      // An empty category leaves the group null, so the item is not placed in a group; the string
      // indexer returns null for an unknown key, which triggers creation.
      if (!string.IsNullOrEmpty(template.Category)) {
        group = this.uxTemplateListView.Groups[template.Category];
        if (group == null) {
          group = this.uxTemplateListView.Groups.Add(template.Category, template.Category);
        }
      }

      // Add image. With its handle made, the list copies the thumbnail, so the thumbnail can be
      // disposed at once.
      IntPtr imgListHandle = imgList.Handle;
      using (Drawing.Image thumbnail = template.RenderedImage.GetThumbnailImage(imgList.ImageSize.Width, imgList.ImageSize.Height, null, IntPtr.Zero)) {
        imgList.Images.Add(template.Name, thumbnail);
      }

      // Add item
      ListViewItem item = new ListViewItem(template.Name, template.Name, group);
      item.Tag = template;
      this.uxTemplateListView.Items.Add(item);

      availableCount++;
      this.uxCount.Text = availableCount.ToString();
    }

    /// <summary>
    /// Only reads without an error go on to drawing, so failed templates never appear and are not
    /// counted; the handler is removed either way.
    /// </summary>
    private void t_TemplateLoaded(object sender, EventArgs e) {
      Template template = sender as Template;

      // Begin the drawing process of a template that was read..
      if (((AsyncCompletedEventArgs)e).Error == null) {
        template.DrawAsync();
      }

      template.TemplateLoaded -= new EventHandler(this.t_TemplateLoaded);
    }

    /// <summary>
    /// The mouse position is taken at handling time and hit-tested, so a double-click on empty
    /// space does nothing.
    /// </summary>
    private void uxTemplateListView_DoubleClick(object sender, EventArgs e) {
      // Determine if clicked on blank area
      // Get the current position of the mouse relative to the primary screen. 
      Drawing.Point pos = System.Windows.Forms.Control.MousePosition;

      // Convert the current mouse position from screen to client coordinates. 
      pos = this.uxTemplateListView.PointToClient(pos);
      var result = this.uxTemplateListView.HitTest(pos);

      if (result.Item != null) {
        this.uxCreate.PerformClick();
      }
    }

    #region Component Designer generated code

    /// <summary>
    /// imgList is not in components, so it is disposed separately.
    /// </summary>
    protected override void Dispose(bool disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      if (disposing) {
        imgList.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this.uxClose = new Button();
      this.label3 = new Label();
      this.uxCount = new TextBox();
      this.label2 = new Label();
      this.label1 = new Label();
      this.uxCreate = new Button();
      this.uxPreview = new PictureBox();
      this.uxTemplateListView = new ListView();
      ((ISupportInitialize)(this.uxPreview)).BeginInit();
      this.SuspendLayout();
      // 
      // uxClose
      // 
      this.uxClose.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.uxClose.DialogResult = DialogResult.Cancel;
      this.uxClose.Location = new Drawing.Point(779, 449);
      this.uxClose.Name = "uxClose";
      this.uxClose.Size = new Drawing.Size(75, 23);
      this.uxClose.TabIndex = 15;
      this.uxClose.Text = "Cancel";
      this.uxClose.UseVisualStyleBackColor = true;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new Drawing.Point(12, 17);
      this.label3.Name = "label3";
      this.label3.Size = new Drawing.Size(102, 13);
      this.label3.TabIndex = 14;
      this.label3.Text = "Choose a Template:";
      // 
      // uxCount
      // 
      this.uxCount.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.uxCount.Location = new Drawing.Point(560, 451);
      this.uxCount.Name = "uxCount";
      this.uxCount.ReadOnly = true;
      this.uxCount.Size = new Drawing.Size(47, 20);
      this.uxCount.TabIndex = 13;
      // 
      // label2
      // 
      this.label2.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.label2.AutoSize = true;
      this.label2.Location = new Drawing.Point(449, 454);
      this.label2.Name = "label2";
      this.label2.Size = new Drawing.Size(105, 13);
      this.label2.TabIndex = 12;
      this.label2.Text = "Available Templates:";
      // 
      // label1
      // 
      this.label1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
      this.label1.AutoSize = true;
      this.label1.Location = new Drawing.Point(449, 17);
      this.label1.Name = "label1";
      this.label1.Size = new Drawing.Size(99, 13);
      this.label1.TabIndex = 11;
      this.label1.Text = "Selected Template:";
      // 
      // uxCreate
      // 
      this.uxCreate.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
      this.uxCreate.Enabled = false;
      this.uxCreate.Location = new Drawing.Point(452, 285);
      this.uxCreate.Name = "uxCreate";
      this.uxCreate.Size = new Drawing.Size(102, 102);
      this.uxCreate.TabIndex = 10;
      this.uxCreate.Text = "Create Screen...";
      this.uxCreate.UseVisualStyleBackColor = true;
      // 
      // uxPreview
      // 
      this.uxPreview.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
      this.uxPreview.BorderStyle = BorderStyle.FixedSingle;
      this.uxPreview.Location = new Drawing.Point(452, 37);
      this.uxPreview.Name = "uxPreview";
      this.uxPreview.Size = new Drawing.Size(402, 242);
      this.uxPreview.SizeMode = PictureBoxSizeMode.Zoom;
      this.uxPreview.TabIndex = 9;
      this.uxPreview.TabStop = false;
      // 
      // uxTemplateListView
      // 
      this.uxTemplateListView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
      this.uxTemplateListView.Location = new Drawing.Point(15, 37);
      this.uxTemplateListView.MultiSelect = false;
      this.uxTemplateListView.Name = "uxTemplateListView";
      this.uxTemplateListView.Size = new Drawing.Size(431, 434);
      this.uxTemplateListView.Sorting = SortOrder.Ascending;
      this.uxTemplateListView.TabIndex = 8;
      this.uxTemplateListView.UseCompatibleStateImageBehavior = false;
      this.uxTemplateListView.View = View.Tile;
      this.uxTemplateListView.SelectedIndexChanged += new EventHandler(this.uxTemplateListView_SelectedIndexChanged);
      this.uxTemplateListView.DoubleClick += new EventHandler(this.uxTemplateListView_DoubleClick);
      // 
      // TemplateSelector
      // 
      this.AutoScaleDimensions = new Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.uxClose);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.uxCount);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.uxCreate);
      this.Controls.Add(this.uxPreview);
      this.Controls.Add(this.uxTemplateListView);
      this.MinimumSize = new Drawing.Size(875, 488);
      this.Name = "TemplateSelector";
      this.Size = new Drawing.Size(886, 488);
      ((ISupportInitialize)(this.uxPreview)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    /// <summary>
    /// class used to sort list view items.
    /// </summary>
    private class TemplateNameComparer : IComparer {

      #region IComparer Members

      /// <summary>
      /// For example, "Car2" and "Car10" split into the prefix "Car" and the numbers 2 and 10, so
      /// "Car2" comes first; a plain string compare would put "Car10" first. Different prefixes, or
      /// names that don't split, fall back to a culture-aware string compare.
      /// </summary>
      public int Compare(object x, object y) {
        var itemX = x as ListViewItem;
        var itemY = y as ListViewItem;

        string xPrefix, yPrefix;
        int xNumber, yNumber;

        if (SplitNumber(itemX.Text, out xPrefix, out xNumber) && SplitNumber(itemY.Text, out yPrefix, out yNumber)) {
          if (xPrefix.Equals(yPrefix)) {
            return xNumber.CompareTo(yNumber);
          }
        }

        return String.Compare(itemX.Text, itemY.Text);
      }

      #endregion

      /// <summary>
      /// The prefix is the text before the first digit, and everything from that digit on must
      /// parse as an int. "Cup 12" gives "Cup " and 12. "V8 Car" fails because "8 Car" does not
      /// parse, and so does a number too large for int. A name with no digit returns false with
      /// postfix -1.
      /// </summary>
      private bool SplitNumber(string s, out string prefix, out int postfix) {
        for (int i = 0; i < s.Length; i++) {
          if (Char.IsDigit(s, i)) {
            prefix = s.Substring(0, i);

            return int.TryParse(s.Substring(i), out postfix);
          }
        }

        prefix = string.Empty;
        postfix = -1;

        return false;
      }

    }
  }
}
