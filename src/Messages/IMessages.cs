using Melbeto.Communication.Modbus.DataTypes;

namespace Melbeto.Communication.Modbus.Messages
{
	public interface IMessage
	{
		byte[] ToBytes();
		int[] ToArray();
	}

	/// <summary>
	/// Members shared by binary-framed messages: device address, checksum and function code.
	/// </summary>
	public interface IRtuMessage : IMessage
	{
		byte Address { get; }
		Word Crc { get; }
		Functions Function { get; }
	}

	/// <summary>
	/// A binary-framed request sent to a device.
	/// </summary>
	public interface IRtuRequestMessage : IRtuMessage
	{
	}

	/// <summary>
	/// A binary-framed response received from a device.
	/// </summary>
	public interface IRtuResponseMessage : IRtuMessage
	{
	}
}
