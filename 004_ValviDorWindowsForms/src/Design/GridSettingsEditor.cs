using System.Drawing.Design;

namespace ValviDor.Windows.Forms.Design
{
	/// <summary>
	/// The property grid editor named for <see cref="VideoOverlay.Grid"/>.
	/// </summary>
	public class GridSettingsEditor : UITypeEditor
	{
	}
}
