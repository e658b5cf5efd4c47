/*
 * Runs publish/subscribe by reflection. Register adds objects to a list, and PostEvent calls each
 * matching OnEvent synchronously on the caller's thread. FindHandler caches the method lookup for
 * each pair of subscriber type and event type. The lock on subscribers guards both the list and
 * that cache, while the handlers themselves run outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace VelriRio {
    /// <summary>
    /// Hands each posted event at once, in registration order, to every registered object's public
    /// OnEvent method whose parameter is of the event's type.
    /// </summary>
    public class EventBus {
        /// <summary>
        /// The single shared bus that the views and view models use.
        /// </summary>
        public static EventBus Instance { get; } = new EventBus();

        private readonly List<object> subscribers = new List<object>();
        /// <summary>
        /// Also stores null for pairs with no handler, so failed lookups are cached as well.
        /// </summary>
        private readonly Dictionary<(Type, Type), MethodInfo> handlers = new Dictionary<(Type, Type), MethodInfo>();

        public void Register(object subscriber) {
            lock (subscribers) {
                // Ignores null and duplicates, so registering twice still means one delivery per
                // event.
                if (subscriber != null && !subscribers.Contains(subscriber)) {
                    subscribers.Add(subscriber);
                }
            }
        }

        public void Unregister(object subscriber) {
            lock (subscribers) {
                subscribers.Remove(subscriber);
            }
        }

        public void PostEvent(object e) {
            if (e == null) { return; }
            object[] snapshot;
            lock (subscribers) {
                snapshot = subscribers.ToArray();
            }
            // A snapshot, so handlers may register or unregister; one unregistered before its turn is skipped.
            foreach (var subscriber in snapshot) {
                MethodInfo handler;
                lock (subscribers) {
                    if (!subscribers.Contains(subscriber)) { continue; }
                    // Matching needs the parameter type to equal the event's runtime type exactly;
                    // an OnEvent that takes a base class or interface is not found.
                    handler = FindHandler(subscriber.GetType(), e.GetType());
                }
                if (handler == null) { continue; }
                try {
                    handler.Invoke(subscriber, new[] { e });
                } catch (TargetInvocationException ex) when (ex.InnerException != null) {
                    // Rethrows the handler's own exception with its original stack trace; it
                    // leaves PostEvent, and later subscribers in the snapshot don't get this
                    // event.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        private MethodInfo FindHandler(Type subscriberType, Type eventType) {
            if (!handlers.TryGetValue((subscriberType, eventType), out var handler)) {
                foreach (var method in subscriberType.GetMethods(BindingFlags.Public | BindingFlags.Instance)) {
                    var parameters = method.GetParameters();
                    if (method.Name == "OnEvent" && parameters.Length == 1 && parameters[0].ParameterType == eventType) {
                        handler = method;
                        break;
                    }
                }
                handlers[(subscriberType, eventType)] = handler;
            }
            return handler;
        }
    }
}
