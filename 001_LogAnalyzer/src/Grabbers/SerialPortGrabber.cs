/*
 * Reads text from a serial port and passes it to the base grabber through HandleNewString. Each
 * port setting is kept as a string in Config under a "serialPortGrabber." key, and a typed private
 * property parses it back with a fallback value. ShowConfigDialog copies these settings into a
 * dialog and writes them back only on OK; in Viewer, an OK there is followed by RestartGrab.
 * StartGrab builds a new port from the current settings and opens it. StopGrab, Dispose and
 * StartGrab all go through DestroyPort, so at most one port is held at a time.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using LogAnalyzer.Grabbers.Dialogs;

namespace LogAnalyzer.Grabbers
{
    public class SerialPortGrabber : GrabberBase
    {
        private SerialPort _port;
        /// <summary>
        /// One handler instance is created in the constructor, and that same instance is both added
        /// to and removed from each port's DataReceived event.
        /// </summary>
        private SerialDataReceivedEventHandler _hnd;
        /// <summary>
        /// Serializes DataReceived handler calls, which SerialPort raises on a secondary thread, so
        /// a read and its HandleNewString call finish before the next event's read starts.
        /// </summary>
        private object _lockReadSerial = new object();

        public SerialPortGrabber()
        {
            _hnd = new SerialDataReceivedEventHandler(_port_DataReceived);
        }

        #region Config section
        private string PortName
        {
            get
            {
                // An absent key gives an empty port name, which StartGrab passes unchanged to the
                // SerialPort constructor.
                string res = "";
                if (Config.ContainsKey("serialPortGrabber.portName"))
                    res = Config["serialPortGrabber.portName"];
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.portName"))
                    Config.Remove("serialPortGrabber.portName");
                Config["serialPortGrabber.portName"] = value;
            }
        }

        private int PortBaudRate
        {
            get
            {
                // An absent key gives 0, and so does an unparseable value, because TryParse sets
                // res to 0 when it fails: "9600" gives 9600, "fast" gives 0.
                int res = 0;
                if (Config.ContainsKey("serialPortGrabber.portBaudRate"))
                    int.TryParse(Config["serialPortGrabber.portBaudRate"],out res);
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.portBaudRate"))
                    Config.Remove("serialPortGrabber.portBaudRate");
                Config["serialPortGrabber.portBaudRate"] = value.ToString();
            }
        }

        private Parity Parity
        {
            get
            {
                // An absent or unparseable value falls back to None, since the catch swallows
                // Enum.Parse errors. Enum.Parse also accepts numeric strings, so a stored "2"
                // becomes Parity.Even.
                Parity res = Parity.None;
                if (Config.ContainsKey("serialPortGrabber.portParity"))
                try
                {
                    res = (Parity)Enum.Parse(typeof(Parity), Config["serialPortGrabber.portParity"]);
                }
                catch { }
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.portParity"))
                    Config.Remove("serialPortGrabber.portParity");
                Config["serialPortGrabber.portParity"] = value.ToString();
            }
        }

        private StopBits StopBits
        {
            get
            {
                // Falls back to StopBits.One when the key is absent or its value does not parse.
                StopBits res = StopBits.One;
                if (Config.ContainsKey("serialPortGrabber.portStopBits"))
                    try
                    {
                        res = (StopBits)Enum.Parse(typeof(StopBits), Config["serialPortGrabber.portStopBits"]);
                    }
                    catch { }
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.portStopBits"))
                    Config.Remove("serialPortGrabber.portStopBits");
                Config["serialPortGrabber.portStopBits"] = value.ToString();
            }
        }

        private bool DTREnabled
        {
            get
            {
                // A missing key and a value such as "yes" both give false, because TryParse only
                // accepts "True" or "False", in any letter case.
                bool res = false;
                if (Config.ContainsKey("serialPortGrabber.portDtrEnabled"))
                    bool.TryParse(Config["serialPortGrabber.portDtrEnabled"],out res);
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.portDtrEnabled"))
                    Config.Remove("serialPortGrabber.portDtrEnabled");
                Config["serialPortGrabber.portDtrEnabled"] = value.ToString();
            }
        }
        private bool RTSEnabled
        {
            get
            {
                bool res = false;
                if (Config.ContainsKey("serialPortGrabber.portRtsEnabled"))
                    bool.TryParse(Config["serialPortGrabber.portRtsEnabled"], out res);
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.portRtsEnabled"))
                    Config.Remove("serialPortGrabber.portRtsEnabled");
                Config["serialPortGrabber.portRtsEnabled"] = value.ToString();
            }
        }

        private int DataBits
        {
            get
            {
                // The default of 8 applies only when the key is absent. A present but unparseable
                // value gives 0, because TryParse overwrites res: "7" gives 7, "x" gives 0.
                int res = 8;
                if (Config.ContainsKey("serialPortGrabber.portDataBits"))
                    int.TryParse(Config["serialPortGrabber.portDataBits"], out res);
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.portDataBits"))
                    Config.Remove("serialPortGrabber.portDataBits");
                Config["serialPortGrabber.portDataBits"] = value.ToString();
            }
        }

        private DataEncoding Encoding
        {
            get
            {
                // UTF8 is used when the key is absent or its value is not a DataEncoding name or
                // number.
                DataEncoding res = DataEncoding.UTF8;
                if (Config.ContainsKey("serialPortGrabber.encoding"))
                    try
                    {
                        res = (DataEncoding)Enum.Parse(typeof(DataEncoding), Config["serialPortGrabber.encoding"]);
                    }
                    catch { }
                return res;
            }
            set
            {
                if (Config.ContainsKey("serialPortGrabber.encoding"))
                    Config.Remove("serialPortGrabber.encoding");
                Config["serialPortGrabber.encoding"] = value.ToString();
            }
        }
        #endregion

        #region Grabber methods

        public override DialogResult ShowConfigDialog()
        {
            using (SerialPortGrabberCfg cfgPort = new SerialPortGrabberCfg())
            {
                cfgPort.PortName = PortName;
                cfgPort.PortBaudRate = PortBaudRate;
                cfgPort.StopBits = StopBits;
                cfgPort.Parity = Parity;
                cfgPort.DataBits = DataBits;
                cfgPort.DTREnabled = DTREnabled;
                cfgPort.RTSEnabled = RTSEnabled;
                cfgPort.Encoding = Encoding;
                // The settings are written back only when the dialog returns OK. Any other result
                // leaves Config unchanged, and the result is returned to the caller.
                DialogResult res = cfgPort.ShowDialog();
                if (res == DialogResult.OK)
                {
                    PortName = cfgPort.PortName;
                    PortBaudRate = cfgPort.PortBaudRate;
                    StopBits = cfgPort.StopBits;
                    Parity = cfgPort.Parity;
                    DataBits = cfgPort.DataBits;
                    DTREnabled = cfgPort.DTREnabled;
                    RTSEnabled = cfgPort.RTSEnabled;
                    Encoding = cfgPort.Encoding;
                }
                return res;
            }
        }

        protected override void StartGrab(bool isRestart)
        {
            // Releases any previous port first, so a restart does not leave the old port open and
            // still raising events into this grabber.
            DestroyPort();
            _port = new SerialPort(PortName, PortBaudRate);
            // The handler is attached before Open, so data that arrives right after opening is
            // still handled.
            _port.DataReceived += _hnd;
            //config
            _port.Parity = Parity;
            _port.StopBits = StopBits;
            _port.DataBits = DataBits;
            _port.DtrEnable = DTREnabled;
            _port.RtsEnable = RTSEnabled;
            // Maps the stored DataEncoding to a .NET encoding; any value not listed here uses
            // Encoding.Default.
            switch (Encoding)
            {
                case DataEncoding.ASCII:
                    _port.Encoding = System.Text.Encoding.ASCII;
                    break;
                case DataEncoding.BigEndianUnicode:
                    _port.Encoding = System.Text.Encoding.BigEndianUnicode;
                    break;
                case DataEncoding.Unicode:
                    _port.Encoding = System.Text.Encoding.Unicode;
                    break;
                case DataEncoding.UTF32:
                    _port.Encoding = System.Text.Encoding.UTF32;
                    break;
                case DataEncoding.UTF7:
                    _port.Encoding = System.Text.Encoding.UTF7;
                    break;
                case DataEncoding.UTF8:
                    _port.Encoding = System.Text.Encoding.UTF8;
                    break;
                default:
                    _port.Encoding = System.Text.Encoding.Default;
                    break;
            }
            // Open can throw, for example when the port name does not exist or is in use. Nothing
            // here catches the exception, so it reaches the caller of StartGrab.
            _port.Open();
        }

        public override void StopGrab()
        {
            DestroyPort();
        }

        public override string TextForViewer
        {
            // Used as the viewer title, for example "COM3 @ 9600".
            get { return PortName+" @ "+PortBaudRate.ToString(); }
        }

        #endregion

        #region IDisposable Members

        public override void Dispose()
        {
            DestroyPort();
        }

        #endregion

        /// <summary>
        /// After the first call _port is null, so later calls from StopGrab or Dispose do nothing.
        /// The handler is detached before Dispose, and Close is called only when the port is open.
        /// </summary>
        private void DestroyPort()
        {
            if (_port != null)
            {
                if (_port.IsOpen) _port.Close();
                _port.DataReceived -= _hnd;
                _port.Dispose();
                _port=null;
            }
        }

        private void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            lock (_lockReadSerial)
            {
                string msg = "";
                // Any exception from ReadExisting is swallowed, so msg stays an empty string and
                // is still passed to HandleNewString.
                try
                {
                    msg = _port.ReadExisting();
                }
                catch { }
                HandleNewString(msg);
            }
        }
    }
}
