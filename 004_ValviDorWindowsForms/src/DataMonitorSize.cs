#region Using Directives

using System.Drawing.Design;

#endregion

namespace ValviDor.Windows.Forms
{
	/// <summary>
	/// Identifies whether the control is normally maximized or minimized on the form.
	/// </summary>
	public enum DataMonitorSize
	{
		/// <summary>
		/// Maximize is the first value and so the default.
		/// </summary>
		Maximize,
		Normal
	}
}
