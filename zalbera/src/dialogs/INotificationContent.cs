namespace zalbera.dialogs
{
    /// <summary>
    /// Content of a notification dialog that decides whether its dismiss closes the dialog
    /// (and with which result).
    /// </summary>
    public interface INotificationContent
    {
        bool Dismissed();
    }
}
