using System.ComponentModel;
using System.Runtime.CompilerServices;
using ObneFen.Common.Aspects;

namespace ObneFen.Common.MVVM.ViewModels;

/// <summary>
/// Base of the view models: holds the application view model and raises <see cref="PropertyChanged"/>
/// (also for properties marked <see cref="NotifyAttribute"/>).
/// </summary>
/// <typeparam name="T">Type of the application view model.</typeparam>
public abstract class ViewModelBase<T> : INotifyPropertyChanged, INotifySource
    where T : class
{
    protected ViewModelBase(T applicationVm)
    {
        ApplicationVm = applicationVm;
    }

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The application view model this view model belongs to.
    /// </summary>
    protected T ApplicationVm { get; }

    /// <summary>
    /// Raises <see cref="PropertyChanged"/>.
    /// </summary>
    protected virtual void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    void INotifySource.Raise(string propertyName) => RaisePropertyChanged(propertyName);
}
