#region Using Directives


#endregion

namespace ValviDor.Windows.Forms
{
	/// <summary>
	/// Defines the input properties and expected outputs of a type being sent to a DataMonitor.
	/// </summary>
	public interface IMonitorObject
	{
		/// <summary>
		/// Returns an indication that the value passed in the FormatString call should be processed.
		/// </summary>
		bool Valid {get; set;}

		/// <summary>
		/// Called by the DataMonitor with (presumably from OnPropertyValueQueryRequested) context information.
		/// Expected back from this call are any modifications to arguments to the DataMonitor or the final string
		/// expected on the screen.
		/// </summary>
		/// <param name="Name">Requested property name from the DataMonitor</param>
		/// <param name="FmtFlags">Argument (flag) values from the DataMonitor argument set for this property</param>
		/// <param name="value">Value to modify to affect the final value displayed</param>
		void FormatString(
						  string Name,
						  uint FmtFlags,
						  ref object value
						  );

		/// <summary>
		/// Asks the object if the named property is not valid and should not show up in the list.
		/// This will be called when adding properties to the DataMonitor.
		/// </summary>
		/// <param name="Name">Property name to check against the list.</param>
		/// <returns><b>true</b> if the named property should be skipped</returns>
		bool IsHidden(string Name);
	}
}
