namespace ObneFen.Common.Aspects;

/// <summary>
/// Implemented by the bases (<see cref="ObneFen.Common.Abstract.ModelBase"/>, <c>ViewModelBase&lt;T&gt;</c>) through which
/// the <see cref="NotifyAttribute"/> aspect raises <c>PropertyChanged</c>.
/// </summary>
internal interface INotifySource
{
    void Raise(string propertyName);
}
