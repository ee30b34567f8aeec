// Stand-in for Prism (Prism.Core, Prism.Events): event aggregator with PubSubEvent<T>, published synchronously on the publisher's thread.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        /// <summary>The one instance of TEvent in this aggregator.</summary>
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out var existing))
                {
                    // Unlike Prism's EventAggregator, which hands each new event the
                    // synchronization context it was built on, this stub gives none, so an event
                    // here has no way to reach the UI thread.
                    existing = new TEvent();
                    _events.Add(typeof(TEvent), existing);
                }

                return (TEvent)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    /// <summary>
    /// Subscribers are held weakly (like Prism's default): a subscriber object that is otherwise
    /// unreferenced stops receiving the event. Static handlers are held strongly.
    /// </summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// Returns nothing in this stub, while Prism's Subscribe returns a SubscriptionToken; there
        /// is also no overload taking a thread option, a filter or a flag to keep the subscriber
        /// alive.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            lock (_subscriptions)
                _subscriptions.Add(new Subscription(action));
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            if (action == null)
                return;

            lock (_subscriptions)
            {
                var index = _subscriptions.FindIndex(s => s.Matches(action));
                if (index >= 0)
                    _subscriptions.RemoveAt(index);
            }
        }

        public void Publish(TPayload payload)
        {
            var actions = new List<Action<TPayload>>();
            lock (_subscriptions)
            {
                for (var i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    var action = _subscriptions[i].GetAction();
                    if (action == null)
                        _subscriptions.RemoveAt(i);
                    else
                        actions.Insert(0, action);
                }
            }

            foreach (var action in actions)
                action(payload);
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> _static;
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public Subscription(Action<TPayload> action)
            {
                _method = action.Method;
                if (action.Target == null)
                    _static = action;
                else
                    _target = new WeakReference(action.Target);
            }

            public Action<TPayload> GetAction()
            {
                if (_static != null)
                    return _static;

                var target = _target.Target;
                return target == null ? null : (Action<TPayload>)_method.CreateDelegate(typeof(Action<TPayload>), target);
            }

            public bool Matches(Action<TPayload> action)
            {
                if (action.Method != _method)
                    return false;
                return _static != null ? action.Target == null : ReferenceEquals(_target.Target, action.Target);
            }
        }
    }
}
