/*
 * Implements Modbus RTU framing: a frame is the data bytes followed by two CRC-16 bytes, and
 * validation splits those two off and compares them with a CRC recomputed over the rest.
 */
using System.Collections.Generic;

using Melbeto.Communication.Modbus.Crc;

namespace Melbeto.Communication.Modbus.Protocols
{
	/// <summary>
	/// Modbus Rtu протокол
	/// </summary>
	public sealed class ModbusRtuProtocol : IProtocol
	{
		public int CalcCrc(int[] data)
		{
			return Crc16.Calculate(data);
		}

		public bool CheckAccessory(int[] package)
		{
			// Минимум 3 байта в rtu пакете(адрес, функция, CRC)
			if (package.Length < 3) return false;

			return true;
		}

		public bool CheckCrc(int[] data, int crc)
		{
			int calculatedCrc = CalcCrc(data);
			return crc == calculatedCrc;
		}

		public int[] CreatePackage(int[] data, int crc)
		{
			// The CRC is stored high byte first: for crc 0x1234 the frame ends 0x12, 0x34,
			// matching how IsValid and GetCrc rebuild it.
			List<int> package = new List<int>(data) {(crc >> 8) & 0xFF, crc & 0xFF };
			return package.ToArray();
		}

		public int[] CreatePackage(int[] data)
		{
			int crc = CalcCrc(data);
			return CreatePackage(data, crc);
		}

		public int[] GetData(int[] package)
		{
			// Everything except the final two CRC bytes is data, so the package needs at least two
			// elements to be split here.
			int[] data = new int[package.Length - 2];
			for (int i = 0; i < data.Length; i++)
			{
				data[i] = package[i];
			}

			return data;
		}

		public bool IsValid(int[] package)
		{
			if (!CheckAccessory(package)) return false;

			int[] data = GetData(package);
			int crc = package[package.Length - 2] << 8 | package[package.Length - 1];
			return CheckCrc(data, crc);
		}


		public bool IsErrorPackage(int[] data)
		{
			if (data.Length < 3) return false;
			if ((data[1] & 0x80) != 0) return true;
			return false;
		}

		public int GetErrorCode(int[] data)
		{
			if (IsErrorPackage(data))
			{
				return data[2];
			}
			return -1;
		}

		public int GetCrc(int[] package)
		{
			return package[package.Length - 2] << 8 | package[package.Length - 1];
		}
	}}
