using Crestron.Zalbera.Presentation.Core.Utilities;

namespace Crestron.Zalbera.Canvas
{
    using System;

    /// <summary>
    /// Represents the endpoint that XPIM 2100+ devices will connect to as a Canvas client.
    /// </summary>
    internal class ZalbeRaCanvasEndpoint
    {
        /// <summary>
        /// Reference to the parent controller.
        /// </summary>
        private readonly ZalbeRaCanvasController _controller;

        /// <summary>
        /// Stores the hostname of the endpoint.
        /// </summary>
        private string _hostName;

        /// <summary>
        /// Stores the address of the endpoint.
        /// </summary>
        private string _address;

        /// <summary>
        /// Stores the port number of the endpoint.
        /// </summary>
        private string _port;

        /// <summary>
        /// Stores the XPD software version of the receiver.
        /// </summary>
        private string _version;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZalbeRaCanvasEndpoint"/> class.
        /// </summary>
        /// <param name="controller"> The parent controller object.</param>
        internal ZalbeRaCanvasEndpoint(ZalbeRaCanvasController controller)
        {
            // The controller is stored as given and never reassigned, so Service returns this same
            // reference for the life of the endpoint.
            _controller = controller;
        }

        /// <summary>
        /// Gets the reference to the Canvas controller that created this endpoint.
        /// </summary>
        public ZalbeRaCanvasController Service
        {
            get
            {
                return _controller;
            }
        }

        /// <summary>
        /// Gets or sets the hostname of this device.
        /// </summary>
        public string Hostname
        {
            get
            {
                return _hostName;
            }

            set
            {
                _hostName = value;
            }
        }

        /// <summary>
        /// Gets or sets the network address of this device.
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }

            set
            {
                _address = value;
            }
        }

        /// <summary>
        /// Gets the sharing key to use when connecting. This is not required for 2100 devices; always returns empty
        /// string.
        /// </summary>
        public string Code
        {
            get
            {
                return string.Empty;
            }

            // Assignments are accepted but discarded, so callers that set a sharing key on any
            // endpoint type can still set one here; reading it back always gives an empty string.
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the XPD version this device is running.
        /// </summary>
        public string Version
        {
            get
            {
                return _version;
            }

            set
            {
                _version = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this device is persisted and should not be relied upon to self-expire.
        /// This is not supported for Canvas devices, always returns false.
        /// </summary>
        public bool IsPersisted
        {
            // There is no setter, so the value cannot be changed from outside.
            get
            {
                // Because this is always false, callers must not treat a Canvas receiver as kept
                // indefinitely; it remains subject to self-expiry.
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a date time value indicating when this endpoint was last connected to.
        /// </summary>
        public DateTime LastConnected { get; set; }

        /// <summary>
        /// Returns a string value representing the endpoint.
        /// </summary>
        /// <returns>A string value.</returns>
        public override string ToString()
        {
          var sb = new System.Text.StringBuilder();
            var delim = false;
            // The Append overloads taking a ref flag come from the imported utilities namespace;
            // the same delim variable is passed to each so they share one flag across the whole
            // chain, and it starts false before the first field.
            sb.Append("Canvas Receiver ")
              .Append("[")
              .Append(Hostname, ref delim)
              .Append(Address, ref delim)
              .Append(Code, ref delim)
              .Append(Version, ref delim)
              .Append("]");
            return sb.ToString();
        }
    }
}
