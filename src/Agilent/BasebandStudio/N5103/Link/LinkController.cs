using System;

namespace Agilent.BasebandStudio.N5103.Link
{
    /// <summary>
    /// CPRI line bit rates: 614.4, 1228.8 and 2457.6 Mbps.
    /// </summary>
    public enum Rate {R614p4Mbps, R1228p8Mbps, R2457p6Mbps}

    /// <summary>
    /// Holds the link's line bit rate and tells listeners when it changes.
    /// </summary>
    public class LinkController
    {
        #region Event declarations
        public event LinkRateChangedHandler OnLinkRateChanged;
        #endregion

        #region Private data members
        private Rate _lineBitRate = Rate.R614p4Mbps;
        #endregion

        #region Public methods
        public Rate GetLineBitRate()
        {
            return _lineBitRate;
        }

        /// <summary>
        /// OnLinkRateChanged is raised only on a real change.
        /// </summary>
        public void SetLineBitRate(Rate rate)
        {
            if (_lineBitRate != rate)
            {
                _lineBitRate = rate;
                if (OnLinkRateChanged != null)
                {
                    OnLinkRateChanged(this, new LinkRateEventArgs(rate));
                }
            }
        }
        #endregion
    }
}
