/*
 * Digital gauge whose Channel is a plain auto-property, read-only in the grid, so assignments skip
 * DigitalGauge's ChannelList check and its ChName field.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace ValviDor.Windows.Forms.LCDDash
{
    [Serializable]
    public class SpecificDigitalGauge : DigitalGauge
    {
        public SpecificDigitalGauge(string ImagePath) : base(ImagePath)
        {
            Value = 0;
        }

        protected SpecificDigitalGauge(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [Category("Data"),
        Description("The channel connected to this gauge."),
        ReadOnly(true),
        TypeConverter(typeof(ChannelListConverter))]
        public override string Channel { get; set; }
    }
}
