namespace Aerolt.Enums
{
    public enum LogLevel
    {
        Trace,
        Information,
        Warning,
        Error
    }

    /// <summary>The menu's key binds, one row each on the Settings page.</summary>
    public enum ButtonNames
    {
        OpenGUI
    }
}
