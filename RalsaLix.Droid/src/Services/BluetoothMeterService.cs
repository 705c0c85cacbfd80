using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Util;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Services;
using Java.Lang;
using Java.Util;

namespace RalsaLix.Droid.Services
{
    /// <summary>
    /// Keeps one RFCOMM link to the meter using three threads. AcceptThread listens, ConnectThread
    /// dials out, and ConnectedThread reads and writes. Each state change is published through the
    /// MvvmCross messenger so views can follow it.
    /// </summary>
    public class BluetoothMeterService : IBluetoothMeterService
    {
        // Constants that indicate the current connection state
        public const int STATE_NONE = 0;       // Not connected
        public const int STATE_LISTEN = 1;     // Listening for incoming connections
        public const int STATE_CONNECTING = 2; // Initiating an outgoing connection
        public const int STATE_CONNECTED = 3;  // Connected to a remote device

        private const string TAG = "BluetoothMeterService";

        // Debugging
        private const bool Debug = true;

        // Name for the SDP record when creating server socket
        private const string NAME = "BluetoothMeter";

        /// <summary>
        /// Used by both the listening server socket and the outgoing client socket. A peer only
        /// connects if it uses this same service UUID.
        /// </summary>
        private static UUID MY_UUID = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");

        protected BluetoothAdapter _adapter;

        /// <summary>
        /// ConnectedThread appends reply text here and Read drains it. Write empties it before
        /// sending, so a following Read sees only the reply to the new command.
        /// </summary>
        private System.Text.StringBuilder _sb = new System.Text.StringBuilder();
        /// <summary>
        /// Also the monitor that Read waits on. ConnectedThread pulses it when a bare line break
        /// arrives.
        /// </summary>
        private object _readLock = new object();
        private AcceptThread acceptThread;

        protected BluetoothDevice _device;
        protected ConnectThread connectThread;
        private ConnectedThread connectedThread;
        protected Handler _handler;
        protected BluetoothMeterState _state;
        private IMvxMessenger _messenger;

        public BluetoothMeterService(Context context)
        {
            _adapter = BluetoothAdapter.DefaultAdapter;
            _state = BluetoothMeterState.None;
            _messenger = Mvx.Resolve<IMvxMessenger>();
        }

        /// <summary>
        /// Lets the meter connect to the phone. Accept blocks, so it runs on its own thread. The
        /// loop ends on the first accept error, or once the state becomes Connected.
        /// </summary>
        private class AcceptThread : Thread
        {
            private BluetoothServerSocket mmServerSocket;
            private BluetoothMeterService _service;

            public AcceptThread(BluetoothMeterService service)
            {
                _service = service;
                BluetoothServerSocket tmpSS = null;

                // Create a new listening server socket
                try
                {
                    tmpSS = _service._adapter.ListenUsingRfcommWithServiceRecord(
                        NAME, MY_UUID);
                }
                catch (Java.IO.IOException e)
                {
                    Android.Util.Log.Error(TAG, "listen() failed", e);
                }

                // If listen failed this stays null, and Run leaves its loop at once instead of
                // throwing.
                mmServerSocket = tmpSS;
            }

            public override void Run()
            {
                if (Debug)
                    Android.Util.Log.Debug(TAG, "BEGIN mAcceptThread " + this);
                Name = "AcceptThread";
                BluetoothSocket socket = null;

                // Listen to the server socket if we're not connected
                while (_service._state != BluetoothMeterState.Connected)
                {
                    try
                    {
                        // This is a blocking call and will only return on a
                        // successful connection or an exception
                        if (mmServerSocket == null)
                        {
                            break;
                        }
                        socket = mmServerSocket.Accept();
                    }
                    catch (Java.IO.IOException e)
                    {
                        Log.Error(TAG, "accept() failed", e);
                        break;
                    }

                    // If a connection was accepted
                    if (socket != null)
                    {
                        // An accepted socket is handed on only while listening or connecting. In
                        // None or Connected it is closed, so at most one link is kept.
                        lock (_service)
                        {
                            switch (_service._state)
                            {
                                case BluetoothMeterState.Listen:
                                case BluetoothMeterState.Connecting:
                                    // Situation normal. Start the connected thread.
                                    _service.Connected(socket, socket.RemoteDevice);
                                    break;
                                case BluetoothMeterState.None:
                                case BluetoothMeterState.Connected:
                                    // Either not ready or already connected. Terminate new socket.
                                    try
                                    {
                                        socket.Close();
                                    }
                                    catch (Java.IO.IOException e)
                                    {
                                        Android.Util.Log.Error(TAG, "Could not close unwanted socket", e);
                                    }
                                    break;
                            }
                        }
                    }
                }
                if (Debug)
                    Android.Util.Log.Info(TAG, "END mAcceptThread");

            }

