/*
 * Connects a TCP socket to one IPv4 endpoint and sends text as UTF-8 or as raw bytes. Once
 * SartAsynchonousReceive has been called, a background thread reads the socket and raises a text
 * event and then a byte event for each chunk received. SendReceive and SartAsynchonousReceive only
 * flip the shared _asynchonousMode flag, which the receive loop copies into each chunk's events,
 * so answers to commands and real-time data arrive through the same events and only that flag
 * tells them apart. Failures go through RaiseError, which stays silent once Disconnect has begun.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NetworkClient
{
    /// <summary>
    /// TCP client to the device.
    /// What arrives after SendReceive is reported as synchronous, the answer of a command;
    /// what arrives after SartAsynchonousReceive is reported as asynchronous (real-time data).
    /// </summary>
    public class NetworkClient
    {
        #region delegates and events

        public delegate void OnDataReceivedDelegate_STR(object Sender, string message, bool asynchonousMode);
        public delegate void OnDataReceivedDelegate_Byte(object Sender, byte[] message, int numberBytes, bool asynchonousMode);
        public delegate void OnErrorDelegate(object Sender, Exception Exception);
        public delegate void OnConnectDelegate(object Sender);
        public delegate void OnDisconnectDelegate(object Sender, IPEndPoint EndPoint);

        public event OnDataReceivedDelegate_STR OnDataReceivedSTR;
        public event OnDataReceivedDelegate_Byte OnDataReceivedByte;
        public event OnErrorDelegate OnError;
        public event OnConnectDelegate OnConnect;
        public event OnDisconnectDelegate OnDisconnect;

        #endregion

        private const int _bufferLength = 1024;

        private string _ip;
        private int _port;
        private Socket _socket;
        private Thread _receiveThread;
        private volatile bool _asynchonousMode;
        /// <summary>
        /// Written on the caller's thread and read on the receive thread. It is never set back to
        /// false, so after Disconnect this instance reports no further failure.
        /// </summary>
        private volatile bool _disconnecting;

        public NetworkClient(string ip, int port)
        {
            _ip = ip;
            _port = port;
            // The socket is created only here, so once Disconnect has closed it this instance
            // cannot connect again.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        /// <returns>false when the device cannot be reached</returns>
        public bool ConnectSocket()
        {
            try
            {
                _socket.Connect(_ip, _port);
                if (OnConnect != null)
                    OnConnect(this);
                return true;
            }
            catch (Exception ex)
            {
                RaiseError(ex);
                return false;
            }
        }

        public void Disconnect()
        {
            try
            {
                _disconnecting = true;
                // Read before Close, because a closed socket can no longer give its remote end
                // point. On a socket that never connected, Shutdown throws, so neither Close nor
                // OnDisconnect happens.
                IPEndPoint endPoint = (IPEndPoint)_socket.RemoteEndPoint;
                _socket.Shutdown(SocketShutdown.Both);
                _socket.Close();
                if (OnDisconnect != null)
                    OnDisconnect(this, endPoint);
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        public void Send(string message)
        {
            Send(Encoding.UTF8.GetBytes(message));
        }

        public void Send(byte[] message)
        {
            try
            {
                _socket.Send(message);
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// send a command: what arrives next is its answer
        /// </summary>
        public void SendReceive(string message)
        {
            // Cleared before sending so that the answer is tagged synchronous. It stays false
            // until the next SartAsynchonousReceive, so anything else that arrives meanwhile is
            // tagged the same way.
            _asynchonousMode = false;
            Send(message);
        }

        /// <summary>
        /// start the receive loop once; later calls switch back to the asynchronous mode
        /// </summary>
        public void SartAsynchonousReceive()
        {
            _asynchonousMode = true;
            // The thread is started only once. If the loop ends on an error or on a closed
            // connection, later calls do not start it again.
            if (_receiveThread == null)
            {
                _receiveThread = new Thread(new ThreadStart(ReceiveLoop));
                _receiveThread.IsBackground = true;
                _receiveThread.Start();
            }
        }

        private void ReceiveLoop()
        {
            // A message longer than 1024 bytes, or one that TCP splits, reaches the handlers in
            // several chunks. For example, 1500 bytes arrive as 1024 and then 476 at best, so
            // handlers must reassemble frames.
            byte[] buffer = new byte[_bufferLength];
            try
            {
                int numberBytes;
                while ((numberBytes = _socket.Receive(buffer)) > 0)
                {
                    // Copied once, so both events for this chunk carry the same mode even if
                    // another thread flips the flag between them.
                    bool asynchonousMode = _asynchonousMode;
                    // Each chunk gets its own array, because the next Receive overwrites buffer.
                    byte[] message = new byte[numberBytes];
                    Buffer.BlockCopy(buffer, 0, message, 0, numberBytes);

                    // the text first: the byte handler may end a template command, which the text handler would reset
                    if (OnDataReceivedSTR != null)
                        OnDataReceivedSTR(this, Encoding.UTF8.GetString(message), asynchonousMode);
                    if (OnDataReceivedByte != null)
                        OnDataReceivedByte(this, message, numberBytes, asynchonousMode);
                }
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        private void RaiseError(Exception ex)
        {
            if (OnError != null && !_disconnecting)
                OnError(this, ex);
        }
    }
}
