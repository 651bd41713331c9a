/*
 * Fixes the base builder's word size at 8 bits, so a basic frame takes 16 bytes and a UMTS frame
 * takes 614,400 bytes.
 */
using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// Builds the downlink frames at 614.4 Mbps.
    /// </summary>
    public class FrameBuilder614_4 : FrameBuilder
    {
        #region Constructor
        public FrameBuilder614_4(string barcode, ACData[] carriers, int outputSampleWidth, bool normalize)
            : base(barcode, carriers, outputSampleWidth, normalize, Frame614_4.WORD_SIZE)
        {
        }
        #endregion
    }
}
