/*
 * Turns controller readiness snapshots from the application's runtime host into per-controller
 * rows, each with one row per benchmarkable activity, and keeps filtered views, status counts and
 * command enablement in step with them. The constructor captures the current synchronization
 * context and sets up collections, commands and a self-subscription that re-filters on search or
 * filter changes. AttachRuntimeHost must then be called to subscribe to snapshot events and do the
 * first load. Every load, pulled or pushed, goes through LoadFromSnapshots, which rebuilds
 * Controllers, then counts, then filtered views, then command states. The refresh and benchmark
 * commands only call the host and toggle busy flags; they do not reload rows themselves.
 */
using ObneFen.Cloud.Client.Controllers.Readiness;
using ObneFen.Common.Aspects;
using ObneFen.Common.MVVM.Commands;
using ObneFen.Common.MVVM.ViewModels;
using ObneFen.Cloud.Data.Client;

using System.Collections.ObjectModel;

namespace ObneFen.Cloud.Client.ViewModels;

/// <summary>
/// ViewModel for the Controllers page.
/// Отображает readiness и benchmark-результаты контроллеров, фильтрацию и UI-команды.
/// </summary>
public class ControllersViewModel : ViewModelBase<ApplicationViewModel>
{
    #region Private Fields

    /// <summary>
    /// Context of the thread that built the view model, or null if that thread had none; snapshot
    /// events from other threads are posted back to it.
    /// </summary>
    private readonly SynchronizationContext? synchronizationContext;

    #endregion

    #region Constructor

    public ControllersViewModel(ApplicationViewModel applicationVm) : base(applicationVm)
    {
        // Captured here so OnControllerReadinessChanged can tell whether an event arrived on the
        // constructing thread.
        synchronizationContext = SynchronizationContext.Current;

        // Collections and default filter values are set before InitializeSubscriptions attaches
        // the PropertyChanged handler, so assigning SearchText and SelectedFilter here does not
        // start a filter pass during construction.
        InitializeCollections();
        InitializeCommands();
        InitializeSubscriptions();
    }

    private void InitializeCollections()
    {
        Controllers = [];
        VisibleControllers = [];
        NotApplicableControllers = [];
        SearchText = string.Empty;
        SelectedFilter = ControllerFilterStatus.All;
    }

    private void InitializeCommands()
    {
        // These predicates read IsRefreshing and IsBenchmarking, and are re-evaluated only when
        // UpdateCommandStates raises CanExecuteChanged.
        RefreshControllersCommand = new RelayCommand(_ => RefreshControllers(), CanRefreshControllers);
        RunAllBenchmarksCommand = new RelayCommand(_ => RunAllBenchmarks(), CanRunAllBenchmarks);
        // SetFilterCommand takes the filter name as its command parameter and has no can-execute
        // predicate of its own.
        SetFilterCommand = new RelayCommand(SetFilter);
    }

    private void InitializeSubscriptions()
    {
        PropertyChanged += (_, args) =>
        {
            // Changes to any other property are ignored, so counts are not recomputed here; only
            // VisibleControllers and the not-applicable data are rebuilt.
            if (args.PropertyName is nameof(SearchText) or nameof(SelectedFilter))
                ApplyFilters();
        };
    }

    /// <summary>
    /// Подписывает ControllersViewModel на readiness-снимки ClientRuntimeHost и загружает текущее состояние.
    /// </summary>
    internal void AttachRuntimeHost()
    {
        // Subscribing before the initial load means a snapshot raised while that load runs still
        // reaches OnControllerReadinessChanged.
        ApplicationVm.RuntimeHost.ControllerReadinessChanged += OnControllerReadinessChanged;
        LoadFromRuntimeHost();
    }

