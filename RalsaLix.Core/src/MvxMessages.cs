/*
 * Defines messenger payloads and a converter that turns a message type name into a command. When
 * the command runs, it resolves the messenger and builds the named message type by reflection. The
 * converter is passed as the sender and the binding parameter as the second argument, and the new
 * message is then published. Both delete messages match that two-argument constructor and cast the
 * parameter to their item type.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using RalsaLix.Core.Models;
using System.Windows.Input;
using Cirrious.CrossCore.Converters;
using System.Globalization;
using System;

namespace RalsaLix.Core
{
  public class SignatureSavedMessage : MvxMessage
  {
    public SignatureSavedMessage(object sender, string id, string key, string name, string filename)
      : base(sender)
    {
      Id = id;
      Key = key;
      Name = name;
      Filename = filename;
    }

    public string Id { get; set; }
    public string Key { get; set; }
    public string Name { get; set; }
    public string Filename { get; set; }
  }

  public class CommandToMessageValueConverter : MvxValueConverter<string, ICommand>
  {
    protected override ICommand Convert(string typeName, Type targetType, object parameter, CultureInfo culture)
    {
      return new MvxCommand(() =>
      {
        var messenger = Mvx.Resolve<IMvxMessenger>();
        // A name that Type.GetType cannot resolve, or a type without a matching two-argument
        // constructor, fails only when the command executes.
        var message = (MvxMessage)Activator.CreateInstance(Type.GetType(typeName), this, parameter);
        messenger.Publish(message);
      });
    }
  }

  public class RoomChangeDeleteMessage : MvxMessage
  {
    public RoomChangeDeleteMessage(object sender, object item)
      : base(sender)
    {
      RoomChange = (RoomChange)item;
    }
    public RoomChange RoomChange { get; set; }
  }

  public class ChannelScanDeleteMessage : MvxMessage
  {
    public ChannelScanDeleteMessage(object sender, object item)
      : base(sender)
    {
      ChannelScan = (ChannelScan)item;
    }
    public ChannelScan ChannelScan { get; set; }
  }
}
