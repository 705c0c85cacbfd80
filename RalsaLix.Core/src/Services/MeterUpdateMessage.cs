/*
 * Carries one meter reading to subscribers, together with scan progress: the scan sends the number
 * of readings so far and the plan's channel count, while the live feed sends 0 and 0.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace RalsaLix.Core.Services
{
    public class MeterUpdateMessage : MvxMessage
    {
        public MeterUpdateMessage(object sender,MeterData data,int index,int count)
            : base(sender)
        {
            Data = data;
            Index = index;
            Count = count;
        }

        public MeterData Data { get; set; }
        public int Index { get; set; }
        public int Count { get; set; }
    }
}