    private void OnControllerReadinessChanged(IReadOnlyList<ClientControllerReadinessSnapshot> snapshots)
    {
        // The observable collections are rebuilt on the captured context. When the event comes
        // from another thread it is posted there; with no captured context, or when already on it,
        // the rebuild runs inline.
        if (synchronizationContext is not null
            && SynchronizationContext.Current != synchronizationContext)
        {
            // Post queues the work and returns at once; the snapshot list is kept alive by the
            // closure until it runs.
            synchronizationContext.Post(_ => LoadFromSnapshots(snapshots), null);
            return;
        }

        LoadFromSnapshots(snapshots);
    }

    #endregion

    #region Data Loading

    /// <summary>
    /// Загружает readiness-снимки из ClientRuntimeHost:
    /// - замещает содержимое Controllers;
    /// - для каждого controller и каждого benchmarkable activity компонует ActivityBenchmarkViewModel;
    /// - перерасчитывает счётчики, фильтры и состояние команд.
    /// </summary>
    public void LoadFromRuntimeHost()
    {
        // Pull path for the current state; the event handler is the push path, and both share
        // LoadFromSnapshots.
        LoadFromSnapshots(ApplicationVm.RuntimeHost.GetControllerReadinessSnapshot());
    }

    private void LoadFromSnapshots(IReadOnlyList<ClientControllerReadinessSnapshot> snapshots)
    {
        // Every row is a new object on each load. VisibleControllers and NotApplicableControllers
        // still hold the old rows until ApplyFilters runs at the end of this method.
        Controllers.Clear();

        foreach (var snapshot in snapshots)
        {
            // Each text is computed once and drives both the displayed string and its Has flag; an
            // empty text hides that line.
            var processingStatus = GetProcessingStatusText(snapshot);
            var updatePendingText = GetUpdatePendingText(snapshot);

            // The per-row command captures this snapshot's ControllerId. It is enabled only while
            // IsBenchmarking is false, so a single run or a run-all disables every row's button.
            var controller = new ControllerItemViewModel
            {
                ControllerId = snapshot.ControllerId,
                Name = snapshot.Name,
                Version = snapshot.Version,
                HasBenchmarks = snapshot.HasBenchmarkableActivities,
                Status = MapStatus(snapshot),
                StatusText = GetStatusText(snapshot),
                BenchmarkSourceText = GetBenchmarkSourceText(snapshot),
                ProcessingStatusText = processingStatus,
                HasProcessingStatus = !string.IsNullOrWhiteSpace(processingStatus),
                UpdatePendingText = updatePendingText,
                HasUpdatePending = !string.IsNullOrWhiteSpace(updatePendingText),
                RunBenchmarkCommand = new RelayCommand(_ => RunBenchmark(snapshot.ControllerId), _ => !IsBenchmarking)
            };

            // Controllers without benchmarkable activities are still listed, just with an empty
            // Activities collection.
            if (snapshot.HasBenchmarkableActivities)
            {
                foreach (var activityName in snapshot.ActivityNames)
                {
                    // A missing entry leaves result null. The activity row then gets HasResult
                    // false and zero or default values for time, rate, elapsed and iterations.
                    snapshot.BenchmarkResultsByActivity.TryGetValue(activityName, out var result);

                    // Kept separate from HasResult: a stored result can exist yet still be the
                    // placeholder that HasMeaningfulBenchmark rejects.
                    var hasMeaningfulBenchmark = HasMeaningfulBenchmark(result);

                    controller.Activities.Add(new ActivityBenchmarkViewModel
                    {
                        ActivityName = activityName,
                        HasResult = result is not null,
                        HasMeaningfulBenchmark = hasMeaningfulBenchmark,
                        RunAtUtc = result?.RunAtUtc ?? default,
                        Rate = result?.Rate ?? 0,
                        Unit = result?.Unit,
                        Elapsed = result?.Elapsed ?? TimeSpan.Zero,
                        Iterations = result?.Iterations ?? 0,
                        StatusText = GetActivityStatusText(snapshot, result),
                        BenchmarkSourceText = GetBenchmarkSourceText(snapshot)
                    });
                }
            }

            Controllers.Add(controller);
        }

        // Counts come first, and ApplyFilters then rebuilds the views from the new rows.
        // UpdateCommandStates runs last so the freshly created row commands are notified too.
        UpdateCounts();
        ApplyFilters();
        UpdateCommandStates();
    }

