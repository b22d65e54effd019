using Avalonia.Media;

using ObneFen.Common.Aspects;
using ObneFen.Common.MVVM.Commands;
using ObneFen.Common.MVVM.ViewModels;

using System;

namespace ObneFen.Cloud.Client.ViewModels.Schedule
{
    /// <summary>
    /// One day-of-week cell in the schedule matrix.
    /// Carries the day index (0=Mon..6=Sun), letter to display (M/T/W/Th/F/S/Su), the
    /// current on/off state, and the resolved tile colours. The section ViewModel computes
    /// the colours from <see cref="ScheduleSectionPalette"/> whenever the parent gate flips
    /// or whenever the user taps the cell, and writes the result into the two brush
    /// properties below; the View binds <see cref="Background"/> and <see cref="Foreground"/>
    /// and stays bindings-only.
    /// </summary>
    public class ScheduleDayCellViewModel : ViewModelBase<ApplicationViewModel>
    {
        private readonly IBrush onBackground;
        private readonly IBrush onForeground;
        private readonly IBrush offBackground;
        private readonly IBrush offForeground;
        private readonly Action onToggled;
        private readonly int index;
        private readonly string letter;

        public ScheduleDayCellViewModel(
            ApplicationViewModel applicationVm,
            int index,
            string letter,
            IBrush onBackground,
            IBrush onForeground,
            IBrush offBackground,
            IBrush offForeground,
            bool isOn,
            Action onToggled,
            bool interactive)
            : base(applicationVm)
        {
            this.index = index;
            this.letter = letter;
            this.onBackground = onBackground;
            this.onForeground = onForeground;
            this.offBackground = offBackground;
            this.offForeground = offForeground;
            this.onToggled = onToggled;

            // Non-interactive cells get no command, so the tile cannot be toggled and onToggled is
            // never invoked from here.
            if (interactive)
            {
                ToggleCommand = new RelayCommand(_ => Toggle());
            }

            // Apply the initial state through the same path the command uses, so the
            // brushes always reflect the palette regardless of construction order.
            SetOn(isOn);
        }

        public int Index => index;

        public string Letter => letter;

        [Notify]
        public bool IsOn { get; set; }

        [Notify]
        public IBrush? Background { get; set; }

        [Notify]
        public IBrush? Foreground { get; set; }

        /// <summary>
        /// Toggle command. Null on every cell of a non-interactive section so the View can
        /// fall through to a static tile without binding a dead command.
        /// </summary>
        public RelayCommand? ToggleCommand { get; }

        /// <summary>
        /// Sets the on/off state and rewrites the cached brushes accordingly. Bypasses the
        /// command path so the section can re-tint cells when its parent gate changes
        /// without firing <see cref="onToggled"/> (which would loop the auto-save).
        /// </summary>
        public void SetOn(bool isOn)
        {
            IsOn = isOn;
            // Brushes are only ever picked from the four fixed ones given to the constructor, so
            // state and colour cannot drift apart.
            Background = isOn ? onBackground : offBackground;
            Foreground = isOn ? onForeground : offForeground;
        }

        private void Toggle()
        {
            // State and colours change before the callback, so the owner sees the new IsOn when it
            // reacts.
            SetOn(!IsOn);
            onToggled?.Invoke();
        }
    }
}
