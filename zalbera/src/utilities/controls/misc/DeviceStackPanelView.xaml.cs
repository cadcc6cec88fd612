/*
 * Code-behind for a user control, plus an exported view model that holds a fill brush and one
 * Visibility for each of three devices: webcam, mic and speaker. Each setter hands its backing
 * field, the new value and the property's name to UpdateProperty from the ScreenEx base.
 */
using System.Windows;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using Caliburn.Micro.Toolkit.ComponentModel;

namespace zalbera.utilities.controls.misc
{
    /// <summary>
    /// Interaction logic for DeviceStackPanelView.xaml
    /// </summary>
    public partial class DeviceStackPanelView : UserControl
    {
        public DeviceStackPanelView()
        {
            InitializeComponent();
        }
    }

    [Export]
    public class DeviceStackPanelViewModel : ScreenEx
    {
        #region Public Properties
        public System.Windows.Media.SolidColorBrush FillColorBrush
        {
            get
            {
                return _fillColorBrush;
            }
            set
            {
                // The name is passed as a literal, so it must be edited by hand if the property is
                // renamed.
                UpdateProperty(ref _fillColorBrush, value, "FillColorBrush");
            }
        }

        public Visibility WebcamVisibility
        {
            get
            {
                return _webcamVisibility;
            }
            set
            {
                UpdateProperty(ref _webcamVisibility, value, "WebcamVisibility");
            }
        }

        public Visibility MicVisibility
        {
            get
            {
                return _micVisibility;
            }
            set
            {
                UpdateProperty(ref _micVisibility, value, "MicVisibility");
            }
        }

        public Visibility SpeakerVisibility
        {
            get
            {
                return _speakerVisibility;
            }
            set
            {
                UpdateProperty(ref _speakerVisibility, value, "SpeakerVisibility");
            }
        }
        #endregion

        #region Private Variables
        /// <summary>
        /// Runs during construction: FindResource needs Application.Current and throws if the key
        /// is missing, and the cast throws if the resource is not a SolidColorBrush.
        /// </summary>
        private System.Windows.Media.SolidColorBrush _fillColorBrush = (System.Windows.Media.SolidColorBrush)Application.Current.FindResource("AM22_BackgroundBrush");
        /// <summary>
        /// All three device indicators start collapsed and stay hidden until a setter makes them
        /// visible.
        /// </summary>
        private Visibility _webcamVisibility = Visibility.Collapsed;
        private Visibility _micVisibility = Visibility.Collapsed;
        private Visibility _speakerVisibility = Visibility.Collapsed;
        #endregion
    }
}
