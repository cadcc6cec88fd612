/*
 * Keeps the most recently seen conference status: audio and video lists, AV and HID device lists,
 * and a flags object with availability and a UUID. It also checks audio and video formats before
 * they are used. The constructor creates empty collections and then runs ClearAll. ClearAll can be
 * called again later to reset everything in place. InDeviceList reports whether a device matching
 * another device's hash is already recorded.
 */
using System.Collections.Generic;
using Crestron.Zalbera.Common.Impl.Canvas.messaging.data;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Common.Impl.Peripheral.messaging.data;
using Crestron.Zalbera.Common.Interfaces.Peripheral;
using Crestron.Zalbera.Peripheral.AVAdapter.CrestronStreamer;

namespace Crestron.Zalbera.Peripheral.Helpers
{
    internal class LastStatusTracker
    {
        public List<AudioInfo> LastAudioList { get; set; }
        public List<VideoInfo> LastVideoList { get; set; }
        /// <summary>
        /// Devices searched when InDeviceList is called with AVCheck true; LastHIDDevices below is
        /// searched when it is false.
        /// </summary>
        public List<PeripheralConferenceDevice> LastAVDevices { get; set; }
        public List<PeripheralConferenceDevice> LastHIDDevices { get; set; }
        /// <summary>
        /// Flags reset by ClearAll; callers read and write its fields directly.
        /// </summary>
        public LastConferenceState LastState { get; set; }

        public LastStatusTracker()
        {
            LastAudioList = new List<AudioInfo>();
            LastVideoList = new List<VideoInfo>();
            LastAVDevices = new List<PeripheralConferenceDevice>();
            LastHIDDevices = new List<PeripheralConferenceDevice>();
            LastState = new LastConferenceState();
            // The lists are already empty here, so this call mainly puts LastState into its reset
            // values in one shared place.
            ClearAll();
        }

        /// <summary>
        /// Lists are emptied with Clear rather than replaced, so any reference to them held
        /// elsewhere also sees them empty. UUID becomes an empty string, not null, and
        /// WCUnavailableReason becomes the enum's zero value.
        /// </summary>
        public void ClearAll()
        {
            LastAudioList.Clear();
            LastVideoList.Clear();
            LastAVDevices.Clear();
            LastHIDDevices.Clear();
            LastState.HasAudio = false;
            LastState.HasHID = false;
            LastState.HasVideo = false;
            LastState.UUID = string.Empty;
            LastState.WCIsAvailable = false;
            LastState.WCUnavailableReason = default(PeripheralConferenceStatus.PeripheralBlockEnum);
        }

        /// <summary>
        /// Only one list is searched, so a device stored in the HID list is not found by an AV
        /// check, and the reverse.
        /// </summary>
        public bool InDeviceList(bool AVCheck, PeripheralConferenceDevice toFind)
        {
            return AVCheck ? InDeviceListSearch(LastAVDevices, toFind) : InDeviceListSearch(LastHIDDevices, toFind);
        }

        /// <summary>
        /// Checks run in order (null, Channels, Format, SampleRate), and the first failure is
        /// logged and returns false. For example, Channels 2 with an empty Format fails at the
        /// format check, and SampleRate is never examined.
        /// </summary>
        public bool AudioInfoIsOK(PeripheralAudioFormat toCheck)
        {
            Logger2.Conferencing.Info(Tag + "::" + nameof(AudioInfoIsOK), null);

            if (toCheck == null)
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(AudioInfoIsOK), "null AudioInfo");
                return false;
            }

            if (toCheck.Channels <= 0)
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(AudioInfoIsOK), "Channels out of range", nameof(toCheck.Channels),
                    toCheck.Channels);
                return false;
            }

            if (string.IsNullOrEmpty(toCheck.Format))
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(AudioInfoIsOK), "SampleFormat bad");
                return false;
            }

            if (toCheck.SampleRate <= 0)
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(AudioInfoIsOK), "SampleRate out of range",
                    nameof(toCheck.SampleRate), toCheck.SampleRate);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order (null, Fps, Height, Width), and any value of zero or below fails.
        /// For example, 30 fps at 0x720 fails on Height before Width is checked.
        /// </summary>
        public bool VideoInfoIsOK(PeripheralVideoFormat toCheck)
        {
            Logger2.Conferencing.Info(Tag + "::" + nameof(VideoInfoIsOK), null);

            if (toCheck == null)
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(VideoInfoIsOK), "null VideoInfo");
                return false;
            }

            if (toCheck.Fps <= 0)
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(VideoInfoIsOK), "FramesPerSecond out of range",
                    "FramesPerSecond", toCheck.Fps);
                return false;
            }

            if (toCheck.Height <= 0)
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(VideoInfoIsOK), "Height out of range", nameof(toCheck.Height),
                    toCheck.Height);
                return false;
            }

            if (toCheck.Width <= 0)
            {
                Logger2.Conferencing.Error(Tag + "::" + nameof(VideoInfoIsOK), "Width out of range", nameof(toCheck.Width),
                    toCheck.Width);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Equality means equal GenerateHash results, not the same object. The search stops at the
        /// first match, and an empty list returns false without touching toFind.
        /// </summary>
        private bool InDeviceListSearch(List<PeripheralConferenceDevice> toSearch, PeripheralConferenceDevice toFind)
        {
            var isMatched = false;
            if (toSearch.Count == 0) return isMatched;

            foreach (var device in toSearch)
            {
                if (device.GenerateHash() != toFind.GenerateHash()) continue;
                Logger2.Conferencing.Trace(Tag + "::" + nameof(InDeviceListSearch), "dup found", "hash",
                    device.GenerateHash());
                isMatched = true;
                break;
            }

            return isMatched;
        }

        /// <summary>
        /// Prefixes log entries, so AudioInfoIsOK logs under "LastStatusTracker::AudioInfoIsOK".
        /// </summary>
        private static string Tag = nameof(LastStatusTracker);
    }
}
