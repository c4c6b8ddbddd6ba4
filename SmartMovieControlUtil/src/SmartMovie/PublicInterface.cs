using System;
using System.Collections.Generic;

namespace SmartMovie
{
    /// <summary>
    /// The process-wide service registry: each service is published under its interface type and
    /// fetched by it. Get returns null when nothing was published under that type.
    /// </summary>
    public static class PublicInterface
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static void Publish<T>(T service)
        {
            lock (_services)
            {
                _services[typeof(T)] = service;
            }
        }

        public static T Get<T>() where T : class
        {
            lock (_services)
            {
                object service;
                return _services.TryGetValue(typeof(T), out service) ? service as T : null;
            }
        }
    }

    /// <summary>
    /// Registry of the class types that implement an interface, so a caller can create its own
    /// instance of a published interface.
    /// </summary>
    public static class ClassTypeImplementingInterface
    {
        private static readonly Dictionary<Type, Type> _classTypes = new Dictionary<Type, Type>();

        public static void Publish<I>(Type classType)
        {
            if (!typeof(I).IsAssignableFrom(classType))
            {
                throw new ArgumentException(classType + " does not implement " + typeof(I));
            }
            lock (_classTypes)
            {
                _classTypes[typeof(I)] = classType;
            }
        }

        public static I CreateInstance<I>() where I : class
        {
            Type classType;
            lock (_classTypes)
            {
                if (!_classTypes.TryGetValue(typeof(I), out classType))
                {
                    return null;
                }
            }
            return (I)Activator.CreateInstance(classType, true);
        }
    }
}
