// Stand-in for Caliburn.Micro 3's event aggregator, container and UI-thread marshalling, written
// from ElriNor's calls. No WPF type is used here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public interface IHandle<TMessage>
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void Publish(object message, Action<Action> marshal);
    }

    /// <summary>
    /// Delivers a message to every subscriber that handles its type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// Subscribers are held by strong references and there is no Unsubscribe, so a subscriber
        /// stays reachable as long as the aggregator; Caliburn.Micro's EventAggregator holds weak
        /// references and has Unsubscribe.
        /// </summary>
        private readonly List<object> subscribers = new List<object>();

        public void Subscribe(object subscriber)
        {
            lock (subscribers)
            {
                if (!subscribers.Contains(subscriber))
                {
                    subscribers.Add(subscriber);
                }
            }
        }

        public void Publish(object message, Action<Action> marshal)
        {
            object[] targets;
            lock (subscribers)
            {
                targets = subscribers.ToArray();
            }
            marshal(() =>
            {
                foreach (var subscriber in targets)
                {
                    foreach (var handler in subscriber.GetType().GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)
                            && i.GetGenericArguments()[0].IsInstanceOfType(message)))
                    {
                        try
                        {
                            handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
                        }
                        catch (TargetInvocationException e)
                        {
                            throw e.InnerException;
                        }
                    }
                }
            });
        }
    }

    public static class EventAggregatorExtensions
    {
        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }
    }

    /// <summary>
    /// Runs actions on the UI thread: inline until the bootstrapper points it at the dispatcher.
    /// </summary>
    public static class Execute
    {
        private static Action<Action> executor = action => action();

        public static void SetUIThreadMarshaller(Action<Action> marshaller)
        {
            executor = marshaller;
        }

        public static void OnUIThread(Action action)
        {
            executor(action);
        }
    }

    /// <summary>
    /// Hands out what is registered, building classes through their widest constructor.
    /// </summary>
    public class SimpleContainer
    {
        private readonly List<KeyValuePair<Type, Func<object>>> entries = new List<KeyValuePair<Type, Func<object>>>();

        public SimpleContainer Instance<TService>(TService instance)
        {
            entries.Add(new KeyValuePair<Type, Func<object>>(typeof(TService), () => instance));
            return this;
        }

        public SimpleContainer Singleton<TService, TImplementation>() where TImplementation : TService
        {
            object singleton = null;
            entries.Add(new KeyValuePair<Type, Func<object>>(typeof(TService),
                () => singleton ?? (singleton = Build(typeof(TImplementation)))));
            return this;
        }

        public SimpleContainer Singleton<TImplementation>()
        {
            return Singleton<TImplementation, TImplementation>();
        }

        /// <summary>
        /// key is ignored here, unlike Caliburn.Micro's SimpleContainer, which also matches
        /// registrations on key when one is given.
        /// </summary>
        public object GetInstance(Type service, string key)
        {
            var entry = entries.FirstOrDefault(e => e.Key == service);
            return entry.Value?.Invoke();
        }

        public IEnumerable<object> GetAllInstances(Type service)
        {
            return entries.Where(e => e.Key == service).Select(e => e.Value()).ToList();
        }

        /// <summary>
        /// Sets each writable property whose type is registered.
        /// </summary>
        public void BuildUp(object instance)
        {
            // Every writable property of a registered type is set here; Caliburn.Micro's BuildUp
            // injects only interface-typed properties.
            foreach (var property in instance.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var value = GetInstance(property.PropertyType, null);
                if (value != null)
                {
                    property.SetValue(instance, value);
                }
            }
        }

        private object Build(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
