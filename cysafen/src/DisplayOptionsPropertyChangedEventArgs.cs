/*
 * Event data pairing a display-option property name with its new value, both set by the
 * constructor.
 */
using System;

namespace cysafen
{
    public class DisplayOptionsPropertyChangedEventArgs : EventArgs
    {
        public string sProperty = "";
        public object Value;
        public DisplayOptionsPropertyChangedEventArgs(string property, object value)
        {
            sProperty = property;
            Value = value;
        }
    }
}
