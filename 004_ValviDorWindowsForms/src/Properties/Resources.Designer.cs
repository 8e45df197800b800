namespace ValviDor.Windows.Forms.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// A strongly-typed resource class for looking up the images of Resources.resx (the DataMonitor
    /// size button glyphs, 16x16 placeholders drawn black on 250,250,250).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("ValviDor.Windows.Forms.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap maximize
        {
            get { return (Bitmap)ResourceManager.GetObject("maximize", Culture); }
        }

        internal static Bitmap minimize
        {
            get { return (Bitmap)ResourceManager.GetObject("minimize", Culture); }
        }
    }
}
