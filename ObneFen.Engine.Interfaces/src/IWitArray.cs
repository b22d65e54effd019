using System.Collections.Generic;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents an array of parameters, e.g. an array literal given to an activity.
/// </summary>
public interface IWitArray : IWitParameter, IReadOnlyList<IWitParameter>
{
}
