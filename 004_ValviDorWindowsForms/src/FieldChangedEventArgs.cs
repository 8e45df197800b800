using System;

namespace ValviDor.Windows.Forms
{
	/// <summary>
	/// Event data for a field change notification (see <see cref="FieldChangedEventHandler"/>).
	/// </summary>
	public class FieldChangedEventArgs : EventArgs
	{
	}
}
