using System;

namespace Agilent.BasebandStudio.N5103.FrameBuilder
{
    /// <summary>
    /// Raised synchronously when a carrier's IsEnabled really changes.
    /// </summary>
    public delegate void ACEnabledEventHandler(object sender, ACEnabledEventArgs e);
}
