using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// CPRI basic frame at 1228.8 Mbps: 16 words of WORD_SIZE bits, word 0 the control word.
    /// </summary>
    public class Frame1228_8
    {
        public const int WORD_SIZE = 16;
    }
}
