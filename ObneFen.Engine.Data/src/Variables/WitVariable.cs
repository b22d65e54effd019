/*
 * Holds one named, typed value behind a lock, so after construction every read and write goes
 * through GetValue or SetValue. The Value property, ToString and the untyped IWitVariable members
 * all route through these two methods. ToString writes the operator type taken from the concrete
 * class's attribute, then the name, and adds " = value" only when the value differs from
 * default(TValue). Is compares names only, and subclasses add their own value checks on top of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Resources;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Engine.Data.Attributes;
using ObneFen.Engine.Data.Utils;
using ObneFen.Engine.Interfaces;

using ObneFen.Common.Values;
using System.Threading;
using Lock = System.Threading.Lock;

namespace ObneFen.Engine.Data.Variables;

public abstract class WitVariable<TValue> : ModelBase, IWitVariable
{
	[MemoryPackOrder(0)]
	public string Name { get; }

	[MemoryPackOrder(1)]
	[MemoryPackAllowSerialize]
	public TValue Value
	{
		get => GetValue();
	}
	
	/// <summary>
	/// Initializes a new instance of class WitVariable with a key and value
	/// </summary>
	/// <param name="name">Variable key</param>
	/// <param name="value">Variable value</param>
	protected WitVariable(string name, TValue value)
	{
		Name = name;
		m_value = value;
	}

	private readonly Lock m_valueLock = new Lock();
	private TValue m_value;

	protected WitVariable(string name) : this(name, default!)
	{
		Name = name;
		m_value = default!;
	}

	/// <summary>
	/// Generate code
	/// </summary>
	public override string ToString()
	{
		// check value
		if (EqualityComparer<TValue>.Default.Equals(GetValue(), default))
			return GetOperatorType() + ":" + Name + ";";

		// default
		return $"{GetOperatorType()}:{Name} = {ValueString()};";
	}

	/// <summary>
	/// Subclasses override this to change how ToString prints a non-default value.
	/// </summary>
	protected virtual string ValueString()
	{
		// default
		return $"{GetValue()}";
	}

	public string GetOperatorType()
	{
		// retrieve attribute
		return AttributeUtils.GetOperatorType<OperatorAttribute>(GetType());
	}

	public void SetValue(TValue value)
	{
		using var scope = m_valueLock.EnterScope();

		// set value
		m_value = value;
	}

	public TValue GetValue()
	{
		using var scope = m_valueLock.EnterScope();

		// get value
		return m_value;
	}

	[MemoryPackIgnore]
	object? IWitVariable.Value => GetValue();

	/// <summary>
	/// Only a value that is already a TValue is stored, with no conversion. A null is accepted only
	/// when TValue can hold null: for an int variable, null returns false and leaves the value
	/// unchanged.
	/// </summary>
	bool IWitVariable.SetValue(object? value)
	{
		switch (value)
		{
			case TValue typedValue:
				SetValue(typedValue);
				return true;
			case null:
				// check if TValue can accept null
				if (default(TValue) is null)
				{
					SetValue(default!);
					return true;
				}
				return false;
			default:
				return false;
		}
	}

	/// <summary>
	/// Any WitVariable&lt;TValue&gt; with the same name matches here, whatever its value.
	/// </summary>
	public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
	{
		if (modelBase is not WitVariable<TValue> variable)
			return false;

		return Name.Is(variable.Name);
	}
}
