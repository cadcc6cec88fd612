/*
 * Wraps a receiver record returned by the MirrorOp library in the program's receiver-endpoint
 * interface. The constructor turns the receiver's vendor and product codes into display strings
 * once. The other properties either read through to the wrapped record or return constants, and
 * three capability flags turn false for one product code. ToString joins these values into a
 * one-line bracketed summary for logging.
 */
using System;
using System.Linq;
using System.Text;

using Crestron.Zalbera.Presentation.Core.Interfaces;
using Crestron.Zalbera.Presentation.Core.Utilities;
using MirrorOp.Managed;

namespace Crestron.Zalbera.Quasavia
{
    public partial class QuasaviaZalbeRaSender : Crestron.Zalbera.Sender.ZalbeRaSender
    {
        private class QuasaviaZalbeRaReceiverEndpoint : IZalbeRaReceiverEndpoint
        {
            private readonly QuasaviaZalbeRaSender _service;
            private readonly ReceiverEndpoint _receiver;

            private readonly string _vendor;
            private readonly string _product;

            /// <summary>
            /// Both switches run only here, so Vendor and Product are fixed for the life of the
            /// wrapper even if the library record changes later.
            /// </summary>
            internal QuasaviaZalbeRaReceiverEndpoint(QuasaviaZalbeRaSender service, ReceiverEndpoint receiver)
            {
                _service  = service;
                _receiver = receiver;

                // The two listed vendor codes take the library's own manufacturer name. Any other
                // code, including an unrecognised one, gets the fixed vendor string.
                switch (receiver.VendorId)
                {
                    case VendorIdCode.MirroropEssos1:
                    case VendorIdCode.MirroropEssos2:
                        _vendor = _service.Library.Manufacturer;
                        break;
                    default:
                        _vendor = "Crestron Electronics, Inc.";
                        break;
                }

                // Both user-defined codes share one model string. Any product code not listed
                // yields string.Empty rather than null.
                switch (receiver.ProductId)
                {
                    case ProductIdCode.MirroropUserDefined1:
                    case ProductIdCode.MirroropUserDefined2:
                        _product = "AM-100";
                        break;
                    case ProductIdCode.MirroropAm101:
                        _product = "AM-101";
                        break;
                    case ProductIdCode.MirroropC100S:
                        _product = "Crestron Mercury™ CCS-UC";
                        break;
                    case ProductIdCode.MirroropUserInput:
                        _product = "User Entered";
                        break;
                    default:
                        _product = string.Empty;
                        break;
                }
            }

            public IZalbeRaSender   Service             { get { return _service; } }
            public string            Vendor              { get { return _vendor; } }
            public string            Product             { get { return _product; } }
            /// <summary>
            /// Version, Hostname, Address and IsLoginRequired are read from the wrapped receiver on
            /// every call, not copied at construction.
            /// </summary>
            public string            Version             { get { return _receiver.Version; } }
            public string            Hostname            { get { return _receiver.Hostname; } }
            public string            Address             { get { return _receiver.Address; } }
            /// <summary>
            /// No code is taken from the receiver record, so this is empty for every endpoint.
            /// </summary>
            public string            Code                { get { return string.Empty; } }
            public bool              IsLoginRequired     { get { return _receiver.IsLoginRequired; } }
            /// <summary>
            /// Reported as discovered even when the wrapper comes from a query by address rather
            /// than from discovery.
            /// </summary>
            public bool              IsDiscovered        { get { return true; } }
            /// <summary>
            /// Volume, quad layout and remote view are false only for the MirroropC100S product
            /// code. LoginTask copies these flags into the sender's state after a successful login.
            /// </summary>
            public bool              IsAudioVolumeSupported{ get { return _receiver.ProductId != ProductIdCode.MirroropC100S; } }
            public bool              IsRemoteAudioMuteSupported{ get { return false; } }
            public bool              IsQuadLayoutSupported{ get { return _receiver.ProductId != ProductIdCode.MirroropC100S; } }
            public bool              IsRemoteViewSupported{ get { return _receiver.ProductId != ProductIdCode.MirroropC100S; } }
            public bool              IsProjectionLocked  { get { return false; } }
            public bool              IsCanvasSupported   { get { return false; } }
            public bool              IsWirelessConferencingSupported { get { return false; } }
            public bool              IsAutoPresentDisabled{ get { return false; } }

            public bool              IsPersisted         { get { return false; } }
            /// <summary>
            /// Defaults to DateTime.MinValue until a caller sets it, which ToString treats as not
            /// set.
            /// </summary>
            public DateTime          LastConnected       { get; set; }

            /// <summary>
            /// Builds "Endpoint.&lt;technology&gt;[...]" by appending each field in a fixed order.
            /// A single space flag is passed by reference through every Append call. Flags are
            /// passed as a label or as string.Empty.
            /// </summary>
            public override string ToString()
            {
                var text  = new StringBuilder();
                var space = false;

                text.AppendFormat("Endpoint.{0}", _service.Library.Technology)
                    .Append("[")
                    .Append(Hostname, ref space)
                    .Append(Address, ref space)
                    .Append(Code, ref space)
                    .Append(Vendor, ref space)
                    .Append(Product, ref space)
                    .Append(Version, ref space)
                    .Append(IsLoginRequired ? "login-required" : string.Empty, ref space)
                    .Append(IsDiscovered ? "discovered" : string.Empty, ref space)
                    .Append(IsAudioVolumeSupported ? "volume-supported" : string.Empty, ref space)
                    .Append(IsQuadLayoutSupported ? "quad-view-supported" : string.Empty, ref space)
                    .Append(LastConnected > DateTime.Today.AddYears(-40) ? LastConnected.ToString("s") : string.Empty, ref space)
                    .Append("]");

                return text.ToString();
            }
        }
    }
}
