/*
 * Fixes the base builder's word size at 32 bits, so a basic frame takes 64 bytes and a UMTS frame
 * takes 2,457,600 bytes.
 */
using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// Builds the downlink frames at 2457.6 Mbps.
    /// </summary>
    public class FrameBuilder2457_6 : FrameBuilder
    {
        #region Constructor
        public FrameBuilder2457_6(string barcode, ACData[] carriers, int outputSampleWidth, bool normalize)
            : base(barcode, carriers, outputSampleWidth, normalize, Frame2457_6.WORD_SIZE)
        {
        }
        #endregion
    }
}
