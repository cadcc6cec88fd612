/*
 * Holds a key and value for a toast notification; both can be changed after construction.
 */
namespace zalbera.Events
{
    public class ToastEvent
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public ToastEvent(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
