/*
 * Base view model for selectable list items, raising both a property-change notification and the
 * IsSelectedChanged event whenever the selection flag is updated.
 */
using System;
using Caliburn.Micro.Toolkit.ComponentModel;


namespace zalbera.utilities.controls
{
    public abstract class ItemViewModel : ScreenEx
    {
        #region Public Events

        public event Action<ItemViewModel, bool> IsSelectedChanged;

        #endregion

        #region Public Properties

        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => UpdateProperty(ref _isSelected, value, OnIsSelectedChanged);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Passed to UpdateProperty as the callback for the old and new values; overrides should
        /// call the base so the notification and event still fire.
        /// </summary>
        protected virtual void OnIsSelectedChanged(bool old, bool @new)
        {
            NotifyOfPropertyChange(nameof(IsSelected));
            IsSelectedChanged?.Invoke(this, @new);
        }

        #endregion
    }
}
