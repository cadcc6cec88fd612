using System.Windows.Controls;

namespace zalbera.utilities.controls.buttons
{
    /// <summary>
    ///     Interaction logic for SelectButtonView.xaml
    /// </summary>
    public partial class SelectButtonView : UserControl
    {
        /// <summary>
        /// Storyboards target named XAML parts; renaming them in markup breaks those states.
        /// </summary>
        public SelectButtonView()
        {
            InitializeComponent();
        }
    }
}
