/*
 * Digital display pinned to the channel named LAPT. Channel is overridden as a plain
 * auto-property, read-only in the grid, so the name is stored without DigitalGauge's ChannelList
 * check and is kept even when no such channel is listed. Label and TextColor are hidden, and
 * GetLabelText returns each asset's own text, so no value or units are composed here.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace ValviDor.Windows.Forms.LCDDash
{
    /// <summary>
    /// A specific digital LCD that manages lap timer data
    /// </summary>
    [Serializable]
    public class LapTimeDisplay : DigitalGauge
    {
        public LapTimeDisplay(string ImagePath) : base(ImagePath)
        {
            //internally, we have to hard code the channel
            Channel = "LAPT";
        }

        protected LapTimeDisplay(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        [Category("Appearance"),
        Description("The background color of the lap time display."),
        TypeConverter(typeof(AssetFilenameConverter)),
        Editor(typeof(AssetFilenameColorEditor), typeof(UITypeEditor))]
        public override string BackgroundColor { get; set; }

        [Category("Appearance"),
        Description("The text color of the lap time display."),
        TypeConverter(typeof(ColorListConverter)),
        Editor(typeof(ColorSubsetEditor), typeof(UITypeEditor)), Browsable(false)]
        public override string TextColor { get; set; }

        [Category("Data"),
        Description("The channel connected to this gauge."),
        ReadOnly(true)]
        public override string Channel { get; set; }

        [Category("Appearance"),
        Description("The channel label for this gauge."), Browsable(false)]
        public override string Label { get; set; }

        #region - Paint handlers -

        protected override string GetLabelText(Asset asset)
        {
            // Skips the channel, value and units text that DigitalGauge would build for each
            // asset.
            return asset.Text;
        }

        #endregion

    }
}
