using ObneFen.Common.MVVM.Commands;

using System.Collections.ObjectModel;

namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// One controller row of the Controllers page. The page rebuilds its rows from every readiness
/// snapshot, so the values are written once when the row is created.
/// </summary>
public class ControllerItemViewModel
{
    public Guid ControllerId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public bool HasBenchmarks { get; set; }

    public BenchmarkStatus Status { get; set; }

    public string StatusText { get; set; } = string.Empty;

    public string BenchmarkSourceText { get; set; } = string.Empty;

    public string ProcessingStatusText { get; set; } = string.Empty;

    public bool HasProcessingStatus { get; set; }

    public string UpdatePendingText { get; set; } = string.Empty;

    public bool HasUpdatePending { get; set; }

    public RelayCommand? RunBenchmarkCommand { get; set; }

    public ObservableCollection<ActivityBenchmarkViewModel> Activities { get; } = [];

    /// <summary>
    /// Not-applicable controllers are listed apart and never offer a benchmark run.
    /// </summary>
    public bool IsBenchmarkable => Status != BenchmarkStatus.NotApplicable;
}
