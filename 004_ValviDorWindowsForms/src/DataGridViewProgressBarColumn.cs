/*
 * A grid column and cell that show an unsigned 16-bit value as a horizontal gradient bar with
 * optional centered text. The column keeps no flags of its own: ShowPercentage and ShowComplete
 * read and write the cell template, and both Clone overrides copy the two flags so that cloned
 * columns and cells keep them. The cell is always read-only and declares UInt16 as its value type.
 * Paint caps the value at 100, fills that fraction of the cell width and writes either "N%" or
 * "Complete".
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

namespace ValviDor.Windows.Forms
{
    #region class DataGridViewProgressBarColumn

    [ToolboxBitmapAttribute(typeof(ProgressBar))]
    public class DataGridViewProgressBarColumn : DataGridViewColumn
    {
		/// <summary>
		/// The template cell is created here, so CellTemplate is set from construction on.
		/// DefaultCellStyle.ForeColor is the end color of the bar gradient in Paint.
		/// </summary>
		public DataGridViewProgressBarColumn() : base(new DataGridViewProgressBarCell())
        { 
			this.DefaultCellStyle.ForeColor = Color.DarkSeaGreen;
		}

        public override DataGridViewCell CellTemplate
        {
			get
            { 
				return base.CellTemplate; 
			}
			set { 			
			    // Null is accepted, but any other cell type is refused, so the as-casts in the
			    // flag properties never yield null for a non-null template.
			    if (value != null &&
			         !typeof(DataGridViewProgressBarCell).IsAssignableFrom(value.GetType()))
			    
			    {
			        throw new InvalidCastException("Must be a DataGridViewProgressBarCell");
			    }
			    base.CellTemplate = value;
			}
		}

        public override object Clone()
        {
            // Setting the flags on the clone writes them through to the clone's own cell template.
            DataGridViewProgressBarColumn dataGridViewColumn = base.Clone() as DataGridViewProgressBarColumn;

            if (dataGridViewColumn != null)
            {
                dataGridViewColumn.ShowPercentage = this.ShowPercentage;
                dataGridViewColumn.ShowComplete = this.ShowComplete;
            }

            return dataGridViewColumn;
        }

        [Description("Gets and sets whether percentage is shown")]
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowPercentage
        {
            get
            {
                // Needs a non-null template of this cell type.
                return (this.CellTemplate as DataGridViewProgressBarCell).ShowPercentage;
            }
            set
            {
                (this.CellTemplate as DataGridViewProgressBarCell).ShowPercentage = value;
            }
        }

        [Description("Gets and sets whether 'complete' is shown")]
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool ShowComplete
        {
            get
            {
                return (this.CellTemplate as DataGridViewProgressBarCell).ShowComplete;
            }
            set
            {
                (this.CellTemplate as DataGridViewProgressBarCell).ShowComplete = value;
            }
        }
    }

    #endregion

    #region class DataGridViewProgressBarCell

    public class DataGridViewProgressBarCell : DataGridViewTextBoxCell
    {
        public DataGridViewProgressBarCell()
        {
            // Percentage text is on by default, matching DefaultValue(true). ShowComplete starts
            // false.
            this.ShowPercentage = true;
        }

        public override object Clone()
        {
            // The base clone does not know these derived auto-properties, so they are copied by
            // hand.
            DataGridViewProgressBarCell dataGridViewCell = base.Clone() as DataGridViewProgressBarCell;

            if(dataGridViewCell != null)
            {
                dataGridViewCell.ShowPercentage = this.ShowPercentage;
                dataGridViewCell.ShowComplete = this.ShowComplete;
            }

            return dataGridViewCell;
        }

        [DefaultValue(true)]
        [Browsable(false)]
        public override bool ReadOnly
        {
            // Getter only and always true, so the grid never opens an editor for these cells.
            get { return true; }
        }

        [Description("Gets and sets whether percentage is shown")]
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool ShowPercentage { get; set; }

        [Description("Gets and sets whether 'complete' is shown")]
        [Category("Behavior")]
        [DefaultValue(false)]
        public bool ShowComplete { get; set; }

        public override Type ValueType
        {
            get
            {
                return typeof(UInt16);
            }
        }

        public override object DefaultNewRowValue
        {
            get
            {
                // A new row starts at zero and paints as 0%.
                return 0;
            }
        }

        /// <summary>
        /// The base is asked for the background and border only, so it never draws the value as
        /// text. The bar and the caption are drawn here.
        /// </summary>
        protected override void Paint(Graphics graphics,
                                 Rectangle clipBounds,
                                 Rectangle cellBounds,
                                 int rowIndex,
                                 DataGridViewElementStates elementState,
                                 object value,
                                 object formattedValue,
                                 string errorText,
                                 DataGridViewCellStyle cellStyle,
                                 DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                 DataGridViewPaintParts paintParts)
        {
            // Paint the base class.
            base.Paint(graphics,
                clipBounds,
                cellBounds,
                rowIndex,
                elementState,
                value,
                formattedValue,
                errorText,
                cellStyle,
                advancedBorderStyle,
                DataGridViewPaintParts.Background | DataGridViewPaintParts.Border);

            // Stays 0 for null or any value that is not a boxed UInt16. Larger values are capped,
            // e.g. 250 draws as 100%.
            UInt16 percentage = 0;

            if (value != null)
            {
                if (value is UInt16)
                    percentage = Math.Min((UInt16)value, (UInt16)100);
            }


            // get bounds of filled-in part of control
            Rectangle barBounds = cellBounds;
            // Shrinking by one pixel keeps the bar off the right and bottom grid lines that the
            // base painted.
            barBounds.Height -= 1;
            barBounds.Width -= 1;

            // Example: a 201-pixel cell gives a 200-pixel bar area, and 37% gives 74.0, rounded to
            // 74 pixels. At 0% the width is 0.
            float width = barBounds.Width * (percentage / 100.0f);
            barBounds.Width = (int)Math.Round(width);

            // resolve text
            string text = string.Format("{0}%", percentage);

            // fill background
            GradientFill.Fill(graphics, barBounds, Color.White, cellStyle.ForeColor, GradientFill.FillDirection.TopToBottom);
            // Because of the cap, any value of 100 or more shows "Complete" when the flag is set,
            // even with ShowPercentage off.
            if (percentage == 100 && this.ShowComplete)
            {
                text = "Complete";
            }


            // draw text
            if (ShowPercentage || (percentage == 100 && this.ShowComplete))
                TextRenderer.DrawText(graphics,
                    text, cellStyle.Font, cellBounds, Color.Black,
                    Color.Transparent, TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
        }
    }

    #endregion
}
