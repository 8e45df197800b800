using System;
using System.Windows.Forms;

//This namespace encapsulates all classes and structures used for the DataPro solution.
namespace ValviDor.Framework.DataPro
{
	#region Common Enumerations

	/// <summary>
	/// This enumeration is used to specify the locale of an application.
	/// </summary>
	public enum Locale
	{
		UK		= 0,
		EC		= 1,
		US		= 2
	}

	/// <summary>
	/// This enumeration is used to specify the byte format that should be used in a stream of bytes.
	/// </summary>
	public enum ByteFormat : byte 
	{
		/// <summary>
		/// Motorola is big-endian (most significant byte first) and Intel is little-endian. The
		/// values fit in one byte because the enum is declared as byte.
		/// </summary>
		Motorola	= 0,
		Intel		= 1	
	}

	/// <summary>
	/// Used to specify common folders used within a DataPro kit, 
        /// This is a bitmask traditionally but can be iterated through.
	/// </summary>
	[Flags]
	public enum DPFolder : ulong
	{
		AppData = 0x0020,
		/// <summary>
		/// This value contains the AppData bit 0x0020, so Views.HasFlag(AppData) returns true.
		/// </summary>
		Views   = 0x4020
	}
	#endregion
}
