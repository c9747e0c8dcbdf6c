/*
 * Builds an immutable read-holding-registers request: the constructor assembles the whole RTU
 * frame once with the shared RTU protocol instance, and the getters, ToBytes and ToArray only read
 * the stored values.
 */
using System;
using Melbeto.Communication.Modbus.DataTypes;
using Melbeto.Communication.Modbus.Protocols;

namespace Melbeto.Communication.Modbus.Messages
{
	public sealed class X03RtuRequestMessage : IRtuRequestMessage
	{
		private readonly byte slaveAdrs;
		private readonly Word startAddres;
		private readonly Word quantity;
		private readonly Word crc;
		private readonly int[] package;
		private static readonly ModbusRtuProtocol Protocol = ProtocolConservator.Rtu;

		
		public X03RtuRequestMessage(byte slaveAdrs, Word startAddres, Word quantity)
		{
			this.slaveAdrs = slaveAdrs;
			this.startAddres = startAddres;
			this.quantity = quantity;

			// Frame data order is address, function, then start address and quantity, each high
			// byte first; for start 0x0010 and quantity 2 the data is address, 0x03, 0x00, 0x10,
			// 0x00, 0x02, and the CRC is computed over exactly these six values.
			PairData<byte, byte> startAddrPair = DataConverter.ToBytes(this.startAddres);
			PairData<byte, byte> countPair = DataConverter.ToBytes(this.quantity);
			int[] data = {slaveAdrs, (byte) Function, startAddrPair.Hight, startAddrPair.Low, countPair.Hight, countPair.Low};
			crc = new Word(Protocol.CalcCrc(data));
			package = Protocol.CreatePackage(data, crc);
		}

		public byte[] ToBytes()
		{
			return DataConverter.ToBytesWithCut(package);
		}

		public int[] ToArray()
		{
			// Returns a copy, so callers cannot change the stored frame.
			int[] array = new int[package.Length];
			package.CopyTo(array, 0);
			return array;
		}

		public byte Address { get { return slaveAdrs; } }

		public Word Crc { get { return crc; } }

		public Functions Function { get { return Functions.X03ReadHoldingRegisters; } }

		public Word StartingAddress { get { return startAddres; } }

		public Word OuantityOfRegisters { get { return quantity; } }
	}
}
