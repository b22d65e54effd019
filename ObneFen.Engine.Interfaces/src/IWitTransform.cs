/*
 * Defines a function activity that also holds a second activity as its transformer.
 */
using System;

namespace ObneFen.Engine.Interfaces;

/// <summary>
/// Represents a transform.
/// </summary>
public interface IWitTransform : IWitFunction, IWitActivity, IWitOperator, ICloneable
{
    void SetTransformer(IWitActivity transformer);

    IWitActivity Transformer { get; }
}
