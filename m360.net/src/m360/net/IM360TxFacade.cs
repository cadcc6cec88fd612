/*
 * Declares the operations for querying a device, connecting to it, starting and stopping video or
 * audio, pausing, and closing, each returning an int result.
 */
using m360.net.messaging;
using m360.net.messaging.data;
using m360.net.messaging.session;
using Newtonsoft.Json.Linq;

namespace m360.net
{
	public interface IM360TxFacade
	{
		int Query (ref M360Tx.DeviceEntry entry);
		int Connect (string address, string passcode, ushort videoSource);
		int StartVideo (string address, string passcode, ushort display);
		int StartAudio (string address, string passcode, string id);
		int Pause ();
		int StopVideo ();
		int StopAudio ();
		int Disconnect ();
		int Close ();
	}
}
