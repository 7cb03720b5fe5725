/*
 * Passes a message to Load.Log at the method that matches the plug-in's LogLevel. Any level other
 * than Error, Warning and Information is written as debug.
 */
using Aerolt.Enums;

namespace Aerolt.Helpers
{
    public static class Tools
    {
        /// <summary>Writes to the plug-in's log at the given level.</summary>
        public static void Log(LogLevel level, string message)
        {
            switch (level)
            {
                case LogLevel.Error: Load.Log.LogError(message); break;
                case LogLevel.Warning: Load.Log.LogWarning(message); break;
                case LogLevel.Information: Load.Log.LogInfo(message); break;
                default: Load.Log.LogDebug(message); break;
            }
        }
    }
}
