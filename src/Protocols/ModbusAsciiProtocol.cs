/*
 * Implements Modbus ASCII framing: the data plus its LRC byte are turned into tetrad codes and
 * wrapped between a start marker and two end markers. Received frames are unwrapped in reverse,
 * and the last decoded byte is taken as the LRC. GetData, IsValid and GetCrc each repeat the
 * unwrapping themselves, so none depends on another having run first.
 */
using System;
using System.Collections.Generic;
using Melbeto.Communication.Core;
using Melbeto.Communication.Modbus.Crc;
using Melbeto.Communication.Modbus.DataTypes;

namespace Melbeto.Communication.Modbus.Protocols
{
	public sealed class ModbusAsciiProtocol : IProtocol
	{
		public const int HighEndMarker = 0x0d;
		public const int LowEndMarker = 0x0a;
		public const int StartMarker = 0x3a;

		public int CalcCrc(int[] data)
		{
			return LrcCrc.Calculate(data);
		}

		public bool CheckAccessory(int[] package)
		{
			// Минимум 5 байт должно быть в пакете
			if (package.Length < 1 + 4) return false;
			// первый байт должен сравнивать с 0x3a
			if (package[0] != StartMarker) return false;
			// Последний 2 байта пакета должны сравнивать с 0x0d 0x0a
			if (package[package.Length - 2] != HighEndMarker) return false;
			if (package[package.Length - 1] != LowEndMarker) return false;
			return true;
		}

		public bool CheckCrc(int[] data, int crc)
		{
			int calculatedCrc = CalcCrc(data);
			return crc == calculatedCrc;
		}

		public int[] CreatePackage(int[] data, int crc)
		{
			// The LRC is appended as one more byte after the data, so it is encoded and later
			// decoded like any data byte.
			List<int> dataList = new List<int>(data) { crc };
			List<int> package = new List<int>(DataConverter.FromDataBytesToTetradCodes(dataList, DataConverter.ByteToAsciiChar));
			package.Insert(0, StartMarker);
			package.Add(HighEndMarker);
			package.Add(LowEndMarker);
			return package.ToArray();
		}

		public int[] CreatePackage(int[] data)
		{
			int crc = CalcCrc(data);
			return CreatePackage(data, crc);
		}

		public int[] GetData(int[] package)
		{
			List<int> tetradByte = new List<int>();
			// Skips the start marker and the two end markers; a frame of three elements or fewer
			// gives an empty list here.
			for (int i = 1; i < package.Length - 2; i++)
			{
				tetradByte.Add(package[i]);
			}
			IList<int> dataList = DataConverter.FromTetradCodesToDataBytes(tetradByte, DataConverter.AsciiCharToByte);
			List<int> data = new List<int>();
			if (dataList.Count < 1) return new int[0];
			// Drops the last decoded byte, which is the LRC; an empty decoding yields an empty
			// array instead of an error.
			for (int i = 0; i < dataList.Count - 1; i++)
			{
				data.Add(dataList[i]);
			}
			return data.ToArray();
		}

		public bool IsValid(int[] package)
		{
			if (!CheckAccessory(package)) return false;

			List<int> tetradByte = new List<int>();
			for (int i = 1; i < package.Length - 2; i++)
			{
				tetradByte.Add(package[i]);
			}
			IList<int> dataList = DataConverter.FromTetradCodesToDataBytes(tetradByte, DataConverter.AsciiCharToByte);
			List<int> data = new List<int>();
			if (dataList.Count < 1) return false;
			for (int i = 0; i < dataList.Count - 1; i++)
			{
				data.Add(dataList[i]);
			}
			// The last decoded byte is the received LRC, compared with one recomputed over the
			// bytes before it.
			int crc = dataList[dataList.Count - 1];
			return CheckCrc(data.ToArray(), crc);
		}

		public bool IsErrorPackage(int[] data)
		{
			if (data.Length < 3) return false;
			// data[1] is the function byte; a set high bit marks an exception reply, for example
			// 0x83 for function 0x03, and data[2] then holds the exception code.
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
			List<int> tetradByte = new List<int>();
			for (int i = 1; i < package.Length - 2; i++)
			{
				tetradByte.Add(package[i]);
			}
			IList<int> dataList = DataConverter.FromTetradCodesToDataBytes(tetradByte, DataConverter.AsciiCharToByte);
			if(dataList.Count < 1) throw new MessageIsWrongException("Ascii modbus package is wrong, package length is 0");
			
			return dataList[dataList.Count - 1];
		}
	}
}
