using System;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    /// <summary>
    /// Raised synchronously when a model changes.
    /// </summary>
    public delegate void ModelChangedHandler(object sender, ModelEventArgs e);

    /// <summary>
    /// Raised synchronously for every message posted to MessageMonitorModel.
    /// </summary>
    public delegate void MessagePostedHandler(object sender, Message e);
}
