using System;

namespace Docker.Core.di
{
    /// <summary>
    /// Names the class the container creates when the interface is asked for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class ImplementedByAttribute : Attribute
    {
        public Type Implementation { get; }

        public ImplementedByAttribute(Type implementation)
        {
            Implementation = implementation;
        }
    }
}
