/*
 * Holds one editable time window: a nullable start and end time, seven toggleable day cells, and a
 * delete command. Day toggles and later StartTime or EndTime changes both go through Notify, which
 * refreshes RangeLabel and then calls the owner's change callback. The delete command passes this
 * instance to the owner's delete callback. GetDays reads the current day state directly from the
 * cells.
 */
namespace ObneFen.Cloud.Client.ViewModels.Schedule
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ObneFen.Common.Aspects;
    using ObneFen.Common.MVVM.Commands;
    using ObneFen.Common.MVVM.ViewModels;

    public class ScheduleWindowViewModel : ViewModelBase<ApplicationViewModel>
    {
        private static readonly string[] DayNames = ["M", "T", "W", "T", "F", "S", "S"];
        /// <summary>
        /// A 00:00 start with an end at or after 23:58 is labelled "All day", so the 23:59 default
        /// end qualifies.
        /// </summary>
        private static readonly TimeSpan EndOfDayThreshold = new(23, 58, 0);

        private readonly Action mOnChanged;
        private readonly Action<ScheduleWindowViewModel> mOnDelete;
        private readonly ObservableCollection<ScheduleDayCellViewModel> mDays = new();
        private readonly RelayCommand mDeleteCommand;

        public ScheduleWindowViewModel(ApplicationViewModel applicationVm, bool[] days,
                                       TimeSpan startTime, TimeSpan endTime, ScheduleSectionPalette palette,
                                       Action onChanged, Action<ScheduleWindowViewModel> onDelete)
            : base(applicationVm)
        {
            mOnChanged = onChanged;
            mOnDelete = onDelete;
            StartTime = startTime;
            EndTime = endTime;

            for (int i = 0; i < 7; i++)
            {
                // Days beyond the length of the supplied array start off. Each toggle invokes
                // Notify.
                Days.Add(new ScheduleDayCellViewModel(applicationVm, i, DayNames[i],
                    palette.ToggleOnBackground, palette.ToggleOnForeground, palette.OffBackground,
                    palette.OffForeground, i < days.Length && days[i], () => Notify(), interactive: true));
            }

            mDeleteCommand = new RelayCommand(_ => mOnDelete(this));
            // The window listens to its own property changes so that later time edits reach the
            // owner. The constructor assigns the times before this handler is attached, so
            // construction does not trigger the callback.
            PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == nameof(StartTime) || args.PropertyName == nameof(EndTime))
                {
                    Notify();
                }
            };

            // RecomputeRangeLabel is called directly instead of through Notify, so building a
            // window does not invoke the owner's callback.
            RecomputeRangeLabel();
        }

        public ObservableCollection<ScheduleDayCellViewModel> Days => mDays;

        [Notify]
        public TimeSpan? StartTime
        {
            get;
            set;
        }

        [Notify]
        public TimeSpan? EndTime
        {
            get;
            set;
        }

        [Notify]
        public string RangeLabel
        {
            get;
            set;
        } = string.Empty;

        public RelayCommand DeleteCommand => mDeleteCommand;

        public bool[] GetDays()
        {
            return Days.Select(d => d.IsOn).ToArray();
        }

        private void Notify()
        {
            RecomputeRangeLabel();
            mOnChanged();
        }

        private void RecomputeRangeLabel()
        {
            // If either time is unset, the label is blank.
            if (StartTime is not TimeSpan start || EndTime is not TimeSpan end)
            {
                RangeLabel = string.Empty;
                return;
            }

            if (start == TimeSpan.Zero && end >= EndOfDayThreshold)
            {
                RangeLabel = "All day";
                return;
            }

            // For example, 22:00 to 06:00 shows "Wraps past midnight", while an ordinary range
            // like 09:00–17:00 falls through to a blank label.
            if (end < start)
            {
                RangeLabel = "Wraps past midnight";
                return;
            }

            RangeLabel = string.Empty;
        }
    }
}
