/*
 * Marks a class with a service lifetime, singleton by default. It can be applied only once per
 * class and is not inherited.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace CylaRix;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class RegisterViewModelAttribute : Attribute
{
    public ServiceLifetime Lifetime { get; }

    public RegisterViewModelAttribute(
        ServiceLifetime lifetime = ServiceLifetime.Singleton)
    {
        Lifetime = lifetime;
    }
}
