/*
 * Logs the message as the only argument of a "{0}" format, so braces inside it stay literal.
 */
using Vintagestory.API.Common;

namespace SharedLibrary
{
    public static class LoggerExtension
    {
        public static void Output(this ILogger logger, EnumLogType logType, string message)
        {
            logger.Log(logType, "{0}", message);
        }
    }
}
