namespace CS.Base.ZigbeeCOM
{
    /// <summary>
    /// The serial port settings of a ZigBee radio module, kept with a real robot and saved with it
    /// as XML. The frame is 8 data bits, no parity and one stop bit (SerialPort's defaults); the
    /// speed defaults to 9600 baud, the factory setting of common ZigBee modules.
    /// </summary>
    public class ComPara
    {
        private string _PortName;
        /// <summary>
        /// The port to open, e.g. "COM3" on Windows or "/dev/ttyUSB0" here. Robots on the same port
        /// name share one open port.
        /// </summary>
        public string PortName
        {
            get { return _PortName; }
            set { _PortName = value; }
        }

        private int _BaudRate = 9600;
        public int BaudRate
        {
            get { return _BaudRate; }
            set { _BaudRate = value; }
        }
    }
}
