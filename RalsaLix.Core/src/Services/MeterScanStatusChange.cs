/*
 * Messenger message that carries its sender and whether a meter scan is currently running.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace RalsaLix.Core.Services
{
    public class MeterScanStatusChange : MvxMessage
    {
        public MeterScanStatusChange(object sender, bool isScanning)
            : base(sender)
        {
            IsScanning = isScanning;
        }

        public bool IsScanning { get; set; }
    }
}
