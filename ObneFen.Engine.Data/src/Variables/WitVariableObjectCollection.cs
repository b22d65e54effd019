/*
 * A variable that holds a read-only list of nullable objects, built on WitCollection<object?>. Is
 * needs the same concrete class, the base check to pass and the two lists to pass Is. Clone copies
 * the list into a new array, so the clone has its own list while the element objects stay shared,
 * and a null list stays null. Create and the one-argument constructor both start with a null list.
 */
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
[Variable("ObjectCollection")]
[MemoryPackable]
public partial class WitVariableObjectCollection : WitCollection<object?>, IWitVariableFactory<WitVariableObjectCollection>
{
	#region Methods

	/// <inheritdoc />
	public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
	{
		// check completely wrong cast
		if (modelBase is not WitVariableObjectCollection witVariableObjectCollection)
			return false;

		// check parent object
		if (base.Is(modelBase, tolerance) == false)
			return false;

		// compare values
		return Value.Is(witVariableObjectCollection.Value);
	}

	/// <inheritdoc />
	public override WitVariableObjectCollection Clone()
	{
		return new WitVariableObjectCollection(Name, Value?.ToArray());
	}

	#endregion

	#region IWitVariableFactory<WitVariableObjectCollection>

	public static WitVariableObjectCollection Create(string name)
	{
		return new WitVariableObjectCollection(name);
	}

	#endregion
	
	#region Constructor

	public WitVariableObjectCollection(string name): this(name, null)
	{
	}

	/// <summary>
	/// MemoryPack rebuilds instances through this constructor from the stored name and list.
	/// </summary>
	[MemoryPackConstructor]
	public WitVariableObjectCollection(string name, IReadOnlyList<object?>? value) 
		: base(name, value)
	{
	}

	#endregion
}
