/*
 * A transport that also offers a forced reset through ForceReset.
 */
using Melbeto.Communication.Core;

namespace Melbeto.Communication.Modbus.Transports
{
	public interface ISerialTransport : ITransport
	{
		void ForceReset();
	}
}
