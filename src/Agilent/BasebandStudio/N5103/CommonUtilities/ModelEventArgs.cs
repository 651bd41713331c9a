using System;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    /// <summary>
    /// Load: the whole model was copied in; ParameterChanged: one parameter was set.
    /// </summary>
    public enum EventType {Load, ParameterChanged}

    public class ModelEventArgs : EventArgs
    {
        #region Private data members
        private EventType _eventType;
        #endregion

        #region Constructor
        public ModelEventArgs(EventType eventType)
        {
            _eventType = eventType;
        }
        #endregion

        #region Public methods
        public EventType GetEventType()
        {
            return _eventType;
        }
        #endregion
    }
}
