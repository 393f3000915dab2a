/*
 * Two severities, Info and Error, that mark each logged line.
 */
namespace spaceNameMain
{
    public enum LogType
    {
        Info,
        Error
    }
}
