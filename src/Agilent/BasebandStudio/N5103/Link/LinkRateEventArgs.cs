/*
 * Carries the new line bit rate to OnLinkRateChanged handlers. LinkController creates it only
 * after the stored rate has actually changed.
 */
using System;

namespace Agilent.BasebandStudio.N5103.Link
{
    public class LinkRateEventArgs : EventArgs
    {
        #region Private data members
        private Rate _rate;
        #endregion

        #region Constructor
        public LinkRateEventArgs(Rate rate)
        {
            _rate = rate;
        }
        #endregion

        #region Public methods
        public Rate GetRate()
        {
            return _rate;
        }
        #endregion
    }
}
