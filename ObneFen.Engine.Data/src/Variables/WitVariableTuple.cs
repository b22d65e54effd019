/*
 * A tuple variable, stored as a read-only list of nullable objects on WitCollection<object?>. It
 * is laid out like the object-collection variable but is a separate class, so Is returns false
 * when the two are compared. Clone copies the list into a new array that shares the same elements,
 * and Create and the name-only constructor both start with a null list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Engine.Data.Attributes;
using ObneFen.Engine.Data.Collections;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Variables;

// ReSharper disable once RedundantExtendsListEntry
[Variable("Tuple")]
[MemoryPackable]
public partial class WitVariableTuple : WitCollection<object?>, IWitVariableFactory<WitVariableTuple>
{
	#region Methods

	/// <inheritdoc />
	public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
	{
		// check completely wrong cast
		if (modelBase is not WitVariableTuple witVariableTuple)
			return false;

		// check parent object
		if (base.Is(modelBase, tolerance) == false)
			return false;

		// compare values
		return Value.Is(witVariableTuple.Value);
	}

	/// <inheritdoc />
	public override WitVariableTuple Clone()
	{
		return new WitVariableTuple(Name, Value?.ToArray());
	}

	#endregion

	#region IWitVariableFactory<WitVariableTuple>

	public static WitVariableTuple Create(string name)
	{
		return new WitVariableTuple(name);
	}

	#endregion
	
	#region Constructor

	public WitVariableTuple(string name): this(name, null)
	{
	}

	/// <summary>
	/// MemoryPack deserializes through this constructor, passing the stored name and list to the
	/// base class.
	/// </summary>
	[MemoryPackConstructor]
	public WitVariableTuple(string name, IReadOnlyList<object?>? value) 
		: base(name, value)
	{
	}

	#endregion
}
