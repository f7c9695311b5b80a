/*
 * Generic event data pairing a value before and after a change; the constructor takes the old
 * value first.
 */
namespace PrireRa.Copters
{
    using System;

    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T NewValue { get; set; }

        public T OldValue { get; set; }
    }
}
