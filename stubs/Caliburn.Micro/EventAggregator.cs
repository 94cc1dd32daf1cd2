// Stand-in for Caliburn.Micro (not served here): IHandle, IEventAggregator, EventAggregator and
// PublishOnUIThread (3.x shape: Handle is void, Publish takes a marshal action). No WPF types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    /// <summary>Marker for message handlers.</summary>
    public interface IHandle { }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        /// <summary>
        /// Publishes a message; <paramref name="marshal"/> gets one action that delivers the message
        /// to every live subscriber handling its type.
        /// </summary>
        void Publish(object message, Action<Action> marshal);
    }

    /// <summary>Event aggregator holding its subscribers through weak references.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Subscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }

            lock (subscriptions)
            {
                if (subscriptions.Any(s => s.Matches(subscriber)))
                {
                    return;
                }

                subscriptions.Add(new Subscription(subscriber));
            }
        }

        public void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (marshal == null)
            {
                throw new ArgumentNullException(nameof(marshal));
            }

            Subscription[] current;
            lock (subscriptions)
            {
                current = subscriptions.ToArray();
            }

            marshal(() =>
            {
                var messageType = message.GetType();
                var dead = current.Where(s => !s.Deliver(message, messageType)).ToList();
                if (dead.Count > 0)
                {
                    lock (subscriptions)
                    {
                        subscriptions.RemoveAll(dead.Contains);
                    }
                }
            });
        }

        private sealed class Subscription
        {
            private readonly WeakReference reference;
            private readonly Dictionary<Type, MethodInfo> handlers = new Dictionary<Type, MethodInfo>();

            public Subscription(object subscriber)
            {
                reference = new WeakReference(subscriber);
                foreach (var contract in subscriber.GetType().GetInterfaces())
                {
                    if (contract.IsGenericType && contract.GetGenericTypeDefinition() == typeof(IHandle<>))
                    {
                        handlers[contract.GetGenericArguments()[0]] = contract.GetMethod("Handle");
                    }
                }
            }

            public bool Matches(object subscriber) => ReferenceEquals(reference.Target, subscriber);

            /// <summary>Returns false when the subscriber has been collected.</summary>
            public bool Deliver(object message, Type messageType)
            {
                var target = reference.Target;
                if (target == null)
                {
                    return false;
                }

                foreach (var pair in handlers)
                {
                    if (!pair.Key.IsAssignableFrom(messageType))
                    {
                        continue;
                    }

                    try
                    {
                        pair.Value.Invoke(target, new[] { message });
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        // Handler exceptions are rethrown unwrapped, with their original stack,
                        // while Caliburn.Micro invokes the method the same way but lets the
                        // TargetInvocationException propagate. Either way, the exception ends
                        // delivery to the remaining subscribers, and collected subscribers are not
                        // removed.
                        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    }
                }

                return true;
            }
        }
    }

    public static class EventAggregatorExtensions
    {
        /// <summary>Delivers the message on the UI thread (directly when there is no dispatcher).</summary>
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
            => eventAggregator.Publish(message, action => action.OnUIThread());
    }
}
