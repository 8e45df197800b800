/*
 * X-Y plot component with two channels, a cursor image and an update rate. Setting CursorColor to
 * a non-empty asset name opens that image through GetFile only to record its size in CursorSize,
 * then disposes it.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;

namespace ValviDor.Windows.Forms.LCDDash
{
    [Serializable]
    public class Plot : DisplayComponent
    {
        public Plot(string ImagePath) : base(ImagePath)
        {
            //nothing to do...
        }

        protected Plot(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        [Browsable(false)]
        public int PlotNumber { get; set; }

        /// <summary>
        /// Stored as a byte, so rates run from 0 to 255.
        /// </summary>
        [Category("Behavior"),
        Description("Cursor update rate in Hz.")]
        public byte Rate { get; set; }

        [Browsable(false)]
        public Size CursorSize { get; set; }

        [Category("Data"),
        Description("The X axis channel."),
        TypeConverter(typeof(ChannelListConverter)),
        ReadOnly(false)]
        public string ChannelX { get; set; }

        [Category("Data"),
        Description("The Y axis channel."),
        TypeConverter(typeof(ChannelListConverter)),
        ReadOnly(false)]
        public string ChannelY { get; set; }

        private string _cursor;
        [Category("Appearance"),
        Description("The cursor color of this plot."),
        TypeConverter(typeof(AssetFilenameConverter)),
        Editor(typeof(ImagePickerEditor), typeof(UITypeEditor))]
        public virtual string CursorColor
        {
            get
            {
                return _cursor;
            }
            set
            {
                // The name is stored before the image is opened. If loading throws, CursorColor
                // already holds the new name while CursorSize keeps its old value. An empty or
                // null name leaves CursorSize unchanged.
                _cursor = value;
                if (!String.IsNullOrEmpty(value))
                {
                    using (Image img = Image.FromFile(GetFile(value)))
                    {
                        CursorSize = img.Size;
                    }
                }
            }
        }

        [Category("Appearance"),
        Description("The axes color of the plot."),
        TypeConverter(typeof(AssetFilenameConverter)),
        Editor(typeof(ImagePickerEditor), typeof(UITypeEditor))]
        public virtual string AxesColor { get; set; }
    }
}
