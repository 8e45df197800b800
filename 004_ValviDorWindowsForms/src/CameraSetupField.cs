#region Using Directives


#endregion

namespace ValviDor.Windows.Forms
{
	/// <summary>
	/// Defines the various fields that can be modified for each camera.
	/// </summary>
	public enum CameraSetupField
	{
		/// <summary>
		/// Each value names one field of a camera's setup.
		/// </summary>
		Enable,
		Priority,
		Coordinates,
		Mirror,
		Border
	}
}
