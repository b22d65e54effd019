using Avalonia.Media;

using System;

namespace ObneFen.Cloud.Client.ViewModels.Schedule
{
    /// <summary>
    /// Colour triple + icon used by one section of the schedule matrix (Heat, Light, …).
    /// Lets the View/ViewModel paint each section's tiles without duplicating per-section
    /// brush construction in the XAML DataTemplate.
    /// </summary>
    public sealed class ScheduleSectionPalette
    {
        private readonly Lazy<StreamGeometry?> iconThunk;
        private readonly IBrush tileBackground;
        private readonly IBrush tileForeground;
        private readonly IBrush heatOnBackground;
        private readonly IBrush heatOnForeground;
        private readonly IBrush toggleOnBackground;
        private readonly IBrush toggleOnForeground;
        private readonly IBrush offBackground;
        private readonly IBrush offForeground;

        public ScheduleSectionPalette(
            string tileBg,
            string tileFg,
            string heatOnBg,
            string heatOnFg,
            string toggleOnBg,
            string toggleOnFg,
            string iconPath)
        {
            tileBackground = ParseSolid(tileBg);
            tileForeground = ParseSolid(tileFg);
            heatOnBackground = ParseSolid(heatOnBg);
            heatOnForeground = ParseSolid(heatOnFg);
            toggleOnBackground = ParseSolid(toggleOnBg);
            toggleOnForeground = ParseSolid(toggleOnFg);
            // The off colours are the same for every section; only the on and tile colours vary
            // per palette.
            offBackground = ParseSolid("#3F3F46");
            offForeground = ParseSolid("#71717A");
            // StreamGeometry.Parse creates a platform render resource — defer it so tests that
            // construct dashboard view models do not require a running Avalonia with a live
            // graphics backend. The lazy is resolved on first access from the View thread.
            iconThunk = new Lazy<StreamGeometry?>(() => iconPath.Length == 0 ? null : StreamGeometry.Parse(iconPath));
        }

        private static IBrush ParseSolid(string hex)
        {
            // Color.Parse throws on an unparseable string, so a bad colour fails when the palette
            // is constructed, not when it is drawn.
            return new SolidColorBrush(Avalonia.Media.Color.Parse(hex));
        }

        public IBrush TileBackground => tileBackground;

        public IBrush TileForeground => tileForeground;

        public IBrush HeatOnBackground => heatOnBackground;

        public IBrush HeatOnForeground => heatOnForeground;

        public IBrush ToggleOnBackground => toggleOnBackground;

        public IBrush ToggleOnForeground => toggleOnForeground;

        public IBrush OffBackground => offBackground;

        public IBrush OffForeground => offForeground;

        public StreamGeometry? Icon => iconThunk.Value;
    }
}
