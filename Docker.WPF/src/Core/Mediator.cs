using System;
using System.Collections.Generic;

namespace Docker.Core
{
    /// <summary>
    /// Passes a value raised by one part to every handler registered by the others.
    /// </summary>
    public class Mediator<T>
    {
        private readonly List<Action<T>> _handlers = new List<Action<T>>();

        public void Register(Action<T> handler)
        {
            lock (_handlers)
            {
                _handlers.Add(handler);
            }
        }

        public void Raise(T value)
        {
            Action<T>[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToArray();
            }
            foreach (var handler in handlers)
            {
                handler(value);
            }
        }
    }
}
