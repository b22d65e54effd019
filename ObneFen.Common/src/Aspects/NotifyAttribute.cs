using AspectInjector.Broker;

namespace ObneFen.Common.Aspects;

/// <summary>
/// Raises <c>PropertyChanged</c> after every set of the marked property. Woven at build time; works on classes deriving
/// from <see cref="ObneFen.Common.Abstract.ModelBase"/> or <c>ViewModelBase&lt;T&gt;</c>.
/// </summary>
[Aspect(Scope.Global)]
[Injection(typeof(NotifyAttribute))]
[AttributeUsage(AttributeTargets.Property)]
public sealed class NotifyAttribute : Attribute
{
    /// <summary>
    /// Advice run after the setter.
    /// </summary>
    [Advice(Kind.After, Targets = Target.Setter)]
    public void AfterSet([Argument(Source.Instance)] object instance, [Argument(Source.Name)] string name)
    {
        if (instance is INotifySource source)
            source.Raise(name);
    }
}
