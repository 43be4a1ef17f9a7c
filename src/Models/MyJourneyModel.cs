/*
 * A named journey entry with an icon, whose selection state controls a selection glyph.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace WeltaTix.Models
{
    public class MyJourneyModel: ObservableObject
    {
        public string Name { get; set; }
        public string Icon { get; set; }
        bool isSelected;
        string selectionIcon;

        public bool IsSelected { 
            get => isSelected; 
            set
            {
                SetProperty(ref isSelected, value);
                // This runs after SetProperty, so the glyph is reassigned on every set, even when
                // the value does not change. Deselecting clears it to an empty string.
                SelectionIcon = isSelected ? "\uF122" : string.Empty;
            } 
        }

        public string SelectionIcon { get => selectionIcon; set => SetProperty(ref selectionIcon, value); }
    }
}
