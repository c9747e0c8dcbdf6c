/*
 * Callbacks that receive raw bytes when data is sent, received or kicked, plus a package-received
 * event delegate.
 */
namespace Melbeto.Communication.Modbus.Transports
{
	public delegate void PackageReceivedEventHandler(object sender, PackageRecievedEventArgs args);

	public interface ITrafficObserver
	{
		void OnSent(byte[] data);

		void OnReceived(byte[] data);

		void OnKicked(byte[] data);
	}
}
