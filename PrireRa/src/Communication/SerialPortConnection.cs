using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PrireRa.Communication
{
    /// <summary>
    /// Connection based on serial ports.
    /// </summary>
    public class SerialPortConnection : ExceptionThrownEventSource, IConnection
    {
        private bool _internalIsOpen;
        private SerialPort _port;

        /// <summary>
        /// Initializes a new instance of <see cref="SerialPortConnection"/> class.
        /// </summary>
        /// <param name="portName">Port name, e.g., COM1.</param>
        /// <param name="baudRate">Baud rate.</param>
        public SerialPortConnection(string portName, int baudRate = 115200)
        {
            _port = new SerialPort(portName, baudRate)
            {
                PortName = portName,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                BaudRate = baudRate,
                DtrEnable = false,
                RtsEnable = false,
                ReadBufferSize = 40960,
                ReadTimeout = 2000,
            };
        }

        /// <summary>
        /// Gets how many bytes are available to read.
        /// </summary>
        public int Available
        {
            get
            {
                return _port.BytesToRead;
            }
        }

        /// <summary>
        /// Gets wether the connection has been opened.
        /// </summary>
        public bool IsOpen
        {
            get { return _internalIsOpen && _port.IsOpen; }
        }

        /// <summary>
        /// Gets the physical name of the port.
        /// </summary>
        public string PortName
        {
            get { return _port.PortName; }
        }

        /// <summary>
        /// Gets a suggested ID for the search result.
        /// </summary>
        public string SuggestedId
        {
            get { return $"SerialPort_{PortName}"; }
        }

        /// <summary>
        /// Gets a suggested name for the search result.
        /// </summary>
        public string SuggestedName
        {
            get { return PortName; }
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Close()
        {
            _internalIsOpen = false;
            _port.Close();
        }

        /// <summary>
        /// Opens the conneciton.
        /// </summary>
        public void Open()
        {
            _port.Open();
            _internalIsOpen = true;
        }

        /// <summary>
        /// Asynchronously open the connection.
        /// </summary>
        /// <returns>An asynchronous task.</returns>
        public Task OpenAsync()
        {
            return Task.Run(() => Open());
        }

        /// <summary>
        /// Reads a number of bytes from the connection.
        /// </summary>
        /// <param name="buffer">Buffer to store incoming data.</param>
        /// <param name="offset">Offset in the buffer.</param>
        /// <param name="count">The size of data to read.</param>
        /// <returns>Number of bytes actually read.</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            // IsOpen is checked first: BytesToRead throws on a closed port.
            while (!IsOpen || Available < count)
            {
                if (!IsOpen)
                    return 0;
                Thread.Sleep(10);
            }
            try
            {
                return _port.Read(buffer, offset, count);
            }
            catch (Exception)
            {
                Close();
                return 0;
            }
        }

        public Task<int> ReadAsync(byte[] buffer, int offset, int count)
        {
            return ReadAsync(buffer, offset, count, CancellationToken.None);
        }

        public Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token)
        {
            return Task.Run(() => Read(buffer, offset, count), token);
        }

        public Task WriteAsync(byte[] buffer, int offset, int count)
        {
            return Task.Run(() => Write(buffer, offset, count));
        }

        /// <summary>
        /// Writes a number of bytes to the connection.
        /// </summary>
        /// <param name="buffer">Outgoing data.</param>
        /// <param name="offset">Offset in the buffer.</param>
        /// <param name="count">Size of the data to send.</param>
        public void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                _port.Write(buffer, offset, count);
            }
            catch (Exception e)
            {
                Close();
                throw new Exception(e.ToString());
            }
        }
    }
}
