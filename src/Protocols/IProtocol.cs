/*
 * Contract shared by the RTU and ASCII framings: build a frame from data bytes, check and split
 * received frames, and read exception codes.
 */
namespace Melbeto.Communication.Modbus.Protocols
{
	public interface IProtocol
	{
		int CalcCrc(int[] data);
		bool CheckAccessory(int[] package);
		bool CheckCrc(int[] data, int crc);
		int[] CreatePackage(int[] data, int crc);
		int[] CreatePackage(int[] data);
		int[] GetData(int[] package);
		bool IsValid(int[] package);
		bool IsErrorPackage(int[] data);
		int GetErrorCode(int[] data);
		int GetCrc(int[] package);
	}
}
