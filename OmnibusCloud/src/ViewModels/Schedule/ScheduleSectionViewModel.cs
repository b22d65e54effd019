/*
 * Edits one schedule section as a list of time windows plus a seven-day heatmap, and converts
 * between them and TimeWindow model records. Load groups records by time range into one window
 * view model each, and ToModel expands each window back into per-day records. Every window
 * receives RecomputeSummary and DeleteWindow as callbacks, so editing, adding or deleting a window
 * all end in RecomputeSummary, which refreshes IsEmpty, HasWindows, the heatmap and SummaryText.
 * Day arrays are indexed Monday = 0 through Sunday = 6 throughout.
 */
namespace ObneFen.Cloud.Client.ViewModels.Schedule
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Avalonia.Media;
    using ObneFen.Common.Aspects;
    using ObneFen.Common.MVVM.Commands;
    using ObneFen.Common.MVVM.ViewModels;
    using ObneFen.Cloud.Data.Client;

    public class ScheduleSectionViewModel : ViewModelBase<ApplicationViewModel>
    {
        /// <summary>
        /// DayNames and DayOfWeeks are parallel arrays in Monday-first order, and DayIndex maps a
        /// DayOfWeek onto the same indices.
        /// </summary>
        private static readonly string[] DayNames = ["M", "T", "W", "T", "F", "S", "S"];
        private static readonly DayOfWeek[] DayOfWeeks =
        [
            DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
            DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday,
        ];

        private readonly ScheduleSectionPalette mPalette;
        private readonly string mTitle;
        private readonly string mDescription;
        private readonly IBrush mTileBackground;
        private readonly IBrush mTileForeground;
        private readonly ObservableCollection<ScheduleWindowViewModel> mWindows = new();
        private readonly ObservableCollection<ScheduleDayCellViewModel> mHeatmap = new();
        private readonly RelayCommand mAddWindowCommand;

        public ScheduleSectionViewModel(ApplicationViewModel applicationVm, string title, string description,
                                        ScheduleSectionPalette palette)
            : base(applicationVm)
        {
            mTitle = title;
            mDescription = description;
            mPalette = palette;
            mTileBackground = palette.TileBackground;
            mTileForeground = palette.TileForeground;

            // The heatmap cells are non-interactive and get a no-op callback, because they only
            // display the union computed in RecomputeSummary. That method indexes Heatmap[0..6],
            // so all seven cells must exist before it first runs.
            for (int i = 0; i < 7; i++)
            {
                Heatmap.Add(new ScheduleDayCellViewModel(applicationVm, i, DayNames[i], palette.HeatOnBackground,
                    palette.HeatOnForeground, palette.OffBackground, palette.OffForeground, false, () => { }, interactive: false));
            }

            mAddWindowCommand = new RelayCommand(_ => AddNewWindow());
            // Running this in the constructor makes a new, empty section show "Always" with every
            // heatmap day on.
            RecomputeSummary();
        }

        public string Title => mTitle;
        public string Description => mDescription;
        public IBrush TileBackground => mTileBackground;
        public IBrush TileForeground => mTileForeground;
        public StreamGeometry Icon => mPalette.Icon;

        public ObservableCollection<ScheduleWindowViewModel> Windows => mWindows;
        public ObservableCollection<ScheduleDayCellViewModel> Heatmap => mHeatmap;

        [Notify]
        public bool IsEmpty
        {
            get;
            set;
        }

        [Notify]
        public bool HasWindows
        {
            get;
            set;
        }

        [Notify]
        public string SummaryText
        {
            get;
            set;
        } = string.Empty;

        public RelayCommand AddWindowCommand => mAddWindowCommand;

        /// <summary>
        /// Replaces the current windows with the supplied model windows and rebuilds the heatmap.
        /// </summary>
        public void Load(IEnumerable<TimeWindow> windows)
        {
            mWindows.Clear();

            // Records that share a start and end time merge into one window. For example, Mon
            // 09:00–17:00 and Wed 09:00–17:00 become one window with days[0] and days[2] set. A
            // record with a null DayOfWeek turns on all seven days.
            foreach (var group in windows.GroupBy(w => (w.StartTime, w.EndTime)))
            {
                var days = new bool[7];

                foreach (var w in group)
                {
                    if (w.DayOfWeek == null)
                    {
                        for (int i = 0; i < 7; i++)
                        {
                            days[i] = true;
                        }
                    }
                    else
                    {
                        days[DayIndex(w.DayOfWeek.Value)] = true;
                    }
                }

                // AddWindowInternal does not recompute the summary, so it is recomputed once after
                // all groups have been added.
                AddWindowInternal(days, group.Key.StartTime.ToTimeSpan(), group.Key.EndTime.ToTimeSpan());
            }

            RecomputeSummary();
        }

        /// <summary>
        /// Builds the model list from the current windows. Each enabled day becomes its own
        /// <see cref="TimeWindow"/>; a window with all days enabled becomes one null-day window.
        /// </summary>
        public List<TimeWindow> ToModel()
        {
            var result = new List<TimeWindow>();

            foreach (var window in mWindows)
            {
                var days = window.GetDays();
                // A missing start falls back to 00:00 and a missing end to 23:59, the same
                // defaults WindowHours uses.
                var start = ToTimeOnly(window.StartTime, TimeOnly.MinValue);
                var end = ToTimeOnly(window.EndTime, new TimeOnly(23, 59));

                // A window with all seven days on collapses to a single null-day record. A window
                // with no day on produces no records at all.
                if (days.All(d => d))
                {
                    result.Add(new TimeWindow
                    {
                        DayOfWeek = null,
                        StartTime = start,
                        EndTime = end,
                    });
                    continue;
                }

                for (int i = 0; i < 7; i++)
                {
                    if (!days[i])
                    {
                        continue;
                    }

                    result.Add(new TimeWindow
                    {
                        DayOfWeek = DayOfWeeks[i],
                        StartTime = start,
                        EndTime = end,
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Runs through AddWindowCommand and adds a default window of Monday to Friday (indices
        /// 0–4), 09:00–17:00.
        /// </summary>
        private void AddNewWindow()
        {
            // 09:00 - 17:00, weekdays.
            var days = new bool[7];
            for (int i = 0; i < 5; i++)
            {
                days[i] = true;
            }
            AddWindowInternal(days, new TimeSpan(9, 0, 0), new TimeSpan(17, 0, 0));
            RecomputeSummary();
        }

        private void AddWindowInternal(bool[] days, TimeSpan start, TimeSpan end)
        {
            // The window calls back RecomputeSummary whenever it changes and DeleteWindow to
            // remove itself.
            var window = new ScheduleWindowViewModel(ApplicationVm, days, start, end, mPalette,
                RecomputeSummary, DeleteWindow);
            mWindows.Add(window);
        }

        private void DeleteWindow(ScheduleWindowViewModel window)
        {
            mWindows.Remove(window);
            RecomputeSummary();
        }

        private void RecomputeSummary()
        {
            // An empty list means "Always": every heatmap day is on and no hours are summed.
            IsEmpty = mWindows.Count == 0;
            HasWindows = !IsEmpty;

            var union = new bool[7];
            if (IsEmpty)
            {
                // "Always": every day on.
                for (int i = 0; i < 7; i++)
                {
                    union[i] = true;
                }
            }
            else
            {
                foreach (var window in mWindows)
                {
                    var days = window.GetDays();
                    for (int i = 0; i < 7; i++)
                    {
                        // A day in the heatmap is on if any window enables it.
                        union[i] |= days[i];
                    }
                }
            }

            for (int i = 0; i < 7; i++)
            {
                Heatmap[i].SetOn(union[i]);
            }

            SummaryText = ComputeSummaryText();
        }

        private string ComputeSummaryText()
        {
            if (IsEmpty)
            {
                return "Always";
            }

            int count = mWindows.Count;
            // One window gives "window — 40h/week", and three give "3 windows — …h/week".
            var noun = count == 1 ? "window" : $"{count} windows";

            // Hours are summed unrounded across windows, and only the displayed total is rounded.
            double total = mWindows.Sum(WindowHours);
            return $"{noun} — {Math.Round(total)}h/week";
        }

        private static double WindowHours(ScheduleWindowViewModel window)
        {
            var start = window.StartTime ?? TimeSpan.Zero;
            var end = window.EndTime ?? new TimeSpan(23, 59, 0);
            // For example, 09:00–17:00 on five days gives 8 h × 5 = 40 h.
            var hours = (end - start).TotalHours;

            // Wrap midnight (e.g. 22:00 -> 06:00 = 8h).
            if (hours <= 0)
            {
                // Equal start and end times also land here and count as a full 24 h.
                hours += 24;
            }

            int dayCount = window.GetDays().Count(d => d);
            return hours * dayCount;
        }

        /// <summary>
        /// DayOfWeek numbers Sunday as 0, and adding 6 modulo 7 makes Monday 0. Sunday (0) becomes
        /// 6, and Monday (1) becomes 0.
        /// </summary>
        private static int DayIndex(DayOfWeek day) => ((int)day + 6) % 7;

        private static TimeOnly ToTimeOnly(TimeSpan? time, TimeOnly fallback)
            => time.HasValue ? TimeOnly.FromTimeSpan(time.Value) : fallback;
    }
}
