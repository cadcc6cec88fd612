namespace zalbera.app.view
{
  /// <summary>
  /// Interaction logic for ComboBoxSelectedCulture.xaml
  /// </summary>
  public partial class ComboBoxSelectedCulture
  {
    /// <summary>
    /// Caliburn.Micro binds CultureSelected by name to the matching view-model property.
    /// </summary>
    public ComboBoxSelectedCulture()
    {
      InitializeComponent();
    }
  }
}
