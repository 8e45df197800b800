/*
 * Bar gauge whose Channel is a plain auto-property shown read-only in the grid. After the base
 * stores a new channel list it calls SetDialface, so that step runs against the list just set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using ValviDor.Windows.Forms.LCDDash;

namespace ValviDor.Windows.Forms.LCDDash
{
    [Serializable]
    public class SpecificBarGauge : BarGauge
    {
        public SpecificBarGauge(string ImagePath) : base(ImagePath)
        {
            Value = 0;
        }

        protected SpecificBarGauge(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [Category("Data"),
        Description("The channel connected to this gauge."),
        ReadOnly(true),
        TypeConverter(typeof(ChannelListConverter))]
        public override string Channel { get; set; }

        public override void SetChannelList(List<Channel> clist)
        {
            base.SetChannelList(clist);
            base.SetDialface();
        }
    }
}
