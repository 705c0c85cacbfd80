// Stand-in for Android.Bluetooth: an adapter whose one bonded device is the meter stand-in,
// RFCOMM sockets whose streams deliver each write as one read, and a server socket that no
// device ever dials. No real radio.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Java.Util;

namespace Android.Bluetooth
{
    public class BluetoothAdapter : Java.Lang.Object
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        /// <summary>
        /// This stub keeps a fixed list of one device, while Android lists the devices that are
        /// actually paired.
        /// </summary>
        public ICollection<BluetoothDevice> BondedDevices { get; } = new List<BluetoothDevice> { new BluetoothDevice("ChannelMeter 3000", "00:1A:7D:DA:71:13") };

        public BluetoothDevice GetRemoteDevice(string address)
            => BondedDevices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(null, address);

        /// <summary>
        /// This stub always returns true, while Android returns false when the adapter is off.
        /// </summary>
        public bool CancelDiscovery() => true;

        /// <summary>
        /// The name and UUID are ignored here, while Android registers a service record under them.
        /// </summary>
        public BluetoothServerSocket ListenUsingRfcommWithServiceRecord(string name, UUID uuid) => new BluetoothServerSocket();
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(UUID uuid) => new BluetoothSocket(this);

        public override string ToString() => Address;
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        internal BluetoothSocket(BluetoothDevice device)
        {
            RemoteDevice = device;
        }

        public BluetoothDevice RemoteDevice { get; private set; }
        public Stream InputStream { get; private set; }
        public Stream OutputStream { get; private set; }

        /// <summary>Only a bonded device answers: the meter stand-in, on a pair of message streams.</summary>
        public void Connect()
        {
            // Any device that is not in the bonded list fails at once with an IOException here,
            // while Android tries to reach whatever device has that address.
            if (RemoteDevice.Name == null)
                throw new Java.IO.IOException("read failed, socket might closed or timeout");
            var toApp = new MessageStream();
            var toMeter = new MessageStream();
            InputStream = toApp;
            OutputStream = toMeter;
            new MeterDevice(toMeter, toApp).Start();
        }

        public void Close()
        {
            (InputStream as MessageStream)?.Close();
            (OutputStream as MessageStream)?.Close();
        }
    }

    public class BluetoothServerSocket : Java.Lang.Object
    {
        private readonly ManualResetEventSlim _closed = new ManualResetEventSlim();

        /// <summary>Waits for a device that never dials in, until closed.</summary>
        public BluetoothSocket Accept()
        {
            _closed.Wait();
            throw new Java.IO.IOException("Socket closed");
        }

        public void Close() => _closed.Set();
    }

    /// <summary>One end of a socket: each Write reaches the reader as one Read; reading a closed stream throws.</summary>
    internal class MessageStream : Stream
    {
        private readonly BlockingCollection<byte[]> _chunks = new BlockingCollection<byte[]>();
        private byte[] _rest;

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_rest == null)
            {
                try
                {
                    _rest = _chunks.Take();
                }
                catch (InvalidOperationException)
                {
                    throw new Java.IO.IOException("bt socket closed, read return: -1");
                }
            }
            var length = Math.Min(count, _rest.Length);
            Array.Copy(_rest, 0, buffer, offset, length);
            _rest = length == _rest.Length ? null : _rest.Skip(length).ToArray();
            return length;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_chunks.IsAddingCompleted)
                throw new Java.IO.IOException("Broken pipe");
            _chunks.Add(buffer.Skip(offset).Take(count).ToArray());
        }

        public override void Close() => _chunks.CompleteAdding();

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
