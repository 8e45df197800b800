using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.Serialization;

namespace ValviDor.Windows.Forms.LCDDash
{
    /// <summary>
    /// This class represents the LCD display itself, which is not a gauge
    /// but rather a resource of the template to provide the backdrop.
    /// </summary>
    [Serializable]
    public class Display : DisplayComponent
    {
        /// <summary>
        /// Backdrop of the template, not a gauge. It is marked so it cannot be selected.
        /// </summary>
        public Display(string ImagePath) : base(ImagePath)
        {
            //not selectable
            IsSelectable = false;
        }

        protected Display(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        
        [Category("Appearance"),
        Description("Backdrop for the display."),
        TypeConverter(typeof(AssetFilenameConverter)),
        Editor(typeof(ImagePickerEditor), typeof(UITypeEditor))]
        public string Backdrop { get; set; }

    }
}
