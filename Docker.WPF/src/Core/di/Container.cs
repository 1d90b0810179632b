/*
 * A small dependency-injection container. Get resolves a type under one lock. A cached or
 * registered instance is returned as is. An interface or abstract type is mapped to its
 * [ImplementedBy] class. A class is built through its public constructor with the most parameters,
 * each parameter resolved the same way. Every built instance is cached under both the requested
 * type and the implementation, so later requests share it. A stack of types under construction
 * detects cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Docker.Core.di
{
    /// <summary>
    /// Resolves interfaces through [ImplementedBy] and classes through their public constructor,
    /// keeping one instance per implementation type.
    /// </summary>
    public class Container
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        private readonly object _lock = new object();

        public void Register<T>(T instance)
        {
            lock (_lock)
            {
                // The instance is stored under both the static and the runtime type so asking for
                // either finds it. It must not be null, since its runtime type is read.
                _instances[typeof(T)] = instance;
                _instances[instance.GetType()] = instance;
            }
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        public object Get(Type type)
        {
            lock (_lock)
            {
                // Each top-level call gets a fresh stack. The lock covers the whole recursion, so
                // two threads never build the same type twice.
                return Resolve(type, new Stack<Type>());
            }
        }

        private object Resolve(Type type, Stack<Type> path)
        {
            if (_instances.TryGetValue(type, out var known))
            {
                return known;
            }

            var implementation = type;
            if (type.IsInterface || type.IsAbstract)
            {
                var attribute = type.GetCustomAttribute<ImplementedByAttribute>();
                if (attribute == null)
                {
                    throw new InvalidOperationException($"No implementation registered for {type}");
                }
                implementation = attribute.Implementation;
                // If the implementation was already built or registered, the interface is cached
                // to point at that same instance.
                if (_instances.TryGetValue(implementation, out known))
                {
                    _instances[type] = known;
                    return known;
                }
            }

            // If A's constructor needs B and B's needs A, the stack holds A and B when A is asked
            // for again, so this throws instead of recursing forever.
            if (path.Contains(implementation))
            {
                throw new InvalidOperationException($"Circular dependency on {implementation}");
            }
            path.Push(implementation);

            // LINQ ordering is stable, so constructors with equal parameter counts keep the order
            // GetConstructors returns.
            var constructor = implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"{implementation} has no public constructor");
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, path)).ToArray();
            var instance = constructor.Invoke(arguments);
            // The type leaves the stack only after its constructor succeeds, so a sibling
            // parameter of the same type is not taken for a cycle.
            path.Pop();

            // Cached under both keys so the interface and its class share one instance.
            _instances[implementation] = instance;
            _instances[type] = instance;
            return instance;
        }
    }
}
