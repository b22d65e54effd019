/*
 * Wraps any object as a named variable. Is needs the same concrete class, a matching name and
 * values that pass Check. Clone builds a new variable with the same name that holds the same
 * object reference, and Create starts one with a null value.
 */
using System;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Attributes;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Variables;

[Variable("Object")]
public class WitVariableObject : WitVariable<object>, IWitVariableFactory<WitVariableObject>
{
	public WitVariableObject(string name) : base(name)
	{
	}

	public WitVariableObject(string name, object value) : base(name, value)
	{
	}

	/// <inheritdoc />
	public override bool Is(Common.Abstract.ModelBase modelBase, double tolerance = TOLERANCE)
	{
		// check completely wrong cast
		if (modelBase is not WitVariableObject witVariableObject)
			return false;

		// check parent object
		if (base.Is(modelBase, tolerance) == false)
			return false;

		// compare values
		return Value.Check(witVariableObject.Value);
	}

	/// <inheritdoc />
	public override WitVariableObject Clone()
	{
		return new WitVariableObject(Name, GetValue());
	}

	#region IWitVariableFactory<WitVariableObject>

	public static WitVariableObject Create(string name)
	{
		return new WitVariableObject(name);
	}

	#endregion
}
