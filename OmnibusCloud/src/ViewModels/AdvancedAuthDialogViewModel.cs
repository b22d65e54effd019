using ObneFen.Common.Aspects;
using ObneFen.Common.MVVM.Commands;
using ObneFen.Common.MVVM.ViewModels;

namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// ViewModel of the advanced auth dialog: two account fields and Confirm/Cancel. Either
/// command ends the dialog through <see cref="RequestClose"/>; the window closes with
/// <see cref="DialogResult"/>, so <c>ShowDialog&lt;bool?&gt;</c> returns true on Confirm and
/// false on Cancel.
/// </summary>
public class AdvancedAuthDialogViewModel : ViewModelBase<ApplicationViewModel>
{
    public AdvancedAuthDialogViewModel(ApplicationViewModel applicationVm) : base(applicationVm)
    {
        ConfirmCommand = new RelayCommand(_ => Finish(true));
        CancelCommand = new RelayCommand(_ => Finish(false));
    }

    private void Finish(bool result)
    {
        // The result is set before the event, because the window reads it when it closes.
        DialogResult = result;
        RequestClose?.Invoke();
    }

    public event Action? RequestClose;

    [Notify] public string AccountId { get; set; } = string.Empty;
    [Notify] public string AccountKey { get; set; } = string.Empty;

    /// <summary>
    /// Null until a command ends the dialog.
    /// </summary>
    public bool? DialogResult { get; private set; }

    public RelayCommand ConfirmCommand { get; }
    public RelayCommand CancelCommand { get; }
}
