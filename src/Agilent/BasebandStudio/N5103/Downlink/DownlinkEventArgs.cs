/*
 * Event arguments for a downlink model change. Every instance is a ParameterChanged event that
 * carries the DownlinkParam that changed, which GetParam returns. A listener of
 * Model.OnModelChanged can cast the ModelEventArgs to this type, as the tests do.
 */
using System;
using Agilent.BasebandStudio.N5103.CommonUtilities;

namespace Agilent.BasebandStudio.N5103.Downlink
{
    /// <summary>
    /// The downlink model's parameters, one of which each change event carries.
    /// </summary>
    public enum DownlinkParam {OperatingState, OutputSampleWidth, FramePacking, NumberOfCarriersAllowed,
        NumberOfCarriersEnabled, Normalize, Carriers}

    public class DownlinkEventArgs : ModelEventArgs
    {
        #region Private data members
        private DownlinkParam _param;
        #endregion

        #region Constructor
        public DownlinkEventArgs(DownlinkParam param) : base(EventType.ParameterChanged)
        {
            _param = param;
        }
        #endregion

        #region Public methods
        public DownlinkParam GetParam()
        {
            return _param;
        }
        #endregion
    }
}
