using System;
using System.Windows.Input;

namespace com.sap.nw.nwbc.model.api.configuration.events
{
    public class InputGestureEventArgs : EventArgs
    {
        public KeyGesture InputGesture { get; set; }
        /// <summary>
        /// Set by the host when it processed the gesture.
        /// </summary>
        public bool Handled { get; set; }
    }
}
