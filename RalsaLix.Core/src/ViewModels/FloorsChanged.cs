/*
 * Messenger message that carries an array of floor names to subscribers; the array is stored as
 * given, not copied.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace RalsaLix.Core.ViewModels
{
    public class FloorsChanged : MvxMessage
    {
        public FloorsChanged(object sender, string[] floors) : base(sender)
        {
            Floors = floors;
        }

        public string[] Floors { get; set; }
    }
}
