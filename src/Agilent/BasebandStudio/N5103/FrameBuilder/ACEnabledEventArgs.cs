/*
 * Carries a carrier's new IsEnabled value to ACEnabled handlers. ACData creates it only after a
 * real change, so the value always differs from the previous one.
 */
using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    public class ACEnabledEventArgs : EventArgs
    {
        #region Private data members
        private bool _isEnabled;
        #endregion

        #region Constructor
        public ACEnabledEventArgs(bool isEnabled)
        {
            _isEnabled = isEnabled;
        }
        #endregion

        #region Public methods
        public bool IsEnabled()
        {
            return _isEnabled;
        }
        #endregion
    }
}
