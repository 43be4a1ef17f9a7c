/*
 * Describes one colored section of a map line: its points, its base color, an observable status
 * color and the polylines drawn for it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace WeltaTix.Models
{
    public class MapLineSection : ObservableObject
    {
        public IList<MapLocation> Locations { get; set; }
        public Color Color { get; set; }
        /// <summary>
        /// Starts transparent. StatusColor is the only property here that raises change
        /// notifications.
        /// </summary>
        Color statusColor = Colors.Transparent;
        public Color StatusColor { get => statusColor; set => SetProperty(ref statusColor, value); }

        /// <summary>
        /// Internal setters let only code in this assembly assign these polylines.
        /// </summary>
        public Polyline StatusLine { get; internal set; }
        public Polyline Spacer { get; set; }
        public Polyline ForegroundLine { get; internal set; }
    }
}
