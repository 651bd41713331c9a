using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// CPRI basic frame at 2457.6 Mbps: 16 words of WORD_SIZE bits, word 0 the control word.
    /// </summary>
    public class Frame2457_6
    {
        public const int WORD_SIZE = 32;
    }
}
