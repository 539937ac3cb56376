/*
 * Log severity levels; the shown callers write every message at INFO.
 */
namespace BravaZoSahreLog
{
    public enum LogType
    {
        INFO = 0,
        DEBUG = 1,
        ERROR = 2,
    }
}