    #endregion

    #region Commands

    /// <summary>
    /// async void, so every exception from the host call is caught and logged here. The finally
    /// block clears IsRefreshing and re-enables the command even on failure.
    /// </summary>
    private async void RefreshControllers()
    {
        IsRefreshing = true;
        UpdateCommandStates();

        try
        {
            await ApplicationVm.RuntimeHost.CheckControllersNowAsync();
        }
        catch (Exception exception)
        {
            ApplicationVm.Logger.Warning(exception, "Ошибка ручной проверки контроллеров");
        }
        finally
        {
            IsRefreshing = false;
            UpdateCommandStates();
        }
    }

    private async void RunBenchmark(Guid controllerId)
    {
        // IsBenchmarking is shared with RunAllBenchmarks. While either runs, run-all and every
        // per-row benchmark command report that they cannot execute.
        IsBenchmarking = true;
        UpdateCommandStates();

        try
        {
            await ApplicationVm.RuntimeHost.RunBenchmarkForControllerAsync(controllerId);
        }
        catch (Exception exception)
        {
            ApplicationVm.Logger.Warning(exception, "Ошибка benchmark контроллера {ControllerId}", controllerId);
        }
        finally
        {
            IsBenchmarking = false;
            UpdateCommandStates();
        }
    }

    /// <summary>
    /// Same busy-flag pattern as RunBenchmark, but asks the host to benchmark all controllers.
    /// </summary>
    private async void RunAllBenchmarks()
    {
        IsBenchmarking = true;
        UpdateCommandStates();

        try
        {
            await ApplicationVm.RuntimeHost.RunBenchmarkNowAsync();
        }
        catch (Exception exception)
        {
            ApplicationVm.Logger.Warning(exception, "Ошибка ручного benchmark контроллеров");
        }
        finally
        {
            IsBenchmarking = false;
            UpdateCommandStates();
        }
    }

    private bool CanRefreshControllers(object? parameter) => !IsRefreshing;

    private bool CanRunAllBenchmarks(object? parameter) => !IsBenchmarking;

    private void SetFilter(object? parameter)
    {
        // A null or non-string parameter becomes All. Any other string is stored as given, and an
        // unknown value matches every status through the default arm in MatchesFilter. The
        // assignment triggers ApplyFilters through the PropertyChanged handler.
        SelectedFilter = parameter as string ?? ControllerFilterStatus.All;
    }

    private void UpdateCommandStates()
    {
        RefreshControllersCommand?.RaiseCanExecuteChanged();
        RunAllBenchmarksCommand?.RaiseCanExecuteChanged();

        // Row commands read IsBenchmarking too, so each one is notified along with the page-level
        // commands.
        foreach (var controller in Controllers)
            controller.RunBenchmarkCommand?.RaiseCanExecuteChanged();
    }

    #endregion

    #region Filtering

    /// <summary>
    /// Re-builds the visible / not-applicable collections and the not-applicable summary based on the current
    /// <see cref="SearchText"/> and <see cref="SelectedFilter"/>. Called from property-changed subscription and
    /// from each <see cref="LoadFromSnapshots"/>.
    /// </summary>
    private void ApplyFilters()
    {
        VisibleControllers.Clear();
        // Only VisibleControllers depends on SearchText and SelectedFilter; the not-applicable
        // list and summary below ignore both.
        foreach (var controller in Controllers.Where(MatchesFilter))
            VisibleControllers.Add(controller);

        // Built from all Controllers, so the not-applicable panel lists the same rows whatever
        // filter or search is active.
        var notApplicable = Controllers.Where(c => c.Status == BenchmarkStatus.NotApplicable).ToList();
        NotApplicableHasItems = notApplicable.Count > 0;

        NotApplicableControllers.Clear();
        foreach (var controller in notApplicable)
            NotApplicableControllers.Add(controller);

        // At most three names are shown. For example, five not-applicable controllers A to E give
        // "A, B, C и ещё 2", two give "A, B", and none gives an empty string.
        var namesPreview = notApplicable.Take(3).Select(c => c.Name);
        NotApplicableSummary = notApplicable.Count switch
        {
            0 => string.Empty,
            > 3 => $"{string.Join(", ", namesPreview)} и ещё {notApplicable.Count - 3}",
            _ => string.Join(", ", namesPreview)
        };
    }

