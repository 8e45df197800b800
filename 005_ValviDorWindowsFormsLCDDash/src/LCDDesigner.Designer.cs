using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace ValviDor.Windows.Forms.LCDDash
{
    public class LCDDesigner : UserControl
    {
        /// <summary>
        /// compare function using AlphaNumericComparer to
        /// sort gauges by name
        /// </summary>
        /// <param name="x">first DisplayComponent</param>
        /// <param name="y">second DisplayComponent</param>
        /// <returns>result of CompareName</returns>
        private static int CompareName(DisplayComponent x, DisplayComponent y)
        {
            return new AlphaNumericComparer().Compare(x.Name, y.Name);
        }


        private Template _template;

        private IContainer components = null;
        private TextBox uxDescription;
        private Label label1;
        public Button uxCancel;
        public Button uxOK;
        private PropertyGrid uxPropertyGrid;
        private ComboBox uxComponent;
        private PictureBox uxLCD;

        public LCDDesigner()
        {
            //setup designer, default sizes and read-only modifications to Gauge properties
            InitializeComponent();
            CustomProperty.ReadOnlyCallback<Gauge>();
            this.Text = "LCD Screen Designer";
        }

        public Template Template
        {
            get
            {
                return _template;
            }
        }

        /// <summary>
        /// redraw image from gauges
        /// </summary>
        private void Draw()
        {
            _template.DrawAsync();
        }


        private void SelectComponent(DisplayComponent component)
        {
            foreach (DisplayComponent item in _template.Components)
            {
                item.Selected = (component == item);
            }

            //this forces redraw
            Draw();
        }

        /// <summary>
        /// copy current image to system clipboard.
        /// </summary>
        public void CopyToClipboard()
        {
            Clipboard.SetImage(uxLCD.Image);
        }

        public void EditTemplate(Template t)
        {
            if (t == null)
            {
                throw new ArgumentNullException("t");
            }
            _template = t;

            //configure controls & initialize draw triggers
            uxDescription.Text = t.Description;

            //get list of visible elements
            List<DisplayComponent> Elements = _template.Components.FindAll(i => (!i.Hidden));
            //sort elements list by name
            Elements.Sort(CompareName);

            uxComponent.DataSource = Elements;
            uxComponent.DisplayMember = "Name";
            uxComponent.SelectedIndex = 0;

            _template.TemplateDrawCompleted += new EventHandler(_template_DrawTemplateCompleted);
            uxLCD.Image = t.RenderedImage;
        }

        private void _template_DrawTemplateCompleted(object sender, EventArgs e)
        {
            uxLCD.Image = _template.RenderedImage;
        }

        #region - UI -

        private void uxPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            Draw();
        }

        private void uxLCD_Click(object sender, EventArgs e)
        {
            MouseEventArgs mouse = e as MouseEventArgs;

            // find any components under click point
            DisplayComponent hitgauge = null;
            Point pos = mouse.Location;
            //adjust for the zoomed (scaled and centred) picturebox image
            float scale = Math.Min((float)uxLCD.Width / uxLCD.Image.Width, (float)uxLCD.Height / uxLCD.Image.Height);
            pos.X = (int)((pos.X - (uxLCD.Width - uxLCD.Image.Width * scale) / 2) / scale);
            pos.Y = (int)((pos.Y - (uxLCD.Height - uxLCD.Image.Height * scale) / 2) / scale);

            // create the list in reverse such that top surfaces have the highest click priority
            for (int n = _template.Components.Count - 1; n >= 0; n--)
            {
                hitgauge = _template.Components[n];

                // test if the gauge was hit
                if ((hitgauge.Surface != null) && (hitgauge.Surface.IsVisible(pos)))
                {
                    uxComponent.SelectedItem = hitgauge;
                    uxComponent.Focus();
                    break;
                }
            }
        }

        private void uxComponent_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (uxComponent.SelectedIndex == -1) return;

            if (uxComponent.SelectedItem is DisplayComponent)
            {
                DisplayComponent gauge = uxComponent.SelectedItem as DisplayComponent;
                //redirect object to property grid
                uxPropertyGrid.SelectedObject = gauge;
                uxPropertyGrid.ExpandAllGridItems();
                SelectComponent(gauge);
            }
        }

        private void uxOK_Click(object sender, EventArgs e)
        {
            _template.Description = uxDescription.Text;
        }

        #endregion

        #region - Infrastructure stuff -

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            uxDescription = new System.Windows.Forms.TextBox();
            label1 = new System.Windows.Forms.Label();
            uxCancel = new System.Windows.Forms.Button();
            uxOK = new System.Windows.Forms.Button();
            uxPropertyGrid = new System.Windows.Forms.PropertyGrid();
            uxComponent = new System.Windows.Forms.ComboBox();
            uxLCD = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(uxLCD)).BeginInit();
            this.SuspendLayout();
            // 
            // uxDescription
            // 
            this.uxDescription.Location = new System.Drawing.Point(83, 506);
            this.uxDescription.Name = "uxDescription";
            this.uxDescription.Size = new System.Drawing.Size(734, 20);
            this.uxDescription.TabIndex = 16;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 509);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 15;
            this.label1.Text = "Description:";
            // 
            // uxCancel
            // 
            this.uxCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.uxCancel.Location = new System.Drawing.Point(1011, 503);
            this.uxCancel.Name = "uxCancel";
            this.uxCancel.Size = new System.Drawing.Size(75, 23);
            this.uxCancel.TabIndex = 14;
            this.uxCancel.Text = "Cancel";
            this.uxCancel.UseVisualStyleBackColor = true;
            // 
            // uxOK
            // 
            this.uxOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.uxOK.Location = new System.Drawing.Point(930, 503);
            this.uxOK.Name = "uxOK";
            this.uxOK.Size = new System.Drawing.Size(75, 23);
            this.uxOK.TabIndex = 13;
            this.uxOK.Text = "OK";
            this.uxOK.UseVisualStyleBackColor = true;
            this.uxOK.Click += new System.EventHandler(this.uxOK_Click);
            // 
            // uxPropertyGrid
            // 
            this.uxPropertyGrid.Location = new System.Drawing.Point(823, 44);
            this.uxPropertyGrid.Name = "uxPropertyGrid";
            this.uxPropertyGrid.Size = new System.Drawing.Size(263, 453);
            this.uxPropertyGrid.TabIndex = 12;
            this.uxPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.uxPropertyGrid_PropertyValueChanged);
            // 
            // uxComponent
            // 
            this.uxComponent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uxComponent.FormattingEnabled = true;
            this.uxComponent.Location = new System.Drawing.Point(823, 17);
            this.uxComponent.Name = "uxComponent";
            this.uxComponent.Size = new System.Drawing.Size(263, 21);
            this.uxComponent.TabIndex = 11;
            this.uxComponent.SelectedIndexChanged += new System.EventHandler(this.uxComponent_SelectedIndexChanged);
            // 
            // uxLCD
            // 
            this.uxLCD.Location = new System.Drawing.Point(17, 17);
            this.uxLCD.Name = "uxLCD";
            this.uxLCD.Size = new System.Drawing.Size(800, 480);
            this.uxLCD.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.uxLCD.TabIndex = 10;
            this.uxLCD.TabStop = false;
            this.uxLCD.Click += new System.EventHandler(this.uxLCD_Click);
            // 
            // LCDDesigner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.uxDescription);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.uxCancel);
            this.Controls.Add(this.uxOK);
            this.Controls.Add(this.uxPropertyGrid);
            this.Controls.Add(this.uxComponent);
            this.Controls.Add(this.uxLCD);
            this.MinimumSize = new System.Drawing.Size(1110, 542);
            this.Name = "LCDDesigner";
            this.Size = new System.Drawing.Size(1110, 542);
            ((System.ComponentModel.ISupportInitialize)(this.uxLCD)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
