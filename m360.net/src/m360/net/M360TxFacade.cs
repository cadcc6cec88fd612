/*
 * Exposes the static M360Tx calls through virtual instance methods that implement IM360TxFacade,
 * so callers can depend on the interface and subclasses can override single calls. Each method
 * passes its arguments straight through and returns M360Tx's integer result unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace m360.net
{
	[SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Use API")]
	public class M360TxFacade : IM360TxFacade
	{
		/// <summary>
		/// Passing entry by ref means whatever M360Tx.Query assigns to it reaches the caller's
		/// variable.
		/// </summary>
		public virtual int Query(ref M360Tx.DeviceEntry entry)
		{
			return M360Tx.Query(ref entry);
		}

		public virtual int Connect(string address, string passcode, ushort videoSource)
		{
			return M360Tx.Connect(address, passcode, videoSource);
		}

		public virtual int StartVideo(string address, string passcode, ushort display)
		{
			return M360Tx.StartVideo(address, passcode, display);
		}

		public virtual int StartAudio(string address, string passcode, string id)
		{
			return M360Tx.StartAudio(address, passcode, id);
		}

		public virtual int Pause()
		{
			return M360Tx.Pause();
		}

		public virtual int StopVideo()
		{
			return M360Tx.StopVideo();
		}

		public virtual int StopAudio()
		{
			return M360Tx.StopAudio();
		}

		public virtual int Disconnect()
		{
			return M360Tx.Disconnect();
		}

		public virtual int Close()
		{
			return M360Tx.Close();
		}
	}
}