    private bool MatchesFilter(ControllerItemViewModel controller)
    {
        // Rows whose IsBenchmarkable is false never appear in VisibleControllers, whatever the
        // filter or search text.
        if (!controller.IsBenchmarkable)
            return false;

        // All, and any string matching no case, takes the default arm and accepts every status,
        // including NotApplicable.
        var statusMatch = SelectedFilter switch
        {
            ControllerFilterStatus.Ready => controller.Status == BenchmarkStatus.Completed,
            ControllerFilterStatus.Running => controller.Status == BenchmarkStatus.Running,
            ControllerFilterStatus.Waiting => controller.Status is BenchmarkStatus.Pending or BenchmarkStatus.WaitingForWindow,
            ControllerFilterStatus.Failed => controller.Status == BenchmarkStatus.Failed,
            _ => true
        };

        if (!statusMatch)
            return false;

        // Empty or whitespace search text keeps every row that passed the status check.
        if (string.IsNullOrWhiteSpace(SearchText))
            return true;

        // A row matches if its name or any activity name contains the text, ignoring case. For
        // example, "cpu" matches an activity named "CPU-hash" even when the controller name does
        // not.
        return controller.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
            || controller.Activities.Any(a => a.ActivityName.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
    }

    #endregion

    #region Helpers

    private void UpdateCounts()
    {
        // Counts are recomputed only when snapshots load, not when the search text or filter
        // changes.
        ReadyCount = Controllers.Count(c => c.Status == BenchmarkStatus.Completed);
        RunningCount = Controllers.Count(c => c.Status == BenchmarkStatus.Running);
        // These buckets mirror the filter cases in MatchesFilter, so each count matches what its
        // filter shows.
        WaitingCount = Controllers.Count(c => c.Status is BenchmarkStatus.Pending or BenchmarkStatus.WaitingForWindow);
        FailedCount = Controllers.Count(c => c.Status == BenchmarkStatus.Failed);
        NotApplicableCount = Controllers.Count(c => c.Status == BenchmarkStatus.NotApplicable);
        var benchmarkableCount = Controllers.Count(c => c.IsBenchmarkable);
        // For example, seven controllers of which four are benchmarkable give "7 контроллеров · 4
        // с benchmark".
        HeaderSummary = $"{Controllers.Count} контроллеров · {benchmarkableCount} с benchmark";
    }

    private static BenchmarkStatus MapStatus(ClientControllerReadinessSnapshot snapshot)
    {
        // Load state takes precedence: a failed load reports Failed and one waiting for the
        // download window reports WaitingForWindow, whatever the benchmark state says.
        if (snapshot.LoadState == ClientControllerLoadState.Failed)
            return BenchmarkStatus.Failed;

        if (snapshot.LoadState == ClientControllerLoadState.WaitingForDownloadWindow)
            return BenchmarkStatus.WaitingForWindow;

        // Any benchmark state not listed falls back to Pending, so it is counted and filtered as
        // Waiting.
        return snapshot.BenchmarkState switch
        {
            ClientControllerBenchmarkState.NotApplicable => BenchmarkStatus.NotApplicable,
            ClientControllerBenchmarkState.Pending => BenchmarkStatus.Pending,
            ClientControllerBenchmarkState.WaitingForWindow => BenchmarkStatus.WaitingForWindow,
            ClientControllerBenchmarkState.Running => BenchmarkStatus.Running,
            ClientControllerBenchmarkState.Failed => BenchmarkStatus.Failed,
            ClientControllerBenchmarkState.Completed => BenchmarkStatus.Completed,
            _ => BenchmarkStatus.Pending
        };
    }

    private static string GetStatusText(ClientControllerReadinessSnapshot snapshot)
    {
        // Checks load state before benchmark state, as MapStatus does, so the row text agrees with
        // the mapped status.
        if (snapshot.LoadState == ClientControllerLoadState.WaitingForDownloadWindow)
            return "Ожидание окна загрузки";

        // ErrorText is shown when present; a null or whitespace error falls back to the generic
        // error text.
        if (snapshot.LoadState == ClientControllerLoadState.Failed)
            return string.IsNullOrWhiteSpace(snapshot.ErrorText) ? "Ошибка" : snapshot.ErrorText;

        // Completed text depends on BenchmarkSource; any source other than Cache reads as fresh.
        return snapshot.BenchmarkState switch
        {
            ClientControllerBenchmarkState.NotApplicable => snapshot.LoadState == ClientControllerLoadState.Failed ? "Ошибка" : "Benchmark не применим",
            ClientControllerBenchmarkState.Pending => "Жду",
            ClientControllerBenchmarkState.WaitingForWindow => "Ожидание окна загрузки",
            ClientControllerBenchmarkState.Running => "Выполняется",
            ClientControllerBenchmarkState.Failed => string.IsNullOrWhiteSpace(snapshot.ErrorText) ? "Ошибка" : snapshot.ErrorText,
            ClientControllerBenchmarkState.Completed => snapshot.BenchmarkSource switch
            {
                ClientControllerBenchmarkSource.Cache => "Готов · кэш",
                ClientControllerBenchmarkSource.Fresh => "Готов · свежий",
                _ => "Готов · свежий"
            },
            _ => string.Empty
        };
    }

    private static string GetActivityStatusText(ClientControllerReadinessSnapshot snapshot, ClientBenchmarkResult? result)
    {
        // Order of checks: load state first, then a stored but placeholder result, then benchmark
        // state. For example, Pending with a meaningful result skips the first arm and reads
        // "Готов".
        if (snapshot.LoadState == ClientControllerLoadState.Failed)
            return "Ошибка";

        if (snapshot.LoadState == ClientControllerLoadState.WaitingForDownloadWindow)
            return "Будет после получения";

        if (result is not null && !HasMeaningfulBenchmark(result))
            return "Нет измерения";

        // NotApplicable, Completed and unlisted states, and Pending with a result present, all
        // fall to the default text.
        return snapshot.BenchmarkState switch
        {
            ClientControllerBenchmarkState.Pending when result is null => "Жду",
            ClientControllerBenchmarkState.WaitingForWindow => "Будет после окна",
            ClientControllerBenchmarkState.Running => "Выполняется",
            ClientControllerBenchmarkState.Failed => "Ошибка",
            _ => "Готов"
        };
    }

    private static string GetBenchmarkSourceText(ClientControllerReadinessSnapshot snapshot)
    {
        // Used for the controller row and for each of its activity rows; any other source value
        // gives an empty string, which shows no source.
        return snapshot.BenchmarkSource switch
        {
            ClientControllerBenchmarkSource.Cache => "кэш",
            ClientControllerBenchmarkSource.Fresh => "свежий результат",
            _ => string.Empty
        };
    }

    private static bool HasMeaningfulBenchmark(ClientBenchmarkResult? result)
    {
        // A missing result is never meaningful, so HasMeaningfulBenchmark is false whenever
        // HasResult is false.
        if (result is null)
            return false;

        // A result counts as meaningful unless it matches the default placeholder exactly: zero
        // iterations, zero elapsed, a rate within 0.0001 of 1, and unit "task@v0". For example, rate
        // 1.00005 with zero iterations and elapsed and "task@v0" is not meaningful, while rate 1.001
        // is.
        return result.Iterations != 0
            || result.Elapsed != TimeSpan.Zero
            || !(Math.Abs(result.Rate - 1d) < 0.0001)
            || !string.Equals(result.Unit, "task@v0", StringComparison.Ordinal);
    }

    private static string GetProcessingStatusText(ClientControllerReadinessSnapshot snapshot)
    {
        // The text appears only when the controller is server-eligible and processing is not
        // allowed right now. Non-eligible controllers get an empty string, so HasProcessingStatus
        // stays false.
        if (!snapshot.IsServerEligible || snapshot.IsProcessingAllowedNow)
            return string.Empty;

        return "Обработка сейчас не разрешена";
    }

    private static string GetUpdatePendingText(ClientControllerReadinessSnapshot snapshot)
    {
        if (!snapshot.HasUpdatePending)
            return string.Empty;

        // String concatenation treats a null UpdatePendingVersion as empty, so no exception is
        // thrown here.
        return "Будет " + snapshot.UpdatePendingVersion + " после benchmark";
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Falls back to the built-in name only when the setting is null; an empty string is passed
    /// through unchanged.
    /// </summary>
    public string BrandName => ApplicationVm.Settings.BrandName ?? "ObneFen Cloud";

    /// <summary>
    /// Assigned once in InitializeCollections; after that only its contents change, via Clear and
    /// Add in LoadFromSnapshots.
    /// </summary>
    [Notify]
    public ObservableCollection<ControllerItemViewModel> Controllers
    {
        get;
        private set;
    } = [];

    /// <summary>
    /// Holds the subset of Controllers that passes MatchesFilter; rebuilt by ApplyFilters.
    /// </summary>
    [Notify]
    public ObservableCollection<ControllerItemViewModel> VisibleControllers
    {
        get;
        private set;
    } = [];

    [Notify]
    public ObservableCollection<ControllerItemViewModel> NotApplicableControllers
    {
        get;
        private set;
    } = [];

    /// <summary>
    /// True only while RefreshControllers awaits the host; CanRefreshControllers reads it.
    /// </summary>
    [Notify]
    public bool IsRefreshing
    {
        get;
        private set;
    }

    /// <summary>
    /// Set by both benchmark commands and read by every benchmark command's can-execute check.
    /// </summary>
    [Notify]
    public bool IsBenchmarking
    {
        get;
        private set;
    }

    /// <summary>
    /// Writable from the view; each change re-runs ApplyFilters.
    /// </summary>
    [Notify]
    public string SearchText
    {
        get;
        set;
    } = string.Empty;

    /// <summary>
    /// Expected to hold one of the ControllerFilterStatus strings; each change re-runs
    /// ApplyFilters.
    /// </summary>
    [Notify]
    public string SelectedFilter
    {
        get;
        set;
    } = ControllerFilterStatus.All;

    [Notify]
    public string HeaderSummary
    {
        get;
        private set;
    } = string.Empty;

    /// <summary>
    /// This and the counts below are set only in UpdateCounts.
    /// </summary>
    [Notify]
    public int ReadyCount
    {
        get;
        private set;
    }

    [Notify]
    public int RunningCount
    {
        get;
        private set;
    }

    [Notify]
    public int WaitingCount
    {
        get;
        private set;
    }

    [Notify]
    public int FailedCount
    {
        get;
        private set;
    }

    [Notify]
    public int NotApplicableCount
    {
        get;
        private set;
    }

    /// <summary>
    /// Set by ApplyFilters from at most the first three not-applicable names.
    /// </summary>
    [Notify]
    public string NotApplicableSummary
    {
        get;
        private set;
    } = string.Empty;

    [Notify]
    public bool NotApplicableHasItems
    {
        get;
        private set;
    }

    /// <summary>
    /// Assigned once in InitializeCommands; UpdateCommandStates still uses null-conditional calls
    /// on these.
    /// </summary>
    public RelayCommand? RefreshControllersCommand { get; private set; }
    public RelayCommand? RunAllBenchmarksCommand { get; private set; }
    public RelayCommand? SetFilterCommand { get; private set; }

    #endregion
}
