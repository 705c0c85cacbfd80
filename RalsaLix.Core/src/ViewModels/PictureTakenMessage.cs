/*
 * Messenger message sent when a picture is taken; it carries a title and a name, both stored as
 * given.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace RalsaLix.Core.ViewModels
{
    public class PictureTakenMessage : MvxMessage
    {
        public PictureTakenMessage(object sender, string title, string name) : base(sender)
        {
            Title = title;
            Name = name;
        }

        public string Title { get; set; }
        public string Name { get; set; }
    }
}
