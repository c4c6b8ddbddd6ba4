namespace SmartMovie
{
    /// <summary>
    /// EditActionType
    /// </summary>
    public enum EditActionType
    {
        /// <summary>
        /// Simulate it
        /// </summary>
        simulateIt,

        /// <summary>
        /// Do it actully
        /// </summary>
        doIt,

        /// <summary>
        /// Cancel
        /// </summary>
        cancel,
    }

    /// <summary>
    /// EditActionResult
    /// </summary>
    public interface IEditActionResult
    {
        /// <summary>
        /// can do
        /// </summary>
        bool CanDo { get; set; }

        /// <summary>
        /// Get object that used to process error(s).
        /// </summary>
        IEditActionErrorProcessor GetProcessor();

    }

    /// <summary>
    /// EditActionResult
    /// </summary>
    public interface IEditActionErrorProcessor
    {
        /// <summary>
        /// The function to process error
        /// </summary>
        void ProcessError();
    }
}
