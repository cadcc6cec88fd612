namespace zalbera.app
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	public partial class SettingsView
	{
    /// <summary>
    /// Caliburn.Micro conventions bind each named element in the markup to the view-model member of
    /// that name.
    /// </summary>
    public SettingsView()
    {
    }
  }
}
