/*
 * Adds non-mutating append helpers: each With calls Clone on the collection, adds the item to the
 * returned copy and returns that copy, so the receiver is never passed to Add.
 */
using ObneFen.Engine.Data.Activities;
using ObneFen.Engine.Data.Variables;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Utils;

public static class ActivitiesUtils
{
    /// <summary>
    /// Calls can be chained, for example acts.With(a).With(b), which clones twice.
    /// </summary>
    public static WitActivityCollection With(
        this   WitActivityCollection me,
        IWitActivity                 activity)
    {
        var result = me.Clone();
        
        result.Add(activity);
        
        return result;
    }

    public static WitVariableCollection With(
        this WitVariableCollection  me,
        IWitVariable                variable)
    {
        var result = me.Clone();
        
        result.Add(variable);
        
        return result;
    }
}
