/*
 * Holds the descriptive details of one canvas receiver, such as host name, address, version and
 * last-connected time, next to the controller it was created for. It renders them as a bracketed
 * summary string. Callers fill every detail through property setters after construction.
 */
using System;
using System.Text;
using zalbera.controllers.canvas.messaging;
using zalbera.services;

namespace zalbera.controllers.canvas
{
    class ZalbeRaCanvasEndpoint
    {
        /// <summary>
        /// Fixed at construction and handed back unchanged by Service.
        /// </summary>
        readonly ZalbeRaCanvasController _controller;
        string _hostName;
        string _address;
        string _port;
        string _version;

        internal ZalbeRaCanvasEndpoint(ZalbeRaCanvasController controller)
        {
            _controller = controller;

        }
        public ZalbeRaCanvasController Service { get { return _controller; } }

        public string Hostname
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        /// <summary>
        /// Code reads as an empty string no matter what was assigned, so it adds nothing to the
        /// bracketed summary.
        /// </summary>
        public string Code
        {
            get
            {
                return string.Empty;
            }
            set { _version = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        /// <summary>
        /// Reports false for every instance.
        /// </summary>
        public bool IsPersisted { get { return false; } }

        public DateTime LastConnected { get; set; }
        public override string ToString()
        {
            var sb = new StringBuilder().Append("Canvas Receiver ").Append("[");

            // One flag starts false and is passed by reference through each chained Append call,
            // so every call reads and may update the same value.
            var appended = false;
            sb.Append(Hostname, ref appended).
                Append(Address, ref appended).
                Append(Code, ref appended).
                Append(Version, ref appended).
                Append("]");

            return sb.ToString();
        }
    }
}
