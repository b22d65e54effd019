/*
 * Registration helpers for the dependency-injection container. Activity adapters, variable
 * adapters, collection adapters and resources are added as singletons. Two query helpers then read
 * back what was registered straight from the service descriptors, without building a provider.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using ObneFen.Common.Configuration;
using ObneFen.Common.Interfaces;
using ObneFen.Engine.Data.ActivityAdapters;
using ObneFen.Engine.Data.VariableAdapters;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Utils;

public static class ServicesUtils
{
    /// <summary>
    /// TActivity only limits which adapters are accepted; the adapter is registered under its own
    /// concrete type, not under an interface.
    /// </summary>
    public static void                           AddActivityAdapter<TActivity, TActivityAdapter>(
        this IServiceCollection      me)
        where TActivity        : IWitActivity
        where TActivityAdapter :WitActivityAdapterBase<TActivity>
    {
        me.AddSingleton<TActivityAdapter>();
    }

    public static void                           AddVariable<TVariable>(
        this IServiceCollection      me)
        where TVariable        : class, IWitVariable, IWitVariableFactory<TVariable>
    {
        // AddVariable and AddCollection register the same closed adapter type; they differ only in
        // the constraint, IWitVariable versus IWitCollection.
        me.AddSingleton<WitVariableAdapter<TVariable>>();
    }

    public static void                           AddCollection<TCollection>(
        this IServiceCollection      me)
        where TCollection      : class, IWitCollection, IWitVariableFactory<TCollection>
    {
        me.AddSingleton<WitVariableAdapter<TCollection>>();
    }

    public static void                           AddResources<TResource>(
        this IServiceCollection      me) 
        where TResource : class
    {
        // GetCallingAssembly gives the assembly whose code called AddResources. Each call adds
        // another IResources instance rather than replacing one, and GetAllInstances<IResources>
        // returns all of them.
        me.AddSingleton<IResources>(new ResourcesBase<TResource>(Assembly.GetCallingAssembly()));
    }

    /// <summary>
    /// The service types registered in the collection that are a TService, each once, in registration order.
    /// </summary>
    public static IReadOnlyList<Type>            GetAllTypes<TService>(
        this IServiceCollection      me)
    {
        // The match is on ServiceType, so subtypes count. For example, the WitVariableAdapter<T>
        // types added by AddVariable are found by GetAllTypes<IWitVariableAdapter>.
        return me.Select(descriptor => descriptor.ServiceType).
            Where(type => typeof(TService).IsAssignableFrom(type)).
            Distinct().
            ToList();
    }

    /// <summary>
    /// The instances registered as TService (e.g. the resources added by AddResources).
    /// </summary>
    public static IEnumerable<TService>          GetAllInstances<TService>(
        this IServiceCollection      me)
    {
        // Keyed descriptors are filtered out first, because reading ImplementationInstance on them
        // throws. Registrations by type or factory have a null instance and are dropped by OfType.
        // ToList fixes the result, so later registrations do not appear in it.
        return me.Where(descriptor => descriptor.ServiceType == typeof(TService) && !descriptor.IsKeyedService).
            Select(descriptor => descriptor.ImplementationInstance).
            OfType<TService>().
            ToList();
    }
}
