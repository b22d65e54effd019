namespace ObneFen.Engine.Interfaces
{
    /// <summary>
    /// Creates a variable instance from its name.
    /// Implemented by concrete variable classes using the Curiously Recurring Generic Pattern.
    /// </summary>
    public interface IWitVariableFactory<TSelf> where TSelf : IWitVariableFactory<TSelf>
    {
        /// <summary>
        /// Being static abstract, the variable type can be created as TSelf.Create(name) in generic
        /// code, without an instance and without reflection.
        /// </summary>
        static abstract TSelf Create(string name);
    }
}
