/*
 * Messenger message announcing a JSON change. It carries an id, a key, a full JObject and a second
 * JObject of changes, all stored as given with public setters.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Newtonsoft.Json.Linq;

namespace RalsaLix.Core.ViewModels
{
    public class JsonChangedMessage : MvxMessage
    {
        public JsonChangedMessage(object sender, string id, string key, JObject jObject, JObject changed) : base(sender)
        {
            Id = id;
            Key = key;
            JObject = jObject;
            Changed = changed;
        }

        public string Id { get; set; }
        public string Key { get; set; }
        public JObject JObject { get; set; }
        public JObject Changed { get; set; }
    }
}
