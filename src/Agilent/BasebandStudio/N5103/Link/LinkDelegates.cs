using System;

namespace Agilent.BasebandStudio.N5103.Link
{
    /// <summary>
    /// Raised synchronously after the line bit rate changes.
    /// </summary>
    public delegate void LinkRateChangedHandler(object sender, LinkRateEventArgs e);
}
