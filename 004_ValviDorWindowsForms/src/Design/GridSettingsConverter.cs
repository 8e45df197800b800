using System.ComponentModel;

namespace ValviDor.Windows.Forms.Design
{
	/// <summary>
	/// Lets the property grid expand <see cref="VideoOverlay.GridSettings"/> into its values.
	/// </summary>
	public class GridSettingsConverter : ExpandableObjectConverter
	{
	}
}
