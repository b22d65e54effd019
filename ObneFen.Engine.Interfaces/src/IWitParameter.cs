using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents an activity argument: a constant, a reference, an array or a condition.
/// </summary>
public interface IWitParameter : ICloneable
{
}
