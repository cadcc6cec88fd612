/*
 * Presents one screen position as a menu item with an icon, an image and a label. It also keeps a
 * display label that marks the item as current while it is selected. The constructor builds that
 * label from the initial selection state, and OnIsSelectedChanged rebuilds it in the same format
 * on each later change. A menu click logs the position and selects the item.
 */
using System.ComponentModel.Composition;
using Crestron.Zalbera.Common.Impl.Logger;
using Crestron.Zalbera.Presentation.Core.Enums;

namespace zalbera.services.properties
{
    [Export]
    public class ScreenPositionViewModel : utilities.controls.ItemViewModel
    {
        private const string Tag = "screen-position";

        private readonly ScreenPosition _position;
        private readonly System.Windows.Media.Geometry _icon;
        private readonly string _label;
        private readonly System.Windows.Shapes.Path _image;
        private string _labelSelected;

        public ScreenPosition Position => _position;
        public System.Windows.Media.Geometry Icon => _icon;
        public System.Windows.Shapes.Path Image => _image;
        public string Label => _label;
        public string LabelSelected
        {
            get
            {
                return _labelSelected;
            }
            set
            {
                UpdateProperty(ref _labelSelected, value);
            }
        }

        public ScreenPositionViewModel(ScreenPosition position, System.Windows.Media.Geometry icon, string label, System.Windows.Shapes.Path image)
        {
            _position = position;
            _icon = icon;
            _label = label;
            _image = image;

            // Example: a label of Left while selected gives Left followed by the
            // screen_position_current resource text in parentheses; when unselected it gives just
            // Left.
            LabelSelected = Label + (IsSelected ? " (" + Properties.Resources.screen_position_current + ")" : "");
        }

        public void OnMenuScreenPositionClicked()
        {
            Log.Info(Tag, "ScreenPosition.OnMenuScreenPositionClicked  position= {0}", Position);
            // This only sets the selection; the label is refreshed by the OnIsSelectedChanged
            // override rather than here.
            IsSelected = true;

        }

        protected override void OnIsSelectedChanged(bool old, bool @new)
        {
            // The base runs first, then the label is rebuilt from the new value so that it matches
            // the selection.
            base.OnIsSelectedChanged(old, @new);
            LabelSelected = Label + (@new ? " (" + Properties.Resources.screen_position_current + ")" : "");
        }
    }
}
