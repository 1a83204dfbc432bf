/*
 * Two enums with explicit values from zero, so default(LogType) is Daily and default(MsgType)
 * Unknown.
 */
namespace FenvoVel
{
    public enum LogType
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
        Annually = 3,
    }

    public enum MsgType
    {
        Unknown = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        Success = 4,
    }
}
