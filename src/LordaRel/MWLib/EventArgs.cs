namespace LordaRel.MWLib
{
    /// <summary>
    /// Event data holding one value, read by the handlers as e.Value.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        public T Value;

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
