/*
 * Picks one of four ammeter drivers by an integer type code and forwards init, de-init and current
 * reads to it. Each driver opens and closes the shared Uart itself. When PubData.DebugEn.bAmmeter
 * is set, every call succeeds without touching the port, so a reading in that mode is 0. The log
 * object stored by SetLogObj is handed to each driver's ReadCurrent to record raw replies; it may
 * be null, which the drivers check before logging.
 */
namespace FenvoVel
{
    public class Ammeter
    {

        public const int AMMETER_8808A = 0;
        public const int AMMETER_DM3058 = 1;
        public const int AMMETER_34401A = 2;
        public const int AMMETER_8246B = 3;
        
        public static Log mLogObj;

        public static void SetLogObj(Log Obj)
        {
            mLogObj = Obj;
        }


        public static bool InitConfig(Uart uart, int type)
        {
            bool bRet = false;

            if (PubData.DebugEn.bAmmeter)
            {
                return true;
            }

            // A type outside 0 to 3 matches no case and leaves bRet false, so the caller sees a
            // failed init.
            switch (type)
            {
                case AMMETER_8808A: bRet = Ammeter_8808A.Init(uart); break;
                case AMMETER_DM3058: bRet = Ammeter_DM3058.Init(uart); break;
                case AMMETER_34401A: bRet = Ammeter_34401A.Init(uart); break;
                case AMMETER_8246B: bRet = Ammeter_8246B.Init(uart); break;
                
            }

            return bRet;
        }

        public static bool DeInit(Uart uart, int type)
        {
            bool bRet = false;

            if (PubData.DebugEn.bAmmeter)
            {
                return true;
            }
            switch (type)
            {
                case AMMETER_8808A: bRet = Ammeter_8808A.DeInit(uart); break;
                case AMMETER_DM3058: bRet = Ammeter_DM3058.DeInit(uart); break;
                case AMMETER_34401A: bRet = Ammeter_34401A.DeInit(uart); break;
                case AMMETER_8246B: bRet = Ammeter_8246B.DeInit(uart); break;
                
            }

            return bRet;
        }

        public static bool ReadCurrent(Uart uart, int type, out float current)
        {
            bool bRet = false;

            // Set before the debug check so that the out value is 0 in debug mode and for an
            // unknown type.
            current = 0;
            if (PubData.DebugEn.bAmmeter)
            {
                return true;
            }

            switch (type)
            {
                case AMMETER_8808A: bRet = Ammeter_8808A.ReadCurrent(uart, out current, mLogObj); break;
                case AMMETER_DM3058: bRet = Ammeter_DM3058.ReadCurrent(uart, out current, mLogObj); break;
                case AMMETER_34401A: bRet = Ammeter_34401A.ReadCurrent(uart, out current, mLogObj); break;
                case AMMETER_8246B: bRet = Ammeter_8246B.ReadCurrent(uart, out current, mLogObj); break;
                
            }

            return bRet;
        }
    }
}
