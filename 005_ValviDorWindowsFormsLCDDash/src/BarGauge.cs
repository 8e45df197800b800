using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace ValviDor.Windows.Forms.LCDDash
{
    /// <summary>
    /// Serialization also relies on the protected constructor below, which the formatter calls to
    /// rebuild the gauge from stored data.
    /// </summary>
    [Serializable()]
    public class BarGauge : Gauge
    {
        public BarGauge(string ImagePath) : 
            base(ImagePath)
        {
            //start at the beginning
            Value = 0.0f;
        }

        #region ISerializable implementation

        protected BarGauge(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        //these are not browsable
        [Browsable(false)]
        public override string ArtworkColor
        {
            // Browsable(false) only hides this from the designer's property grid; it can still be
            // set in code.
            get;
            set;
        }

        [Browsable(false)]
        public override string PointerColor
        {
            get;
            set;
        }

        /// <summary>
        /// Holds an asset file name chosen with the image picker, not a Color value.
        /// </summary>
        [Description("The bar color of this gauge.")]
        [Category("Appearance")]
        [TypeConverter(typeof(AssetFilenameConverter))]
        [Editor(typeof(ImagePickerEditor), typeof(UITypeEditor))]
        [DisplayName("Bar Color")]
        public virtual string BarColor
        {
            get;
            set;
        }

        /// <summary>
        /// The text color of the digital display.
        /// </summary>
        [Description("The text color of the digital value.")]
        [Category("Appearance")]
        [Browsable(true)]
        [TypeConverter(typeof(ColorListConverter))]
        [Editor(typeof(ColorSubsetEditor), typeof(UITypeEditor))]
        [DisplayName("Text Color")]
        public override string TextColor
        {
            get;
            set;
        }

        [Browsable(false)]
        public int BarExtent
        {
            get;
            set;
        }

        [Browsable(false)]
        public BarType BarType
        {
            get;
            set;
        }

        /// <summary>
        /// Required override for specifying the default display text color for this gauge.
        /// </summary>
        /// <returns>white</returns>
        protected override Color GetDefaultTextColor()
        {
            return Color.White;
        }

        /// <summary>
        /// Function that draws this gauge when something needs to be drawn
        /// by the main control.
        /// </summary>
        /// <param name="rc">The rectangle of this gauge.</param>
        /// <param name="g">The graphics context.</param>
        protected override void DrawFunction(Asset asset, Rectangle rc, Graphics g)
        {
            //if this is the range marker
            if (asset.PropertyName.Equals("RangeMarker") && RMarker.Visible)
            {
                //get the start and end spots for the range marker
                var startValue = Convert.ToInt32(GetRotationAngle(RMarker.Range.Minimum));
                // The angle result is used directly as a pixel offset from rc.X. rc is a copy of
                // the caller's rectangle, so moving it here changes nothing outside this method.
                // Each line is 3 px wide and starts one pixel left of its offset, which centres it
                // on the offset. With rc.X at 100 and an offset of 40, the line covers x 139 to
                // 141 at the full gauge height.
                var endValue = Convert.ToInt32(GetRotationAngle(RMarker.Range.Maximum));

                //create a brush
                using (var brush = new SolidBrush(RMarker.Color))
                {
                    //remember the original position
                    var tempX = rc.X;

                    //shift over first to draw the first
                    rc.X += startValue - 1;
                    //set to 3 px for line width
                    rc.Width = 3;
                    //draw first
                    g.FillRectangle(brush, rc);
                    //now place the second one
                    rc.X = tempX + endValue - 1;
                    //draw last 
                    g.FillRectangle(brush, rc);
                }
            }
            else
                //otherwise treat this like all other assets
                base.DrawFunction(asset, rc, g);
        }
    }
}
