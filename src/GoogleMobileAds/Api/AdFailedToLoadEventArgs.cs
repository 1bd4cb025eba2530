using System;

namespace GoogleMobileAds.Api
{
    /// <summary>Class to hold the failed to load event.</summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Description of the load failure, passed to event handlers.
        /// </summary>
        public string Message { get; set; }
    }
}
