/*
 * Graph plot with a y-axis range. MaxVal and MinVal bound the axis and are printed by the max and
 * min labels, while other labels go through DigitalGauge's text composition. Setting Units to a
 * new value copies the range of the first channel in ChannelList with those units into MaxVal and
 * MinVal. Limits typed in the grid therefore last only until the units change. LineColor and
 * Channel are hidden from the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Drawing;
using ValviDor.Windows.Forms.LCDDash;

namespace ValviDor.Windows.Forms.LCDDash
{
    [Serializable]
    public class GraphCanvas : GraphPlot
    {
        public GraphCanvas(string ImagePath) : base(ImagePath)
        {
            // Repeats the GraphPlot defaults: zero value, red line on a black background.
            Value = 0;
            LineColor = Color.Red;
            BackColor = Color.Black;
        }

        protected GraphCanvas(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

		#region - Display-related properties -

        [Category("Appearance"),
        Description("The line color of the graph plot."),
        TypeConverter(typeof(ColorDialogConverter)),
        Editor(typeof(ColorDialogEditor), typeof(UITypeEditor)),
        DisplayName("Line Color"),
        Browsable(false)]
        public override Color LineColor { get; set; }

        [Category("Y-Axis"),
        DisplayName("Maximum"),
        Description("The maximum value for the graph's y-axis.")]
        public virtual float MaxVal { get; set; }

        [Category("Y-Axis"),
        DisplayName("Minimum"),
        Description("The minimum value for the graph's y-axis.")]
        public virtual float MinVal { get; set; }

        [DisplayName("Units"),
        Description("The units value for the graph's y-axis."),
        Category("Y-Axis"),
        Browsable(true),
        TypeConverter(typeof(UnitsListConverter))]
        public override string Units
        {
            get
            {
                return base.Units;
            }
            set
            {
                //see if the units setting has changed
                bool UnitsChanged = ((String.IsNullOrEmpty(base.Units)) || (!base.Units.Equals(value)));

                base.Units = value;

                Channel ch = ChannelList.Find(item => item.Units.Equals(value));

                //update max/min to default if changing units
                if ((ch != null) & UnitsChanged)
                {
                    // Switching to units whose first channel has a UnitRange of 0 to 150 sets
                    // MaxVal to 150 and MinVal to 0. When no channel has those units, the old
                    // limits stay.
                    MaxVal = ch.UnitRange.Maximum;
                    MinVal = ch.UnitRange.Minimum;
                }
            }
        }

        #endregion

        #region - Data -

        [Category("Data"),
        Description("The channel connected to this gauge."),
        TypeConverter(typeof(ChannelListConverter)),
        Browsable(false)]
        public override string Channel
        {
            // Writes go through the channel-list check in DigitalGauge.
            get
            {
                return base.Channel;
            }
            set
            {
                base.Channel = value;
            }
        }

        #endregion
        
        #region - Paint handlers -

        protected override string GetLabelText(Asset asset)
        {
            if (asset.IsMaxValLabel)
            {
                // Three significant digits, so 1500 prints as 1.5E+03 and 99.5 as 99.5.
                return String.Format("{0:G3}", MaxVal);
            }
            else if (asset.IsMinValLabel)
            {
                return String.Format("{0:G3}", MinVal);
            }
            else
            {
                return base.GetLabelText(asset);
            }
        }

        #endregion

    }
}
