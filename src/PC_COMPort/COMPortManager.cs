/*
 * Wraps a SerialPort built from string settings so callers can open and close it, write text and
 * get incoming text through OnDataReceived. A caller subscribes to OnDataReceived, calls OpenPort
 * and then WriteData, and calls ClosePort at the end.
 */
using System;
using System.IO.Ports;

namespace PC_COMPort
{
    public delegate void DataReceived(object sender, string data);

    /// <summary>
    /// serial port to the device
    /// </summary>
    public class COMPortManager
    {
        public enum TransmissionType
        {
            Text,
        }

        private SerialPort _serialPort;

        public event DataReceived OnDataReceived;

        public TransmissionType CurrentTransmissionType { get; set; }

        public COMPortManager(string baudRate, string parity, string stopBits, string dataBits, string portName)
        {
            // Each setting is parsed with int.Parse, so parity and stop bits are numeric enum
            // values: parity "0" gives Parity.None and stop bits "1" gives StopBits.One.
            // Non-numeric text throws here.
            _serialPort = new SerialPort(portName, int.Parse(baudRate), (Parity)int.Parse(parity), int.Parse(dataBits), (StopBits)int.Parse(stopBits));
            _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
            CurrentTransmissionType = TransmissionType.Text;
        }

        /// <summary>
        /// open the port
        /// </summary>
        /// <returns>false when the port cannot be opened</returns>
        public bool OpenPort()
        {
            try
            {
                _serialPort.Open();
                return true;
            }
            catch (Exception)
            {
                // A busy or missing port gives false, and the exception detail is dropped.
                return false;
            }
        }

        public void ClosePort()
        {
            _serialPort.Close();
        }

        public void WriteData(string data)
        {
            _serialPort.Write(data);
        }

        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // ReadExisting returns only what is buffered now, so one reply can arrive over several
            // events. Empty reads are not forwarded.
            string data = _serialPort.ReadExisting();
            if (OnDataReceived != null && data != string.Empty)
                OnDataReceived(this, data);
        }
    }
}
