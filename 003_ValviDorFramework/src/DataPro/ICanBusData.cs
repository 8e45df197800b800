// Title: ICanBusData.cs

namespace ValviDor.Framework.DataPro
{
	/// <summary>
	/// This interface is used to support the transferring of Can Bus information
	/// between GUI Kits, through the Channelling system.
	/// </summary>
	public interface ICanBusData
	{
		// 'StartBit'
		byte StartBit { get; set; }
		// 'BitCount'
		byte BitCount { get; set; }

		// 'GetByteMap'
		ulong DataBitMap { get;}
	}
}
