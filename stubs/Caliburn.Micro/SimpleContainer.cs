// Stand-in for Caliburn.Micro (not served here): SimpleContainer, a small dependency container
// (3.x shape). No WPF types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    /// <summary>
    /// Registrations are looked up by service type and key; the last registration for a pair wins in
    /// <see cref="GetInstance"/>. Unregistered services resolve to null.
    /// </summary>
    public class SimpleContainer
    {
        private readonly List<Registration> registrations = new List<Registration>();

        public void RegisterPerRequest(Type service, string key, Type implementation)
            => RegisterHandler(service, key, container => container.BuildInstance(implementation));

        public void RegisterSingleton(Type service, string key, Type implementation)
        {
            var gate = new object();
            object singleton = null;
            RegisterHandler(service, key, container =>
            {
                lock (gate)
                {
                    return singleton ?? (singleton = container.BuildInstance(implementation));
                }
            });
        }

        public void RegisterHandler(Type service, string key, Func<SimpleContainer, object> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            lock (registrations)
            {
                registrations.Add(new Registration(service, key, handler));
            }
        }

        public SimpleContainer Singleton<TImplementation>(string key = null)
        {
            RegisterSingleton(typeof(TImplementation), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer Singleton<TService, TImplementation>(string key = null) where TImplementation : TService
        {
            RegisterSingleton(typeof(TService), key, typeof(TImplementation));
            return this;
        }

        public SimpleContainer PerRequest<TImplementation>(string key = null)
        {
            RegisterPerRequest(typeof(TImplementation), key, typeof(TImplementation));
            return this;
        }

        /// <summary>Returns the registered instance, or null when nobody registered the service.</summary>
        public object GetInstance(Type service, string key) => Find(service, key)?.Handler(this);

        public IEnumerable<object> GetAllInstances(Type service)
        {
            Registration[] matches;
            lock (registrations)
            {
                matches = registrations.Where(r => r.Service == service).ToArray();
            }

            return matches.Select(r => r.Handler(this)).ToList();
        }

        /// <summary>Sets the public settable properties whose type is registered.</summary>
        public void BuildUp(object instance)
        {
            if (instance == null)
            {
                return;
            }

            var properties = instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0);
            foreach (var property in properties)
            {
                // Caliburn.Micro injects only readable interface-typed properties; this stub fills
                // any settable property whose type has an unkeyed registration.
                if (Find(property.PropertyType, null) != null)
                {
                    property.SetValue(instance, GetInstance(property.PropertyType, null), null);
                }
            }
        }

        /// <summary>Creates the type through its constructor with the most parameters, resolving each.</summary>
        protected object BuildInstance(Type type)
        {
            // Caliburn.Micro prefers the constructor with the most resolvable parameters and falls
            // back to Activator.CreateInstance. Here the longest constructor wins, unresolved
            // parameters get null, and a type without a public constructor throws.
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
            {
                throw new InvalidOperationException("No public constructor on " + type.FullName + ".");
            }

            var args = constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray();
            try
            {
                return constructor.Invoke(args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private Registration Find(Type service, string key)
        {
            lock (registrations)
            {
                for (int i = registrations.Count - 1; i >= 0; i--)
                {
                    var r = registrations[i];
                    if ((service == null || r.Service == service) && r.Key == key)
                    {
                        return r;
                    }
                }

                return null;
            }
        }

        private sealed class Registration
        {
            public Registration(Type service, string key, Func<SimpleContainer, object> handler)
            {
                Service = service;
                Key = key;
                Handler = handler;
            }

            public Type Service { get; }

            public string Key { get; }

            public Func<SimpleContainer, object> Handler { get; }
        }
    }
}
