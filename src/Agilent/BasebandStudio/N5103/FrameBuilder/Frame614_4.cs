using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// CPRI basic frame at 614.4 Mbps: 16 words of WORD_SIZE bits, word 0 the control word.
    /// </summary>
    public class Frame614_4
    {
        public const int WORD_SIZE = 8;
    }
}
