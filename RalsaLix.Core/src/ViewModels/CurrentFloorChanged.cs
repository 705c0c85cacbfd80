/*
 * Messenger payload announcing a change of the current floor, carrying the floor string and an
 * integer index.
 */
using Cirrious.MvvmCross.Plugins.Messenger;

namespace RalsaLix.Core.ViewModels
{
  public class CurrentFloorChanged : MvxMessage
  {
    public CurrentFloorChanged(object sender, string floor, int index)
      : base(sender)
    {
      Floor = floor;
      Index = index;
    }

    public string Floor { get; set; }
    public int Index { get; set; }
  }
}
