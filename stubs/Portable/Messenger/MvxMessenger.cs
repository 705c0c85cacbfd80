// Stand-in for MvvmCross's Messenger plugin (Cirrious.MvvmCross.Plugins.Messenger): messages
// by type, delivered on the publishing thread or the main thread; a weak subscription lives
// as long as its token.
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; private set; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    public sealed class MvxSubscriptionToken
    {
        internal MvxSubscriptionToken(Guid id, object deliveryAction)
        {
            Id = id;
            DeliveryAction = deliveryAction;
        }

        public Guid Id { get; private set; }

        // Keeps a weakly held action alive for as long as the token is referenced.
        internal object DeliveryAction { get; private set; }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private class Subscription
        {
            public Guid Id;
            public Func<Action<MvxMessage>> Action;
            public bool OnMainThread;
        }

        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        /// <summary>
        /// The tag is accepted but not stored with the subscription, whereas MvvmCross keeps it so
        /// that subscriptions can be counted by tag.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add(deliveryAction, reference, false);

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add(deliveryAction, reference, true);

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, bool onMainThread) where TMessage : MvxMessage
        {
            Func<Action<MvxMessage>> action;
            if (reference == MvxReference.Strong)
            {
                action = () => m => deliveryAction((TMessage)m);
            }
            else
            {
                var weak = new WeakReference<Action<TMessage>>(deliveryAction);
                action = () =>
                {
                    Action<TMessage> target;
                    return weak.TryGetTarget(out target) ? m => target((TMessage)m) : (Action<MvxMessage>)null;
                };
            }
            var subscription = new Subscription { Id = Guid.NewGuid(), Action = action, OnMainThread = onMainThread };
            lock (_subscriptions)
            {
                List<Subscription> list;
                if (!_subscriptions.TryGetValue(typeof(TMessage), out list))
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                list.Add(subscription);
            }
            return new MvxSubscriptionToken(subscription.Id, deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            if (subscriptionToken == null)
                return;
            lock (_subscriptions)
            {
                List<Subscription> list;
                if (_subscriptions.TryGetValue(typeof(TMessage), out list))
                    list.RemoveAll(s => s.Id == subscriptionToken.Id);
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Subscription> list;
            lock (_subscriptions)
            {
                // Subscribers are looked up by the message's runtime type, whereas MvvmCross uses
                // typeof(TMessage) and falls back to the runtime type only when TMessage is
                // MvxMessage itself.
                if (!_subscriptions.TryGetValue(message.GetType(), out list))
                    return;
                list.RemoveAll(s => s.Action() == null);
                list = list.ToList();
            }
            foreach (var subscription in list)
            {
                var action = subscription.Action();
                if (action == null)
                    continue;
                IMvxMainThreadDispatcher dispatcher;
                if (subscription.OnMainThread && Mvx.TryResolve(out dispatcher))
                    dispatcher.RequestMainThreadAction(() => action(message));
                else
                    action(message);
            }
        }
    }
}
