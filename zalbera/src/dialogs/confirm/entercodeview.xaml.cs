namespace zalbera.dialogs.confirm
{
    using System.Windows.Controls;

    public partial class EnterCodeView : UserControl
    {
    }
}
