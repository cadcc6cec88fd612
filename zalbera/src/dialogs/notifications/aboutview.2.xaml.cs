namespace zalbera.dialogs.notifications
{
    using System.Windows.Controls;

    public partial class AboutView : UserControl
    {
    }
}
