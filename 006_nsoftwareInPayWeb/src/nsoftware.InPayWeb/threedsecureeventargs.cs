namespace nsoftware.InPay {
    using System;
    using System.ComponentModel;

    /// <summary>The event args object used for the ThreedsecureCardRange event.</summary>
    public class ThreedsecureCardRangeEventArgs : EventArgs {
        /// <summary>Start of the card range.</summary>
        public string RangeStart { get { return _RangeStart; } }

        /// <summary>End of the card range.</summary>
        public string RangeEnd { get { return _RangeEnd; } }

        /// <summary>Action to be performed.</summary>
        public string RangeAction { get { return _RangeAction; } }
        internal string Charset = null;
        /// <summary>
        /// These internal fields can be written only from within this assembly; subscribers see
        /// them only through the getters above.
        /// </summary>
        internal string _RangeStart;
        internal string _RangeEnd;
        internal string _RangeAction;

        /// <summary>@exclude</summary>
        public ThreedsecureCardRangeEventArgs() {
        }
    }

    /// <summary>The event args object used for the ThreedsecureDataPacketIn event.</summary>
    public class ThreedsecureDataPacketInEventArgs : EventArgs {
        /// <summary>A raw data packet received over a TCP connection
        /// sent to the 3DSecure server.</summary>
        public byte[] DataPacketB { get { return _DataPacketB; } }

        /// <summary>A raw data packet received over a TCP connection
        /// sent to the 3DSecure server.</summary>
        public string DataPacket { get { return PaymentGateway.CertificateEncoding.G(DataPacketB, Charset); } }
        /// <summary>
        /// DataPacket decodes DataPacketB with this charset on every read, so each access builds a
        /// new string from the bytes as they are at that moment.
        /// </summary>
        internal string Charset = null;
        /// <summary>
        /// DataPacketB returns this array itself, not a copy, so a handler that changes its
        /// contents also changes what DataPacket decodes afterwards.
        /// </summary>
        internal byte[] _DataPacketB;

        /// <summary>@exclude</summary>
        public ThreedsecureDataPacketInEventArgs() {
        }
    }

    /// <summary>The event args object used for the ThreedsecureDataPacketOut event.</summary>
    public class ThreedsecureDataPacketOutEventArgs : EventArgs {
        /// <summary>A cleartext data packet sent over a TCP connection
        /// went to the 3DSecure server.</summary>
        public byte[] DataPacketB { get { return _DataPacketB; } }

        /// <summary>A cleartext data packet sent over a TCP connection
        /// went to the 3DSecure server.</summary>
        public string DataPacket { get { return PaymentGateway.CertificateEncoding.G(DataPacketB, Charset); } }
        internal string Charset = null;
        /// <summary>
        /// As with incoming packets, the getter hands out this array directly, and DataPacket
        /// decodes it with Charset on each read.
        /// </summary>
        internal byte[] _DataPacketB;

        /// <summary>@exclude</summary>
        public ThreedsecureDataPacketOutEventArgs() {
        }
    }

    /// <summary>The event args object used for the ThreedsecureError event.</summary>
    public class ThreedsecureErrorEventArgs : EventArgs {
        /// <summary>A result code.  A non-zero value indicates an error.</summary>
        public int ErrorCode { get { return _ErrorCode; } }

        /// <summary>An error/diagnostic string.</summary>
        public string Description { get { return _Description; } }
        internal string Charset = null;
        internal int _ErrorCode;
        internal string _Description;

        /// <summary>@exclude</summary>
        public ThreedsecureErrorEventArgs() {
        }
    }

    /// <summary>The event args object used for the ThreedsecureSSLServerAuthentication event.</summary>
    public class ThreedsecureSSLServerAuthenticationEventArgs : EventArgs {
        /// <summary>The server certificate (PEM/base64 encoded).</summary>
        public byte[] CertEncodedB { get { return _CertEncodedB; } }

        /// <summary>The server certificate (PEM/base64 encoded).</summary>
        public string CertEncoded { get { return PaymentGateway.CertificateEncoding.G(CertEncodedB, Charset); } }

        /// <summary>The name (RFC1779) of the cerificate owner.</summary>
        public string CertSubject { get { return _CertSubject; } }

        /// <summary>The name (RFC1779) of the issuer of the certificate.</summary>
        public string CertIssuer { get { return _CertIssuer; } }

        /// <summary>The status message from the server.  The connection is terminated on unaccepted errors.</summary>
        public string Status { get { return _Status; } }

        /// <summary>If set then the connection is accepted anyway.</summary>
        public bool Accept { get {
                return _Accept;
            }
            // Accept is the only member a subscriber can write; every other value in these classes
            // is read-only outside this assembly.
            set {
                _Accept = value;
            }
        }
        internal string Charset = null;
        /// <summary>
        /// CertEncodedB returns this array without copying, and CertEncoded decodes it with Charset
        /// on every read.
        /// </summary>
        internal byte[] _CertEncodedB;
        internal string _CertSubject;
        internal string _CertIssuer;
        internal string _Status;
        /// <summary>
        /// Stays false unless assigned before the event is raised or set by a handler.
        /// </summary>
        internal bool _Accept;

        /// <summary>@exclude</summary>
        public ThreedsecureSSLServerAuthenticationEventArgs() {
        }
    }

    /// <summary>The event args object used for the ThreedsecureSSLStatus event.</summary>
    public class ThreedsecureSSLStatusEventArgs : EventArgs {
        /// <summary>The text of the status message.</summary>
        public string Message { get { return _Message; } }
        internal string Charset = null;
        internal string _Message;

        /// <summary>@exclude</summary>
        public ThreedsecureSSLStatusEventArgs() {
        }
    }

}
