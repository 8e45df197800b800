namespace ValviDor.Framework.DataPro
{
	/// <summary>
	/// A delegate used to callback to an external API, say a scripting environment, to get variable values
	/// to use in channel calculations.
	/// </summary>
	public delegate bool GetVariable(string name, out int value);

	/// <summary>
	/// Since many classes extend the channel item, or can be attached to a channel, they need a unique id.
	/// </summary>
	public interface IChannelItem
	{
		// 'UniqueID'
		int UniqueID { get; set; }
	}
}
