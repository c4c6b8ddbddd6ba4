using System;

namespace SmartMovie
{
    /// <summary>
    /// What a model or view is initialized with.
    /// </summary>
    public class MVCInfo
    {
    }

    /// <summary>
    /// The hint ModelViewManager passes to the view factories; level picks the kind of view.
    /// </summary>
    public class MvViewHint
    {
        public MvExpertLevel level;
    }

    public class ModelShuttingDownEventArgs : EventArgs
    {
    }
}
