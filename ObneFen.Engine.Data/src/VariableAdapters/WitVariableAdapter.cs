using ObneFen.Engine.Interfaces;

namespace ObneFen.Engine.Data.VariableAdapters;

/// <summary>
/// Creates the variable through its static factory; registering one per variable type lets the container tell variable types apart
/// by the closed generic type.
/// </summary>
public class WitVariableAdapter<TVariable> : IWitVariableAdapter where TVariable : IWitVariable, IWitVariableFactory<TVariable>
{
    public IWitVariable CreateVariable(string name) => TVariable.Create(name);
}
