/*
 * Modbus function codes whose byte values go into the function field of a frame.
 */
namespace Melbeto.Communication.Modbus.Messages
{
	public enum Functions : byte
	{
		X01ReadCoils = 0x01,
		X02ReadDiscreteInputs = 0x02,
		X03ReadHoldingRegisters = 0x03,
		X04ReadInputRegisters = 0x04,
		X10WriteMultipleRegisters = 0x10,
		X14ReadFileRecord = 0x14
	}
}
