namespace zalbera.dialogs.confirm
{
    using System.Windows.Controls;

    public partial class CheckUpdateView : UserControl
    {
    }
}
