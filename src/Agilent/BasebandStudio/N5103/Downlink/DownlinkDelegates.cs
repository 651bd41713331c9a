/*
 * Handler types for DownlinkController's streaming-started and address-changed events.
 */
using System;

namespace Agilent.BasebandStudio.N5103.Downlink
{
    public delegate void DLCompletedHandler(object sender, EventArgs e);

    public delegate void WBChangedHandler(object sender, EventArgs e);
}
