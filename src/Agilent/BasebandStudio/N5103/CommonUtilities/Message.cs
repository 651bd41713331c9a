/*
 * An immutable record of one posted message: its sender, text, time, and whether it is only logged
 * or also replayed to the user. MessageMonitorModel passes the sender to handlers as the event
 * sender and the whole message as the event argument.
 */
using System;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    /// <summary>
    /// LogOnly is only logged; LogAndReplayInDialog is also shown to the user.
    /// </summary>
    public enum MessageType {LogOnly, LogAndReplayInDialog}

    public class Message : EventArgs
    {
        #region Private data members
        private object _sender;
        private string _text;
        private DateTime _time;
        private MessageType _messageType;
        #endregion

        #region Constructor
        public Message(object sender, string text, DateTime time, MessageType messageType)
        {
            _sender = sender;
            _text = text;
            // The time is stored as given; the constructor does not read the clock.
            _time = time;
            _messageType = messageType;
        }
        #endregion

        #region Public methods
        public object GetSender()
        {
            return _sender;
        }

        public string GetText()
        {
            return _text;
        }

        public DateTime GetTime()
        {
            return _time;
        }

        public MessageType GetMessageType()
        {
            return _messageType;
        }
        #endregion
    }
}
