/*
 * Keeps variables in a concurrent dictionary keyed by each variable's Name and offers typed
 * lookups over them. Add keeps the first variable stored under a name and ignores later ones. Join
 * builds a new collection, while Merge adds into this one and returns it. Every Try accessor
 * except TryRemove starts with TryGetVariable, then reads or writes through the variable's own
 * accessors. Clone gives the copy its own clone of each variable.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using MemoryPack;
using ObneFen.Common.Abstract;
using ObneFen.Common.Collections;
using ObneFen.Common.Values;
using ObneFen.Engine.Data.Collections;
using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.Variables;

[MemoryPackable]
public partial class WitVariableCollection : ModelBase, IWitVariablesCollection
{
	#region Attributes

	/// <summary>
	/// The operator variables
	/// </summary>
	[MemoryPackOrder(0)]
	public IReadOnlyDictionary<string, IWitVariable> Items => m_items;

	private readonly ConcurrentDictionary<string, IWitVariable> m_items;

	#endregion
	#region ModelBase

	/// <summary>
	/// Compares the current object with another object of the same type
	/// </summary>
	/// <param name="modelBase">ModelBase to compare with current ModelBase</param>
	/// <param name="tolerance">Maximum percentage variation to be tolerated on floating point values</param>
	/// <returns>True if both object are the same, false otherwise</returns>
	public override bool Is(ModelBase modelBase, double tolerance = TOLERANCE)
	{
		// check completely wrong cast
		if (modelBase is not WitVariableCollection witVariableCollection)
			return false;

		// check comparable variables
		return m_items.Is(witVariableCollection.m_items);
	}
	#endregion

	#region Methods

	public WitVariableCollection()
	{
		// initialization
		m_items = new ConcurrentDictionary<string, IWitVariable>();
	}

	/// <summary>
	/// Both MemoryPack and Join use this constructor. It copies the pairs into a new dictionary, so
	/// adding to or removing from one collection never changes the other.
	/// </summary>
	[MemoryPackConstructor]
	private WitVariableCollection(IReadOnlyDictionary<string, IWitVariable> items)
	{
		// initialization
		m_items = new ConcurrentDictionary<string, IWitVariable>(items);
	}

	/// <inheritdoc />
	public override WitVariableCollection Clone()
	{
		// duplicate items
		return new WitVariableCollection(m_items.ToDictionary(pair => pair.Key,
		                                                      pair => (IWitVariable) pair.Value.Clone()));
	}

	public void Add(IWitVariable variable) => m_items.TryAdd(variable.Name, variable);

	/// <inheritdoc />
	public IWitVariablesCollection Join(IEnumerable<IWitVariable> variables)
	{
		// Only the dictionary entries are copied, so the joined collection and this one share the
		// same variable objects, and setting a value in one is seen in both.
		var collection = new WitVariableCollection(m_items);
		
		foreach (var variable in variables)
			collection.Add(variable);
		
		return collection;
	}

	/// <inheritdoc />
	public IWitVariablesCollection Merge(IEnumerable<IWitVariable> variables)
	{
		foreach (var variable in variables)
			Add(variable);
		
		return this;
	}

	public bool Contains(string variableKey) => m_items.ContainsKey(variableKey);

	private bool TryGetVariable<TVariable>(string key, out TVariable? variable)
		where TVariable : class, IWitVariable
	{
		// Empty keys are turned away here, and so are null keys, which
		// ConcurrentDictionary.TryGetValue would throw on.
		if (string.IsNullOrEmpty(key) || m_items.TryGetValue(key, out IWitVariable? variableTyped) == false)
		{
			variable = null;
			return false;
		}

		// A variable stored under the key but of another type gives false with a null result, the
		// same as a missing key.
		variable = variableTyped as TVariable;

		return variable != null;
	}

	/// <inheritdoc />
	public bool TryGetValue<TValue>(string key, out TValue? value)
	{
		value = default;
		
		// retrieve variable
		if (this.TryGetVariable<IWitVariable>(key, out var variable) == false)
			return false;
		
		// retrieve variable value
		switch (variable?.Value)
		{
			// The match is on the runtime value, so a found variable whose value is null never
			// matches and returns false.
			case TValue typedValue:
				value = typedValue;
				return true;
			default:
				return false;
		}
	}

	/// <inheritdoc />
	public bool TrySetValue<TValue>(string key, TValue value)
	{
		// retrieve variable
		if (this.TryGetVariable<IWitVariable>(key, out var variable) == false)
			return false;
		
		// set variable value
		variable!.SetValue(value);
		
		// True means only that the key was found, because the bool returned by
		// IWitVariable.SetValue is not checked.
		return true;
	}

	public bool TryRemove(string key)
	{
		if (string.IsNullOrEmpty(key))
			return false;

		// retrieve variable
		return m_items.TryRemove(key, out _);
	}

	/// <inheritdoc />
	public bool TryGetString(string key, out string value)
	{
		value = "";
		
		// retrieve variable
		if (this.TryGetVariable<IWitVariable>(key, out var variable) == false)
			return false;

		// variable enumerable
		if (variable is System.Collections.IEnumerable enumerable)
		{
			// A variable that is itself enumerable is flattened into its items joined by ", ",
			// with null items written as NULL. For example, items 1, null and 3 give "1, NULL, 3".
			var list = new List<object>();

			foreach (object? item in enumerable)
				list.Add(item ?? "NULL");

			value = string.Join(", ", list);
		}
		
		// simple value
		else
		{
			// A null value interpolates to an empty string, and the method still returns true.
			value = $"{variable!.Value}";
			
		}

		return true;
	}

	public bool TryGetObject(string key, out object? value)
	{
		value = null;
		
		// retrieve variable
		if (this.TryGetVariable<IWitVariable>(key, out var variable) == false)
			return false;
		
		// get string
		value = variable!.Value;
		
		return true;
	}

	public bool TryGetCollection<TValue>(string key, out IReadOnlyList<TValue>? value)
	{
		value = null;

		// retrieve variable
		if (this.TryGetVariable<WitCollection<TValue>>(key, out var variable) == false)
			return false;

		// retrieve value
		value = variable!.GetValue();

		return true;
	}

	public bool TrySetCollection<TValue>(string key, IReadOnlyList<TValue>? value)
	{
		// retrieve variable
		if (this.TryGetVariable<IWitCollection>(key, out var variable) == false)
			return false;

		// set value
		variable?.SetCollection(value);

		// The lookup goes through the non-generic IWitCollection, so a collection variable is
		// accepted whatever its element type.
		return true;
	}

	#endregion

	#region IEnumerable Members

	/// <summary>
	/// Enumerating a ConcurrentDictionary's values does not throw if other threads add or remove
	/// variables meanwhile.
	/// </summary>
	public IEnumerator<IWitVariable> GetEnumerator()
	{
		return m_items.Values.GetEnumerator();
	}

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
	#endregion

	/// <summary>
	/// Unlike the Try methods, this indexer throws KeyNotFoundException when the key is missing.
	/// </summary>
	[MemoryPackIgnore]
	public IWitVariable? this[string key] => m_items[key];

	[MemoryPackIgnore]
	public int Count => m_items.Count;
}