            /// <summary>
            /// Closing the server socket makes a blocked Accept throw, which ends Run.
            /// </summary>
            public void Cancel()
            {
                if (Debug)
                    Android.Util.Log.Debug(TAG, "cancel " + this);
                try
                {
                    mmServerSocket?.Close();
                }
                catch (Java.IO.IOException e)
                {
                    Log.Error(TAG, "close() of server failed", e);
                }
            }
        }

        /// <summary>
        /// Dials the chosen device away from the caller, because Connect blocks until it succeeds
        /// or throws.
        /// </summary>
        protected class ConnectThread : Thread
        {
            private BluetoothSocket mmSocket;
            private BluetoothDevice mmDevice;
            private BluetoothMeterService _service;

            public ConnectThread(BluetoothDevice device, BluetoothMeterService service)
            {
                mmDevice = device;
                _service = service;
                BluetoothSocket tmp = null;

                // Get a socket to use when connecting
                try
                {
                    tmp = device.CreateRfcommSocketToServiceRecord(MY_UUID);
                }
                catch (Java.IO.IOException e)
                {
                    Android.Util.Log.Error(TAG, "create() failed", e);
                }

                mmSocket = tmp;
            }

            public override void Run()
            {
                Android.Util.Log.Info(TAG, "BEGIN mConnectThread");
                Name = "ConnectThread";

                // Always cancel discovery because it will slow down a connection
                _service._adapter.CancelDiscovery();

                // Make a connection to the socket
                try
                {
                    // This is a blocking call and will only return on a
                    // successful connection or an exception
                    mmSocket.Connect();
                }
                catch (Java.IO.IOException e)
                {
                    Android.Util.Log.Error(TAG, "socket.Connect() failed: " + e, e);
                    // After a failure the state returns to Listen, and Start re-arms listening, so
                    // a failed attempt never leaves the service in Connecting.
                    _service.ConnectionFailed();

                    // Close the socket
                    try
                    {
                        mmSocket.Close();
                    }
                    catch (Java.IO.IOException e2)
                    {
                        Android.Util.Log.Error(TAG, "unable to close() socket during connection failure", e2);
                    }


                    // Start the service over to restart listening mode
                    _service.Start();
                    return;
                }

                // Reset the ConnectThread because we're done
                lock (this)
                {
                    // Cleared before calling Connected. Otherwise Connected would Cancel this
                    // thread and so close the socket it just opened.
                    _service.connectThread = null;
                }

                // Start the connected thread
                _service.Connected(mmSocket, mmDevice);

            }

            public void Cancel()
            {
                try
                {
                    mmSocket.Close();
                }
                catch (Java.IO.IOException e)
                {
                    Log.Error(TAG, "close() of connect socket failed", e);
                }
            }
        }

        /// <summary>
        /// Owns the live socket. Run collects replies into the shared buffer and Write sends
        /// commands. It runs until a read throws, which is reported as a lost connection unless
        /// the service has already replaced or dropped this thread.
        /// </summary>
        private class ConnectedThread : Thread
        {
            private BluetoothSocket mmSocket;
            private Stream mmInStream;
            private Stream mmOutStream;
            private BluetoothMeterService _service;

            public ConnectedThread(BluetoothSocket socket, BluetoothMeterService service)
            {
                Android.Util.Log.Debug(TAG, "create ConnectedThread: ");
                mmSocket = socket;
                _service = service;
                Stream tmpIn = null;
                Stream tmpOut = null;

                // Get the BluetoothSocket input and output streams
                try
                {
                    tmpIn = socket.InputStream;
                    tmpOut = socket.OutputStream;
                }
                catch (Java.IO.IOException e)
                {
                    Android.Util.Log.Error(TAG, "temp sockets not created", e);
                }

                mmInStream = tmpIn;
                mmOutStream = tmpOut;
            }

