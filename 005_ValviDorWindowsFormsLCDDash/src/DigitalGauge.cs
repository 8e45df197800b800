/*
 * Shows one channel's value as text on the LCD and exposes its settings to a PropertyGrid through
 * the attributes on each property. SetChannelList fills ChannelList, narrowed by AllowableUnits
 * when that is set. The Channel setter then accepts only names found in that list, so the list
 * must be filled before a channel is assigned. At paint time GetLabelText builds each text asset
 * from the channel name or Label, the formatted Value and the channel's units. GetTextColor maps
 * the chosen TextColor through OptionList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Drawing;
using ValviDor.Windows.Forms.LCDDash;

namespace ValviDor.Windows.Forms.LCDDash
{
    [Serializable]
    [DefaultProperty("Channel")]
    public class DigitalGauge: DisplayComponent, IGauge
    {
        /// <summary>
        /// Backing field for Channel: null until first set, then either a name found in ChannelList
        /// or the empty string. Subclasses that override Channel with an auto-property, such as
        /// SpecificDigitalGauge, leave this field untouched.
        /// </summary>
        protected string ChName;

        public DigitalGauge(string ImagePath) : base(ImagePath)
        {
            Value = 0;
        }

        protected DigitalGauge(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #region - Properties -

        [Category("Appearance"), DisplayName("Background Color"),
        Description("The background color of the gauge."),
        TypeConverter(typeof(AssetFilenameConverter)),
        Editor(typeof(AssetFilenameColorEditor), typeof(UITypeEditor))
        ]
        public virtual string BackgroundColor { get; set; }

        [Category("Appearance"), DisplayName("Text Color"),
        Description("The text color of the digital value."),
        TypeConverter(typeof(ColorListConverter)),
        Editor(typeof(ColorSubsetEditor), typeof(UITypeEditor))
        ]
        public virtual string TextColor { get; set; }


        [Category("Appearance"), DisplayName("Bezel Style"),
        Description("The bezel style for the gauge."),
        Editor(typeof(ImagePickerEditor), typeof(UITypeEditor)),
        TypeConverter(typeof(AssetFilenameConverter)), Browsable(false)]
        public string BezelStyle { get; set; }

        [Category("Data"),
        Description("The channel connected to this gauge."),
        TypeConverter(typeof(ChannelListConverter))]
        public virtual string Channel
        {
            get
            {
                return ChName;
            }
            // A non-empty name that is not in ChannelList is ignored, so the previous channel
            // stays. Matching uses string Equals, so case must agree.
            set
            {
                //see if this is in the channel list!
                if (ChannelList.Find(item => item.Name.Equals(value)) != null)
                {
                    ChName = value;
                }
                else if (String.IsNullOrEmpty(value))
                {
                    ChName = String.Empty;
                }
            }
        }

        [Category("Appearance"),
        Description("The input value of this gauge."),
        Browsable(false)]
        public virtual float Value { get; set; }

        [Category("Appearance"),
        Description("The channel label for this gauge.")]
        public virtual string Label { get; set; }

        [Category("Appearance"),
        Description("The engineering units of this gauge."), 
        Browsable(false)]
        public virtual string Units { get; set; }

        #endregion

        #region - Paint handlers -

        protected override string GetLabelText(Asset asset)
        {
            string s = asset.Text;
            if (asset.IsLabel)
            {
                // Null when no channel is set or the name is not in ChannelList; the value and
                // unit branches below then fall back to plain formatting and no units.
                Channel ch = ChannelList.Find(item => item.Name.Equals(this.Channel));
                if ((asset.IsChannelLabel) && (!String.IsNullOrEmpty(this.Channel)))
                {
                    s = this.Channel;
                    //does the gauge provide a channel label?
                    if (!String.IsNullOrEmpty(Label))
                    {
                        s = Label;           //replace entirely!
                    }
                }
                
                if (asset.IsValueLabel)
                {
                    // Adds a space only when channel text was written first, so a value-only asset
                    // has no leading space.
                    s += (String.IsNullOrEmpty(s) ? "" : " ");

                    if (ch != null)

                    // special formatting for lap time, display in M:SS.CC
                        if (ch.Units == "LPT")
                        {
                            // This placeholder is written regardless of Value.
                            s += "0:00.00";
                        }
                        else
                        {
                            // Decimal places come from the channel's Factor. For 0.01, |log10| is
                            // 2, and adding 0.5 then truncating gives 2, so the format becomes
                            // {0:F2} and 3.5 shows as 3.50. Factors of 0.1 and 10 both give one
                            // place, and 1 gives none.
                            int ScaleFactor = (int)(Math.Abs(Math.Log10(ch.Factor)) + 0.5);
                            string format = string.Format("{{0:F{0}}}", ScaleFactor);
                            s += String.Format(format, Value);
                        }

                    else
                    {
                        // Without a channel, three significant digits are used: 123.456 becomes
                        // 123 and 1234.5 becomes 1.23E+03.
                        s += String.Format("{0:G3}", Value);
                    }
                }
                if (asset.IsUnitLabel)
                {
                    string units = string.Empty;
                    if (ch != null)
                    {
                        units = ch.Units;
                    }
                    string degreeSign = string.Empty;
                    // Only F and C get a degree sign, placed directly before the units, so a value
                    // label "72" followed by units F reads "72 °F".
                    if ((units == "F") || (units == "C")) degreeSign = "°";

                    //special case, we have to fake "LPT" as no units
                    if (units == "LPT") units = string.Empty;

                    s += (String.IsNullOrEmpty(s) ? "" : " ") + degreeSign + units;
                }
            }
            return s;
        }

        /// <summary>
        /// Falls back to the base with def when OptionList has no TextColor entry, TextColor is
        /// empty, the name is not in that entry's AssetList, or the matched option's Color is
        /// empty.
        /// </summary>
        protected override Color GetTextColor(Color def)
        {
            AssetOptions textColorOptions = null;

            if (OptionList.TryGetValue("TextColor", out textColorOptions))
            {
                AssetOption option = null;
                //only try to match when a text color is specified
                if ((!String.IsNullOrEmpty(TextColor)) && (textColorOptions.AssetList.TryGetValue(TextColor, out option)))
                {
                    if (!option.Color.IsEmpty)
                    {
                        //found color!
                        return option.Color;
                    }
                }
            }
            return base.GetTextColor(def);
        }

        #endregion

        /// <summary>
        /// populate the channel list, but filter by allowable units
        /// </summary>
        /// <param name="clist">channel list</param>
        public override void SetChannelList(List<Channel> clist)
        {
            // Without AllowableUnits the whole list goes to the base implementation.
            if (string.IsNullOrEmpty(AllowableUnits))
            {
                base.SetChannelList(clist);
            }
            else
            {
                // Semicolon, comma, space and colon all separate entries, so "F;C" and "F, C" both
                // allow F and C. Units are then matched ignoring case.
                string[] allowedUnits = AllowableUnits.Split(';', ',', ' ', ':');

                // only do gauges whose AllowableList contains their units
                foreach (Channel item in clist)
                {
                    if (allowedUnits.Contains(item.Units, StringComparer.InvariantCultureIgnoreCase))
                    {
                        // Matching channels are appended to ChannelList as it stands; this branch
                        // does not clear it first.
                        ChannelList.Add(item);
                    }
                }
            }
        }
    }
}
