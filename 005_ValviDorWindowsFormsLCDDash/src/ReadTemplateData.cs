/*
 * Bundles a Template with an image path and a template file path into one object; the constructor
 * only stores the three given values in its public fields.
 */
#pragma warning disable 1591
namespace ValviDor.Windows.Forms.LCDDash
{
    using System.Windows.Forms;
    using ValviDor.Windows.Forms;


    /// <summary>
    /// Read template data.
    /// </summary>
    class ReadTemplateData
    {
        public string ImagePath;
        public string TemplateFile;
        public Template Template;
        public ReadTemplateData(Template t, string imagePath, string templateFile)
        {
            this.ImagePath = imagePath;
            this.TemplateFile = templateFile;
            this.Template = t;
        }
    }
}
#pragma warning restore 1591