            public override void Run()
            {
                Android.Util.Log.Info(TAG, "BEGIN mConnectedThread");
                // Each read takes at most 1024 bytes. A reply spread over several reads is joined
                // in _sb.
                byte[] buffer = new byte[1024];
                int bytes;

                // Keep listening to the InputStream while connected
                while (true)
                {
                    try
                    {
                        // Read from the InputStream
                        bytes = mmInStream.Read(buffer, 0, buffer.Length);

                        string response = Encoding.UTF8.GetString(buffer, 0, bytes);

                        lock (_service._readLock)
                        {
                            // Only a chunk that is exactly CR LF counts as the end of a reply and
                            // wakes a waiting Read. Any other chunk, including text with a
                            // trailing line break, is buffered as data.
                            if (response == "\r\n")
                            {
                                System.Threading.Monitor.Pulse(_service._readLock);
                            }
                            else
                            {
                                _service._sb.Append(response);
                            }
                        }
                    }
                    catch (Java.IO.IOException e)
                    {
                        Android.Util.Log.Error(TAG, "disconnected", e);
                        // A reader that Start, Connect, Connected or Stop cancelled is no longer
                        // the service's, and leaves the state to them.
                        lock (_service)
                        {
                            if (_service.connectedThread == this)
                                _service.ConnectionLost();
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Write errors are only logged. A dead link is reported when Run's read fails.
            /// </summary>
            public void Write(byte[] buffer)
            {
                try
                {
                    mmOutStream.Write(buffer, 0, buffer.Length);
                }
                catch (Java.IO.IOException e)
                {
                    Android.Util.Log.Error(TAG, "Exception during write", e);
                }
            }

            public void Cancel()
            {
                try
                {
                    mmSocket.Close();
                }
                catch (Java.IO.IOException e)
                {
                    Log.Error(TAG, "close() of connect socket failed", e);
                }
            }

        }

        /// <summary>
        /// Synchronized methods lock the service instance, so state changes and thread swaps in
        /// Start, Connect, Connected and Stop do not interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SetState(BluetoothMeterState state)
        {
            Android.Util.Log.Debug(TAG, "setState() " + this._state + " -> " + state);
            this._state = state;
            _messenger.Publish(new BluetoothMeterStateChangeMessage(this, state));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public BluetoothMeterState GetState()
        {
            return _state;
        }

        /// <summary>
        /// Returns to listening mode. It drops any outgoing attempt and any live link, starts an
        /// AcceptThread only if none exists, then sets Listen. ConnectThread calls it again after a
        /// failed connect.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Start()
        {
            Android.Util.Log.Debug(TAG, "start");

            // Cancel any thread attempting to make a connection
            if (connectThread != null)
            {
                connectThread.Cancel();
                connectThread = null;
            }

            // Cancel any thread currently running a connection
            if (connectedThread != null)
            {
                connectedThread.Cancel();
                connectedThread = null;
            }

            // Start the thread to listen on a BluetoothServerSocket
            if (acceptThread == null)
            {
                acceptThread = new AcceptThread(this);
                acceptThread.Start();
            }

            SetState(BluetoothMeterState.Listen);
        }

        public string DeviceName
        {
            get { return _device != null ? _device.Name : "Not connected"; }
        }

        /// <summary>
        /// A pending attempt is cancelled only when the state is Connecting. Any live link is
        /// always dropped before a new ConnectThread starts.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Connect(string deviceAddress)
        {
            _device = _adapter.GetRemoteDevice(deviceAddress);
            Android.Util.Log.Debug(TAG, "connect to: " + _device);

            // Cancel any thread attempting to make a connection
            if (_state == BluetoothMeterState.Connecting)
            {
                if (connectThread != null)
                {
                    connectThread.Cancel();
                    connectThread = null;
                }
            }

            // Cancel any thread currently running a connection
            if (connectedThread != null)
            {
                connectedThread.Cancel();
                connectedThread = null;
            }

            // Start the thread to connect with the given device
            connectThread = new ConnectThread(_device, this);
            connectThread.Start();
            SetState(BluetoothMeterState.Connecting);
        }

        /// <summary>
        /// Called by ConnectThread or AcceptThread once a socket is open. It stops every other
        /// thread so exactly one ConnectedThread owns the link.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void Connected(BluetoothSocket socket, BluetoothDevice device)
        {
            Android.Util.Log.Debug(TAG, "connected");
            _device = device;

            // Cancel the thread that completed the connection
            if (connectThread != null)
            {
                connectThread.Cancel();
                connectThread = null;
            }

            // Cancel any thread currently running a connection
            if (connectedThread != null)
            {
                connectedThread.Cancel();
                connectedThread = null;
            }

            // Cancel the accept thread because we only want to connect to one device
            if (acceptThread != null)
            {
                acceptThread.Cancel();
                acceptThread = null;
            }

            // Start the thread to manage the connection and perform transmissions
            connectedThread = new ConnectedThread(socket, this);
            connectedThread.Start();

            // The device name is published before the Connected state.
            _messenger.Publish(new BluetoothMeterDeviceNameMessage(this, device.Name));

            SetState(BluetoothMeterState.Connected);

        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Stop()
        {
            Android.Util.Log.Debug(TAG, "stop");

            if (connectThread != null)
            {
                connectThread.Cancel();
                connectThread = null;
            }

            if (connectedThread != null)
            {
                connectedThread.Cancel();
                connectedThread = null;
            }

            if (acceptThread != null)
            {
                acceptThread.Cancel();
                acceptThread = null;
            }

            SetState(BluetoothMeterState.None);
        }

        /// <summary>
        /// Bytes are dropped unless the state is Connected.
        /// </summary>
        public void Write(byte[] buffer)
        {
            // Create temporary object
            ConnectedThread r;
            // Synchronize a copy of the ConnectedThread
            lock(this)
            {
                if (_state != BluetoothMeterState.Connected)
                {
                     return;
                }
                // The state and thread are read under the service's lock, which Start, Connect,
                // Connected and Stop hold while they change them; the blocking stream write runs
                // without it.
                r = connectedThread;
            }
            // The buffer is cleared under the lock the reader appends under.
            lock (_readLock)
            {
                _sb.Length = 0;
            }
            // Perform the write unsynchronized
            r.Write(buffer);
        }

        public void Write(string s)
        {
            Write(Encoding.UTF8.GetBytes(s));
        }

        /// <summary>
        /// CR LF ends each command, e.g. WriteLine("X") sends the bytes of "X\r\n".
        /// </summary>
        public void WriteLine(string s)
        {
            Write(s + "\r\n");
        }

        /// <summary>
        /// Waits on a pool thread until buffered text exists, rechecking on each pulse or every 3
        /// seconds, then returns all of it and empties the buffer. It keeps waiting for as long as
        /// nothing arrives while the link is connected; once it is not, it returns what there is.
        /// </summary>
        public async Task<string> Read()
        {
            return await Task.Run(() =>
            {
                lock (_readLock)
                {
                    while(_sb.Length==0 && _state == BluetoothMeterState.Connected)
                    {
                        System.Threading.Monitor.Wait(_readLock,3000);
                    }
                    var text = _sb.ToString();
                    _sb.Length = 0;
                    // Every LF becomes CR LF, e.g. "12.3\n" becomes "12.3\r\n", while an
                    // existing "\r\n" becomes "\r\r\n".
                    return text.Replace("\n", "\r\n");
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Both failure paths go back to Listen rather than None and publish a toast text for the
        /// UI.
        /// </summary>
        private void ConnectionFailed()
        {
            SetState(BluetoothMeterState.Listen);

            // Send a message back to the Activity
            _messenger.Publish(new BluetoothMeterToastMessage(this, "Unable to connect device"));

        }

        public void ConnectionLost()
        {

            // Start drops the dead reader and listens again before setting Listen.
            Start();

            // Send a message back to the Activity
            _messenger.Publish(new BluetoothMeterToastMessage(this, "Device connection was lost"));

        }

    }
}
