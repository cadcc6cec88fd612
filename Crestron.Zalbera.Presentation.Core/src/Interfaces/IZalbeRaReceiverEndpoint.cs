/*
 * Describes one receiver: who makes it, where it is on the network, whether login is required and
 * which features it supports, plus the IZalbeRaSender serving it. LastConnected is its only
 * settable member. The AM22 variant adds the list it belongs to and whether it is recent or a
 * favorite.
 */
using Crestron.Zalbera.Presentation.Core.Enums;
using System;

namespace Crestron.Zalbera.Presentation.Core.Interfaces
{
    public interface IZalbeRaReceiverEndpoint
    {
        IZalbeRaSender Service { get; }

        string Vendor { get; }
        string Product { get; }
        string Version { get; }

        string Hostname { get; }
        string Address { get; }

        string Code { get; }
        bool IsLoginRequired { get; }
        bool IsDiscovered { get; }
        bool IsAudioVolumeSupported { get; }
        bool IsRemoteAudioMuteSupported { get; }
        bool IsQuadLayoutSupported { get; }
        bool IsRemoteViewSupported { get; }
        bool IsProjectionLocked { get; }

        bool IsCanvasSupported { get; }

        bool IsWirelessConferencingSupported { get; }

        bool IsAutoPresentDisabled { get; }

        bool IsPersisted { get; }

        DateTime LastConnected { get; set; }
    }

    public interface IZalbeRaReceiverEndpoint_AM22 : IZalbeRaReceiverEndpoint
    {
        ConnectionState.CSRBStates ListType { get; }

        bool IsRecent { get; }

        bool IsFavorite { get; }
    }
}
