/*
 * Sequential struct and two enums describing a device state change: which action to apply and in
 * what scope.
 */
using System;
using System.Runtime.InteropServices;

namespace Crestron.Zalbera.PeripheralLib
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct PropertyChangeParameters
    {
        public int Size;
        public DiFunction DiFunction;
        public StateChangeAction StateChange;
        public Scopes Scope;
        public int HwProfile;
    }

    internal enum StateChangeAction
    {
        Enable = 1,
        Disable = 2,
        PropChange = 3,
        Start = 4,
        Stop = 5,
    }

    /// <summary>
    /// Each value is a distinct bit, so scopes combine: Global|ConfigSpecific gives 3.
    /// </summary>
    [Flags]
    internal enum Scopes
    {
        Global = 1,
        ConfigSpecific = 2,
        ConfigGeneral = 4,
    }
}
