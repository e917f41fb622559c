/*
 * Reads the LogPath variable from the NLog configuration behind a logger. It returns an empty
 * string when the logger, its factory configuration or the variable is missing.
 */
using NLog;

namespace Tools
{
    public static class LoggerExtension
    {
        private const string LogPathKey = "LogPath";

        public static string LogPath(this ILogger logger)
        {
            if (logger.IsNotNull())
            {
                var configuration = logger.Factory?.Configuration;

                if (configuration.IsNotNull()
                    && configuration.Variables.ContainsKey(LogPathKey))
                {
                    // A stored null value comes back as null rather than as the empty string.
                    return configuration.Variables[LogPathKey]?.ToString();
                }
            }

            return string.Empty;
        }
    }
}
