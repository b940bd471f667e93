namespace Richman11Accessibility
{
    /// <summary>
    /// Log category for DebugLogger.
    /// </summary>
    public enum LogCategory
    {
        /// <summary>
        /// Values are fixed explicitly so categories keep their numbers if reordered.
        /// </summary>
        Input = 0,
        State = 1,
        Handler = 2,
        Game = 3
    }
}
