/*
 * Opens an RFCOMM connection to one Bluetooth device and wraps the connected socket in a
 * StreamSocketWrapper.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.Util;
using RalsaLix.Core.Plugins;
using Cirrious.CrossCore;

namespace RalsaLix.Droid.Plugins
{
    public class BluetoothPlugin : IBluetoothPlugin
    {
        private readonly BluetoothDevice _device;
        private BluetoothSocket _socket;
        private StreamSocketWrapper _socketWrapper;
        private static readonly UUID SppUuid = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");
        
        public BluetoothPlugin(BluetoothDevice device)
        {
            _device = device;
        }

        public async Task ConnectAsync()
        {
            // Connect blocks until the link is up or it throws, so the whole sequence runs on a
            // pool thread. A failure surfaces as an exception from the awaited task and leaves
            // _socketWrapper unset.
            await Task.Run(() =>
            {
                _socket = _device.CreateRfcommSocketToServiceRecord(SppUuid);
                _socket.Connect();
                _socketWrapper = new StreamSocketWrapper(_socket);
            });
        }
    }
}
