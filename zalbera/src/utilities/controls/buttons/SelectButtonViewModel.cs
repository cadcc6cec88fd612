/*
 * Holds the display settings of a selectable button as bindable properties: text, icon geometries,
 * icon size limits and scales, opacities and font weight, most with a selected and an unselected
 * variant, alongside the IsSelected and IsEnabled flags. Each setter passes its backing field, the
 * new value and the property name as a string literal to a helper inherited from ScreenEx, so
 * renaming a property means changing that string as well. The class computes nothing itself, and
 * choosing between the selected and unselected variants is left to the code that reads IsSelected.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;

namespace zalbera.utilities.controls.buttons
{
    /// <summary>
    /// MEF export under its own type, so a composition container can supply instances of this view
    /// model.
    /// </summary>
    [Export]
    public class SelectButtonViewModel : Caliburn.Micro.Toolkit.ComponentModel.ScreenEx
    {
        public enum ButtonPaths
        {
            SinglePath,
            DoublePath
        }

        #region Styling
        /// <summary>
        /// Until a value is set, this field holds SinglePath, because SinglePath is the enum's zero
        /// member and so its default value.
        /// </summary>
        private ButtonPaths _buttonPathType;
        public ButtonPaths ButtonPathType { get { return _buttonPathType; } set { UpdateProperty(ref _buttonPathType, value, "ButtonPathType"); } }

        /// <summary>
        /// Text, highlight and icon flags start true, so each part is on until switched off, and
        /// every opacity starts at 1, which is fully opaque.
        /// </summary>
        private bool _showText = true;
        private double _opacitySelected = 1;
        private double _opacitySelected1 = 1;
        private double _opacityUnselected = 1;
        private double _opacityUnselected1 = 1;
        public double OpacitySelected { get { return _opacitySelected; } set { UpdateProperty(ref _opacitySelected, value, "OpacitySelected"); } }
        public double OpacitySelected1 { get { return _opacitySelected1; } set { UpdateProperty(ref _opacitySelected1, value, "OpacitySelected1"); } }
        

        public double OpacityUnselected { get { return _opacityUnselected; } set { UpdateProperty(ref _opacityUnselected, value, "OpacityUnselected"); } }
        public double OpacityUnselected1 { get { return _opacityUnselected1; } set { UpdateProperty(ref _opacityUnselected1, value, "OpacityUnselected1"); } }
       
        public bool ShowText { get { return _showText; } set { UpdateProperty(ref _showText, value, "ShowText"); } }
        private bool _showHighlight = true;
        public bool ShowHighlight { get { return _showHighlight; } set { UpdateProperty(ref _showHighlight, value, "ShowHighlight"); } }
        private bool _showIcon = true;
        public bool ShowIcon { get { return _showIcon; } set { UpdateProperty(ref _showIcon, value, "ShowIcon"); } }
        private bool _isSelected;
        /// <summary>
        /// IsEnabled starts at the bool default of false, unlike the Show flags above, so it reads
        /// false until a caller sets it.
        /// </summary>
        private bool _isEnabled;
        private string _unselectedText;
        private string _selectedText;
        /// <summary>
        /// Both the selected and unselected icon limits default to 14 by 14.
        /// </summary>
        private double _iconMaxWidthSelected = 14;
        private double _iconMaxHeightSelected = 14;
        private double _iconMaxWidthUnselected = 14;
        private double _iconMaxHeightUnselected = 14;

        public double IconMaxWidthSelected { get { return _iconMaxWidthSelected; } set { UpdateProperty(ref _iconMaxWidthSelected, value, "IconMaxWidthSelected"); } }
        public double IconMaxHeightSelected { get { return _iconMaxHeightSelected; } set { UpdateProperty(ref _iconMaxHeightSelected, value, "IconMaxHeightSelected"); } }
        public double IconMaxWidthUnselected { get { return _iconMaxWidthUnselected; } set { UpdateProperty(ref _iconMaxWidthUnselected, value, "IconMaxWidthUnselected"); } }
        public double IconMaxHeightUnselected { get { return _iconMaxHeightUnselected; } set { UpdateProperty(ref _iconMaxHeightUnselected, value, "IconMaxHeightUnselected"); } }
        private Geometry _unselectedIcon;
        private Geometry _selectedIcon;

        private Geometry _unselectedIcon1;
        private Geometry _selectedIcon1;

        /// <summary>
        /// Both icon scale factors default to 1.
        /// </summary>
        private double _unselectedIconScale = 1;
        private double _selectedIconScale = 1;

        public double UnselectedIconScale { get { return _unselectedIconScale; } set { UpdateProperty(ref _unselectedIconScale, value, "UnselectedIconScale"); } }
        public double SelectedIconScale { get { return _selectedIconScale; } set { UpdateProperty(ref _selectedIconScale, value, "SelectedIconScale"); } }

        public bool IsSelected { get { return _isSelected; } set { UpdateProperty(ref _isSelected, value, "IsSelected"); } }
        public bool IsEnabled { get { return _isEnabled; } set { UpdateProperty(ref _isEnabled, value, "IsEnabled"); } }
        public string UnselectedText { get { return _unselectedText; } set { UpdateProperty(ref _unselectedText, value, "UnselectedText"); } }
        public string SelectedText { get { return _selectedText; } set { UpdateProperty(ref _selectedText, value, "SelectedText"); } }
        /// <summary>
        /// Geometry properties go through UpdateReference, while the value-typed and string
        /// properties use UpdateProperty.
        /// </summary>
        public Geometry UnselectedIcon { get { return _unselectedIcon; } set { UpdateReference(ref _unselectedIcon, value, "UnselectedIcon"); } }
        public Geometry SelectedIcon { get { return _selectedIcon; } set { UpdateReference(ref _selectedIcon, value, "SelectedIcon"); } }

        public Geometry UnselectedIcon1 { get { return _unselectedIcon1; } set { UpdateReference(ref _unselectedIcon1, value, "UnselectedIcon1"); } }
        public Geometry SelectedIcon1 { get { return _selectedIcon1; } set { UpdateReference(ref _selectedIcon1, value, "SelectedIcon1"); } }

        private FontWeight _fontWeight = FontWeights.Regular;

        /// <summary>
        /// Starts as FontWeights.Regular; the setter is written before the getter here, and C#
        /// treats the two orders the same.
        /// </summary>
        public FontWeight FontWeight { 
            set { 
                UpdateProperty(ref _fontWeight, value, "FontWeight"); } 
            get { return _fontWeight; } }
        #endregion Styling

        /// <summary>
        /// The constructor does nothing, so every starting value comes from the field initializers
        /// above.
        /// </summary>
        public SelectButtonViewModel()
        {
            
        }
    }
}
