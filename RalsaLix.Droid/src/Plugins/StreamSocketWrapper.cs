/*
 * Captures both streams once, at construction, and keeps no reference to the socket itself, so
 * closing the socket is left to whoever created it.
 */
using System.IO;
using Android.Bluetooth;

namespace RalsaLix.Droid.Plugins
{
    /// <summary>
    /// A connected socket's two streams.
    /// </summary>
    public class StreamSocketWrapper
    {
        public StreamSocketWrapper(BluetoothSocket socket)
        {
            InputStream = socket.InputStream;
            OutputStream = socket.OutputStream;
        }

        public Stream InputStream { get; private set; }
        public Stream OutputStream { get; private set; }
    }
}
