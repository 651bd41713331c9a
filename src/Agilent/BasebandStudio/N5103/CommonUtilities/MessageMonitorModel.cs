using System;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    /// <summary>
    /// Hands every posted message to the message views that listen to OnMessagePosted.
    /// </summary>
    public class MessageMonitorModel
    {
        #region Event declarations
        public static event MessagePostedHandler OnMessagePosted;
        #endregion

        #region Public methods
        public static void PostMessage(Message m)
        {
            MessagePostedHandler handler = OnMessagePosted;
            if (handler != null)
            {
                handler(m.GetSender(), m);
            }
        }
        #endregion
    }
}
