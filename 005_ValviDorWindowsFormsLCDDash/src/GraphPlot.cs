/*
 * Graph component built on DigitalGauge, so it keeps the channel-list check and label composition
 * while adding a line color and a background color, red on black by default. Label is shown in the
 * grid as Title. Because DigitalGauge puts a non-empty Label in place of the channel name on
 * channel labels, the title appears there. BackgroundColor, Visible and PlotNumber are hidden from
 * the grid.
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
    public class GraphPlot: DigitalGauge
    {
        public GraphPlot(string ImagePath) : base(ImagePath)
        {
            Value = 0;
            LineColor = Color.Red;
            BackColor = Color.Black;
        }

        protected GraphPlot(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #region - Display-related properties -

        [Category("Appearance"), DisplayName("Background Color"),
        Description("The background color of the gauge."),
        TypeConverter(typeof(AssetFilenameConverter)),
        Editor(typeof(AssetFilenameColorEditor), typeof(UITypeEditor)),
        Browsable(false)
        ]
        public override string BackgroundColor { get; set; }

        [Category("Appearance"),
        DisplayName("Title"),
        Description("The title for this graph plot.")]
        public override string Label { get; set; }

        /// <summary>
        /// Declared as an auto-property, so a GraphPlot keeps its own visibility value and the base
        /// getter and setter do not run for it.
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Browsable(false),
        Description("Determines whether the component is visible or hidden.")]
        public override bool Visible
        {
            get;
            set;
        }

        [Category("Appearance"),
        Description("The line color of the graph plot."),
        TypeConverter(typeof(ColorDialogConverter)),
        Editor(typeof(ColorDialogEditor), typeof(UITypeEditor)),
        DisplayName("Line Color")]
        public virtual Color LineColor { get; set; }

        [Category("Appearance"),
        Description("The background color of the graph plot."),
        TypeConverter(typeof(ColorDialogConverter)),
        Editor(typeof(ColorDialogEditor), typeof(UITypeEditor)),
        DisplayName("BackColor")]
        public virtual Color BackColor { get; set; }

        #endregion

        #region - Plotting -

        [Browsable(false)]
        public int PlotNumber { get; set; }

        #endregion
    }
}
