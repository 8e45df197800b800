#region Using Directives


#endregion

namespace ValviDor.Windows.Forms
{
	/// <summary>
	/// Function prototype for a field change notification.
	/// </summary>
	public delegate void FieldChangedEventHandler(object sender, FieldChangedEventArgs e);
}
