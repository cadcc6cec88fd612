// Stand-in for CSharp.Toolkit's UserApi (the library is not served by any registry): the user32
// calls the parts make.
namespace CSharp.Toolkit.Win32
{
    using System.Runtime.InteropServices;

    public static class UserApi
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string message);
    }
}
