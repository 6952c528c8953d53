/*
 * Receives text on a configured local IPv4 address and port, either from one TCP client at a time
 * or as UDP datagrams, and passes it to the base class's HandleNewString for line splitting,
 * filtering and events. Protocol, address, port and encoding are kept as strings in the inherited
 * Config dictionary, so they are saved and loaded with the rest of the grabber and edited through
 * a modal dialog. The base StartGrab runs StartGrab(bool) on a new thread; that picks the text
 * encoding and starts a separate listener thread. StopGrab sets a shared flag and closes the
 * sockets under a lock, then waits for that thread. When a TCP peer disconnects or an empty
 * datagram arrives, the listener closes its socket and calls the base StartGrab, so a fresh
 * listener thread binds the port again.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;

namespace LogAnalyzer.Grabbers
{

    /// <summary>
    /// Grabber class for Sockets
    /// </summary>
    public class SocketGrabber : GrabberBase
    {
        /// <summary>
        /// Listening socket for TCP, used only while waiting for a client; it is closed and cleared
        /// once a client is accepted.
        /// </summary>
        Socket socketAccept = null;
        /// <summary>
        /// The accepted TCP client or the bound UDP socket that reads come from; closing it in
        /// StopGrab releases a pending receive.
        /// </summary>
        Socket socket = null;
        Thread listener = null;
        /// <summary>
        /// Set by StartGrab(bool) from the Encoding setting before the listener thread starts, and
        /// read by that thread.
        /// </summary>
        Encoding enc = null;
        /// <summary>
        /// Checked by the listener after every wait; StopGrab sets it and StartGrab(bool) clears
        /// it.
        /// </summary>
        Boolean exitListener = false;
        /// <summary>
        /// Guards socket creation in Listener against the closing in StopGrab, so neither runs
        /// halfway through the other.
        /// </summary>
        Object lockSockets = new Object();

        /// <summary>
        /// Stored by enum name under socketGrabber.protocol; a missing or unparsable value yields
        /// TCP.
        /// </summary>
        private Protocol Protocol
        {
            get
            {
                Protocol prot = Protocol.TCP;
                if (this.Config.ContainsKey("socketGrabber.protocol"))
                {
                    try
                    {
                        prot = (Protocol)Enum.Parse(typeof(Protocol), this.Config["socketGrabber.protocol"]);
                    }
                    catch {}
                }
                return (prot);
            }
            set
            {
                if (this.Config.ContainsKey("socketGrabber.protocol"))
                    this.Config.Remove("socketGrabber.protocol");

                this.Config["socketGrabber.protocol"] = value.ToString();

            }

        }

        /// <summary>
        /// A missing key means IPAddress.Any, that is all local IPv4 addresses; a stored value that
        /// IPAddress.Parse rejects throws here, which also reaches TextForViewer and Bind.
        /// </summary>
        private IPAddress IPAddress
        {
            get
            {
                IPAddress ipAdr = IPAddress.Any;
                if (this.Config.ContainsKey("socketGrabber.ipAddress"))
                    ipAdr = IPAddress.Parse(this.Config["socketGrabber.ipAddress"]);
                return (ipAdr);
            }
            set
            {
                if (this.Config.ContainsKey("socketGrabber.ipAddress"))
                    this.Config.Remove("socketGrabber.ipAddress");
                this.Config["socketGrabber.ipAddress"] = value.ToString();
            }
        }

        /// <summary>
        /// Defaults to 65000 only when the key is missing; when the key holds text that isn't a
        /// number, TryParse sets portNum to 0 and that is returned.
        /// </summary>
        private Int32 PortNumber
        {
            get
            {
                Int32 portNum = 65000;
                if (this.Config.ContainsKey("socketGrabber.portNumber"))
                    Int32.TryParse(this.Config["socketGrabber.portNumber"], out portNum);

                return (portNum);
            }
            set
            {
                if (this.Config.ContainsKey("socketGrabber.portNumber"))
                    this.Config.Remove("socketGrabber.portNumber");
                this.Config["socketGrabber.portNumber"] = value.ToString();
            }
        }


        /// <summary>
        /// Stored by enum name under socketGrabber.encoding; a missing or unparsable value yields
        /// UTF8.
        /// </summary>
        private DataEncoding Encoding
        {
            get
            {
                DataEncoding enc = DataEncoding.UTF8;
                if (this.Config.ContainsKey("socketGrabber.encoding"))
                {
                    try
                    {
                        enc = (DataEncoding)Enum.Parse(typeof(DataEncoding), this.Config["socketGrabber.encoding"]);
                    }
                    catch { }
                }
                return (enc);
            }
            set
            {
                if (this.Config.ContainsKey("socketGrabber.encoding"))
                    this.Config.Remove("socketGrabber.encoding");

                this.Config["socketGrabber.encoding"] = value.ToString();

            }

        }

        /// <summary>
        /// Viewer String property implementation
        /// </summary>
        public override string TextForViewer
        {
            get
            {
                String prot = "";
                switch (Protocol)
                {
                    case Protocol.TCP:
                        prot = "TCP";
                        break;
                    case Protocol.UDP:
                        prot = "UDP";
                        break;
                }
                return String.Format("{0} {1}:{2}", prot, this.IPAddress, this.PortNumber);
            }
        }


        /// <summary>
        /// ShowConfigDialog implementation
        /// </summary>
        /// <returns>User selection (OK/Cancel)</returns>
        public override DialogResult ShowConfigDialog()
        {
            // The dialog starts from the current settings, and they are written back only on OK,
            // so Cancel leaves Config unchanged.
            using (Dialogs.SocketGrabberCfg dlg = new Dialogs.SocketGrabberCfg())
            {
                dlg.Protocol = this.Protocol;
                dlg.IPAddress = this.IPAddress;
                dlg.PortNumber = this.PortNumber;
                dlg.DataEncoding = this.Encoding;
                DialogResult r = dlg.ShowDialog();
                if (r == DialogResult.OK)
                {
                    this.Protocol = dlg.Protocol;
                    this.IPAddress = dlg.IPAddress;
                    this.PortNumber = dlg.PortNumber;
                    this.Encoding = dlg.DataEncoding;
                }
                return (r);
            }
        }

        /// <summary>
        /// Abstract StartGrab implementation
        /// </summary>
        protected override void StartGrab(Boolean isRestart)
        {
            // Each DataEncoding value maps to the .NET encoding of the same name; enc is set here,
            // before the listener thread exists, so the listener finds it ready.
            switch (Encoding)
            {
                case DataEncoding.ASCII:
                    enc = System.Text.Encoding.ASCII;
                    break;
                case DataEncoding.BigEndianUnicode:
                    enc = System.Text.Encoding.BigEndianUnicode;
                    break;
                case DataEncoding.Unicode:
                    enc = System.Text.Encoding.Unicode;
                    break;
                case DataEncoding.UTF32:
                    enc = System.Text.Encoding.UTF32;
                    break;
                case DataEncoding.UTF7:
                    enc = System.Text.Encoding.UTF7;
                    break;
                case DataEncoding.UTF8:
                    enc = System.Text.Encoding.UTF8;
                    break;
                case DataEncoding.Default:
                    enc = System.Text.Encoding.Default;
                    break;
            }

            // Cleared before the new thread starts, since a flag left set by StopGrab would make
            // the listener return at once.
            exitListener = false;
            listener = new Thread(new ThreadStart(Listener));
            listener.Start();
        }

        /// <summary>
        /// Abstract StopGrab implementation
        /// </summary>
        public override void StopGrab()
        {
            // The flag is set before the sockets close, so the listener sees it after its wait is
            // released and returns without calling EndAccept or EndReceive. The listener makes its
            // socket under the same lock, so a socket not made yet is never made.
            lock (lockSockets)
            {
                exitListener = true;
                if (socketAccept != null)
                    socketAccept.Close();

                if (socket != null)
                    socket.Close();
            }

            // Join waits for the listener thread, which returns once it sees the flag after its
            // wait is released.
            if (listener != null)
                listener.Join();

            listener = null;
            socket = null;
        }

        /// <summary>
        /// Abstract Dispose implementation
        /// </summary>
        public override void Dispose()
        {
            this.StopGrab();
        }

        /// <summary>
        /// Binds s to the configured address and port; a port already in use is reported in the
        /// viewer, and the grabber doesn't start.
        /// </summary>
        private Boolean Bind(Socket s)
        {
            try
            {
                // On success the socket stays bound until it is closed by the listener or by
                // StopGrab.
                s.Bind(new IPEndPoint(IPAddress, PortNumber));
                return (true);
            }
            catch (SocketException ex)
            {
                // The message goes through HandleNewString like received text, so it passes the
                // filters; the trailing newlines complete the row so it is raised at once rather
                // than held in the buffer.
                HandleNewString(">>> " + ex.Message + ", grabber didn't start!" + Environment.NewLine + Environment.NewLine);
                return (false);
            }
        }

        private void Listener()
        {
            switch (Protocol)
            {
                case Protocol.TCP:
                    IAsyncResult acceptResult;
                    lock (lockSockets)
                    {
                        if (exitListener)
                            return;
                        // AddressFamily.InterNetwork limits the listener to IPv4.
                        socketAccept = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        if (!Bind(socketAccept))
                            return;
                        // A backlog of one, since only a single client is served at a time.
                        socketAccept.Listen(1);
                        // The accept starts inside the lock but is waited on outside it, so
                        // StopGrab can take the lock and close socketAccept, which signals the
                        // wait handle.
                        acceptResult = socketAccept.BeginAccept(null, null);
                    }
                    acceptResult.AsyncWaitHandle.WaitOne();
                    if (exitListener)
                        return;
                    // Once a client is accepted, the listening socket is closed, so no other
                    // client can connect until this one leaves and a new listener binds again.
                    socket = socketAccept.EndAccept(acceptResult);
                    socketAccept.Close();
                    socketAccept = null;
                    // A decoder for each client keeps the first bytes of a multi-byte character
                    // split across two reads until the rest arrives.
                    Decoder dec = enc.GetDecoder();
                    while (!exitListener)
                    {
                        // Each read takes up to 10240 bytes into a fresh buffer.
                        byte[] receiveBuffer = new byte[10240];
                        IAsyncResult receiveResult = socket.BeginReceive(receiveBuffer, 0, 10240, SocketFlags.None, null, null);
                        receiveResult.AsyncWaitHandle.WaitOne();
                        if (exitListener)
                            return;
                        int bytesReceived;
                        if (socket != null)
                            bytesReceived = socket.EndReceive(receiveResult);
                        else
                            bytesReceived = 0;
                        // Zero bytes means the peer closed, so its socket is closed, the base
                        // StartGrab starts a new thread to accept the next client, and this
                        // thread ends.
                        if (bytesReceived > 0)
                        {
                            // GetMaxCharCount sizes the array for the worst case, and GetChars
                            // returns how many characters it actually produced; for UTF-8 bytes a,
                            // b and the first two bytes of a three-byte character, it returns 2
                            // and the other two bytes wait in dec.
                            char[] chars = new char[enc.GetMaxCharCount(bytesReceived)];
                            HandleNewString(new string(chars, 0, dec.GetChars(receiveBuffer, 0, bytesReceived, chars, 0)));
                        }
                        else
                        {
                            if (socket != null)
                                socket.Close();
                            StartGrab();
                            return;
                        }
                    }
                    break;

                case Protocol.UDP:
                    lock (lockSockets)
                    {
                        if (exitListener)
                            return;
                        // UDP needs no accept step: the one bound socket receives datagrams from
                        // any sender.
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        if (!Bind(socket))
                            return;
                    }
                    while (!exitListener)
                    {
                        byte[] receiveBuffer = new byte[10240];
                        IAsyncResult receiveResult = socket.BeginReceive(receiveBuffer, 0, 10240, SocketFlags.None, null, null);
                        receiveResult.AsyncWaitHandle.WaitOne();
                        if (exitListener)
                            return;
                        int bytesReceived = 0;
                        if (socket != null)
                            bytesReceived = socket.EndReceive(receiveResult);
                        // An empty datagram also reaches this branch: the socket is closed, so
                        // that the new listener thread that StartGrab starts can bind the port.
                        if (bytesReceived > 0)
                        {
                            // Each datagram is decoded on its own by GetString, so a multi-byte
                            // character split across two datagrams is not joined.
                            HandleNewString(enc.GetString(receiveBuffer, 0, bytesReceived));
                        }
                        else
                        {
                            if (socket != null)
                                socket.Close();
                            StartGrab();
                            return;
                        }
                    }
                    break;
            }
        }
    }
}
