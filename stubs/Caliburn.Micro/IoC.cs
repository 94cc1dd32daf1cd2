// Stand-in for Caliburn.Micro (not served here): the IoC service locator and AssemblySource
// (3.x shape). No WPF types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    /// <summary>Service locator; the bootstrapper points its delegates at the container.</summary>
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) => throw NotInitialized();

        public static Func<Type, IEnumerable<object>> GetAllInstances = service => throw NotInitialized();

        public static Action<object> BuildUp = instance => throw NotInitialized();

        public static T Get<T>(string key = null) => (T)GetInstance(typeof(T), key);

        public static IEnumerable<T> GetAll<T>() => GetAllInstances(typeof(T)).Cast<T>();

        private static Exception NotInitialized() => new InvalidOperationException("IoC is not initialized.");
    }

    /// <summary>The assemblies searched for views.</summary>
    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }
}
