/*
 * Keeps lookup tables from operator-type strings to the adapters that parse, process and benchmark
 * activities and parse variables. Registration resolves each given type from the service provider
 * and files it under the string that AttributeUtils derives from its first generic IWitActivity or
 * IWitVariable argument. Later lookups derive the same string from an activity's runtime type or a
 * generic argument and return the matching adapter, or throw when none was registered. The four
 * dictionaries and two name lists are shared state that only registration adds to and only Clear
 * empties.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using ObneFen.Common.Exceptions;
using ObneFen.Common.Interfaces;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;
using ObneFen.Engine.Shared.Services;

namespace ObneFen.Engine.Shared.Managers;

public sealed class ControllerManager : IWitControllerManager
{
    /// <summary>
    /// Keyed by operator-type string; an activity's key appears in this and the processor and
    /// benchmark registries together, because registration adds all three in one step.
    /// </summary>
    private readonly Dictionary<string, IWitActivityAdapter> _activityRegistry;
    private readonly Dictionary<string, IWitVariableAdapter> _variableRegistry;
    private readonly Dictionary<string, IWitProcessingAdapter> _processorRegistry;
    private readonly Dictionary<string, IWitBenchmarkAdapter> _benchmarkRegistry;
    /// <summary>
    /// Registration order of activity keys, exposed through RegisteredActivities.
    /// </summary>
    private readonly List<string> _registeredActivities;
    private readonly List<string> _registeredVariables;
    
    private readonly IServiceProvider _serviceProvider;
    private readonly IResources _resources;
    
//--------------------------------------------------------------------------------------------------
#region CONSTRUCTOR

    public ControllerManager(IServiceProvider serviceProvider,  IResources resources)
    {
       _serviceProvider = serviceProvider;
       _resources       = resources;
       
       // All registries start empty, so every lookup throws until RegisterActivities or
       // RegisterVariables has run.
       _activityRegistry = new Dictionary<string, IWitActivityAdapter>();
       _variableRegistry = new Dictionary<string, IWitVariableAdapter>();
       _processorRegistry = new Dictionary<string, IWitProcessingAdapter>();
       _benchmarkRegistry = new Dictionary<string, IWitBenchmarkAdapter>();
       _registeredActivities = new List<string>();
       _registeredVariables = new List<string>();
    }
    
#endregion
//--------------------------------------------------------------------------------------------------
#region METHODS

    public IWitProcessingAdapter Processor<TActivity>(TActivity activityObj) where TActivity : IWitActivity
    {
        // The key comes from activityObj.GetType(), so the runtime type decides the adapter even
        // when TActivity is only an interface.
        return Processor(OperatorType(activityObj));
    }
    
    public IWitProcessingAdapter Processor(string activityName)
    {            
        if(_processorRegistry.TryGetValue(activityName, out var processor))
            return processor;

        // An unregistered name throws ExceptionOf with resource message 5001 followed by the name,
        // rather than returning null.
        throw new ExceptionOf<IWitProcessingAdapter>(_resources.Exceptions[5001] + " " + activityName);
    }
    
    public IWitBenchmarkAdapter Benchmark<TActivity>(TActivity activityObj) where TActivity : IWitActivity
    {
        return Benchmark(OperatorType(activityObj));
    }
    
    public IWitBenchmarkAdapter Benchmark<TActivity>() where TActivity : IWitActivity
    {
        // Unlike the overload that takes an instance, this one uses the static type TActivity, so
        // it needs a concrete attributed type.
        return Benchmark(OperatorType<TActivity>());
    }
    
    public IWitBenchmarkAdapter Benchmark(string activityName)
    {            
        if(_benchmarkRegistry.TryGetValue(activityName, out var benchmark))
            return benchmark;

        throw new ExceptionOf<IWitBenchmarkAdapter>(_resources.Exceptions[5001] + " " + activityName);
    }
    
    public  IWitActivityAdapter ActivityParser(string operatorName)
    {
        if (_activityRegistry.TryGetValue(operatorName, out var adapter))
            return adapter;

        throw new ExceptionOf<IWitActivityAdapter>(_resources.Exceptions[5001] + " " + operatorName);
    }
    
    public IWitVariableAdapter VariableParser(string operatorName)
    {
        if (_variableRegistry.TryGetValue(operatorName, out var adapter))
            return adapter;

        throw new ExceptionOf<IWitVariableAdapter>(_resources.Exceptions[5001] + " " + operatorName);
    }

    public void RegisterActivities(IReadOnlyList<Type> activities)
    {
        foreach (var activity in activities)
        {
            // The same service type is resolved three times and each result is cast separately;
            // GetRequiredService throws if the type is not registered, and a failed cast yields
            // null.
            var witActivity = _serviceProvider.GetRequiredService(activity) as IWitActivityAdapter;
            var processor = _serviceProvider.GetRequiredService(activity) as IWitProcessingAdapter;
            var benchmark = _serviceProvider.GetRequiredService(activity) as IWitBenchmarkAdapter;

            // A type is registered only if its resolved objects implement all three adapter
            // interfaces; otherwise it is skipped silently.
            if (witActivity != null && processor != null && benchmark != null)
            {
                // The key type is the first generic argument assignable to IWitActivity, not the
                // adapter type itself; types with none are skipped.
                var operatorType = activity.GetFirstGenericTypeOf<IWitActivity>();

                if (operatorType != null)
                {
                    // Dictionary.Add throws ArgumentException on a duplicate key, so registering
                    // two adapters for one operator type, or registering twice without Clear,
                    // stops the loop and leaves earlier types from the same call registered.
                    _activityRegistry.Add(OperatorType(operatorType), witActivity);
                    _processorRegistry.Add(OperatorType(operatorType), processor);
                    _benchmarkRegistry.Add(OperatorType(operatorType), benchmark);
                    _registeredActivities.Add(OperatorType(operatorType));
                }
            }
        }
    }
    
    public void RegisterVariables(IReadOnlyList<Type> variables)
    {
        foreach (var witVariable in variables)
        {
            var adapter = _serviceProvider.GetRequiredService(witVariable) as IWitVariableAdapter;

            if (adapter != null)
            {
               // As with activities, the key is the first generic argument implementing
               // IWitVariable, and types lacking one are ignored.
               var operatorType = witVariable.GetFirstGenericTypeOf<IWitVariable>();
                    
               if(operatorType != null)
               {
                  _variableRegistry.Add(OperatorType(operatorType), adapter);
                  _registeredVariables.Add(OperatorType(operatorType));
               }
            }
        }
    }
    
    public double EstimateWork(IWitActivity activity, IWitVariablesCollection pool)
    {
        // Resolves by the activity's runtime type, so an unregistered activity throws here before
        // any estimate is made.
        var benchmark = Benchmark(activity);
        
        return benchmark.EstimateWork(activity, pool);
    }
    
    public async Task<IWitProcessingStatus> Process(Guid engineId, Guid jobId, IWitActivity activity,
        IWitActivityStatus activityStatus, IWitVariablesCollection pool, bool reportProgress)
    {
       // The processing adapter is looked up on every call; lookup failure throws synchronously
       // inside this async method and surfaces through the returned task.
       return await Processor(activity).Process(engineId, jobId, activity, activityStatus, pool, reportProgress);
    }
    
    /// <summary>
    /// Empties every registry so that the register methods can run again without duplicate-key
    /// errors.
    /// </summary>
    public void Clear()
    {
       _processorRegistry.Clear();
       _activityRegistry.Clear();
       _variableRegistry.Clear();
       _benchmarkRegistry.Clear();
       _registeredActivities.Clear();
       _registeredVariables.Clear();
    }

    #endregion
    //--------------------------------------------------------------------------------------------------
    #region UTILS
    
    private string OperatorType(IWitOperator activity)
    {
        return AttributeUtils.GetOperatorType<Data.Attributes.OperatorAttribute>(activity.GetType());
    }
    
    private string OperatorType<TOperator>() where TOperator : IWitOperator
    {
        return AttributeUtils.GetOperatorType<Data.Attributes.OperatorAttribute>(typeof(TOperator));
    }
    
    private string OperatorType(Type operatorType)
    {
        return AttributeUtils.GetOperatorType<Data.Attributes.OperatorAttribute>(operatorType);
    }   

    #endregion
    //--------------------------------------------------------------------------------------------------
    #region PROPERTIES

    public IReadOnlyList<string> RegisteredActivities => _registeredActivities.ToList();

    #endregion
}
