/*
 * Represents one sort option, identified by the base item's Id, with a direction and an icon.
 * Pressing the option while it is selected flips the direction, which refreshes the icon and
 * raises DirectionChanged. Selection changes also refresh the icon, which is the ascending or
 * descending geometry only when selected and empty otherwise.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

using zalbera.utilities;
using zalbera.utilities.controls;
using zalbera.services.properties;

namespace zalbera.dialogs.discover
{
    public class DiscoverSortOptionsViewModel : LabelItemViewModel<ReceiverEndpointViewModel.SortOptions>
    {
        private static readonly Geometry Ascending = AppResources.GetAppResource("IconAscending", Geometry.Empty);
        private static readonly Geometry Descending = AppResources.GetAppResource("IconDescending", Geometry.Empty);

        /// <summary>
        /// Raised after each direction change, with this option and its new direction.
        /// </summary>
        public event Action<DiscoverSortOptionsViewModel, ReceiverEndpointViewModel.SortDirection> DirectionChanged;

        private ReceiverEndpointViewModel.SortDirection _direction;
        private Geometry _icon;
        public ReceiverEndpointViewModel.SortOptions Sort { get { return Id; } }

        public ReceiverEndpointViewModel.SortDirection Direction
        {
            get { return _direction; }
            set { UpdateProperty(ref _direction, value, OnIsAscendingChanged); }
        }

        public Geometry Icon
        {
            get { return _icon; }
            set { UpdateReference(ref _icon, value); }
        }

        public void OnMousePressed(MouseButtonEventArgs args)
        {
            // Presses on an unselected option leave the direction unchanged.
            if (IsSelected)
            {
                Direction = Direction == ReceiverEndpointViewModel.SortDirection.Ascending
                    ? ReceiverEndpointViewModel.SortDirection.Descending
                    : ReceiverEndpointViewModel.SortDirection.Ascending;
            }
        }

        public void OnMouseReleased(MouseButtonEventArgs args)
        {
        }

        private void OnIsAscendingChanged(ReceiverEndpointViewModel.SortDirection old, ReceiverEndpointViewModel.SortDirection @new)
        {
            UpdateIcon();
            DirectionChanged?.Invoke(this, @new);
        }


        protected override void OnIsSelectedChanged(bool old, bool @new)
        {
            base.OnIsSelectedChanged(old, @new);
            UpdateIcon();
        }

        private void UpdateIcon()
        {
            // For example, selected with Descending gives the Descending geometry, while
            // unselected gives Geometry.Empty whatever the direction.
            Icon = (IsSelected
                ? (Direction == ReceiverEndpointViewModel.SortDirection.Ascending
                    ? Ascending
                    : Descending)
                : Geometry.Empty);
        }
    }
}
