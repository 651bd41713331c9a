/*
 * Fixes the base builder's word size at 16 bits, so a basic frame takes 32 bytes and a UMTS frame
 * takes 1,228,800 bytes.
 */
using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// Builds the downlink frames at 1228.8 Mbps.
    /// </summary>
    public class FrameBuilder1228_8 : FrameBuilder
    {
        #region Constructor
        public FrameBuilder1228_8(string barcode, ACData[] carriers, int outputSampleWidth, bool normalize)
            : base(barcode, carriers, outputSampleWidth, normalize, Frame1228_8.WORD_SIZE)
        {
        }
        #endregion
    }
}
