/*
 * List item view model that pairs an identifier of any type with a display label.
 */
using Caliburn.Micro.Toolkit.ComponentModel;

namespace zalbera.utilities.controls
{
    public class LabelItemViewModel<T> : ItemViewModel
    {
        private T _id;
        public T Id
        {
            get => _id;
            // Notifies on every assignment, even when the new value equals the old one.
            set
            {
                _id = value;
                NotifyOfPropertyChange(nameof(Id));
            }
        }

        private string _label;
        public string Label
        {
            get => _label;
            set => UpdateProperty(ref _label, value);
        }
    }
}
