namespace ObvoLia
{
    /// <summary>
    /// The requests the Code Tracker window passes to its external event handler through
    /// RequestInterlocker, which stores them as int; 0 means no request is pending.
    /// </summary>
    public enum RequestId
    {
        None = 0,
        /// <summary>
        /// Classify and number the elements of the chosen category or setting.
        /// </summary>
        Run = 1
    }
}
