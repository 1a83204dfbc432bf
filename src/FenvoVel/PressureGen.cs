/*
 * Forwards pressure-generator operations to the driver for one of five type codes and serializes
 * them with a single static semaphore, so only one command sequence runs at a time within this
 * process. Three type codes map to the same PresGen_CPC methods. PRE_GEN_BEAMEX_POC8 and
 * PRE_GEN_CONST82X go to their own classes and have no leak test or channel selection here. With
 * PubData.DebugEn.bPresGen set, no port is used and every call returns true: SetPressure stores
 * the request and GetPressure returns it, acting as a simulated generator.
 */
using System;
using System.Threading;

using System.IO.Ports;

namespace FenvoVel
{
    public class PressureGen
    {
        public const int PRE_GEN_CPC4000 = 0;
        public const int PRE_GEN_CPC6000 = 1;
        public const int PRE_GEN_CPC6050 = 2;
        public const int PRE_GEN_BEAMEX_POC8 = 3;
        public const int PRE_GEN_CONST82X = 4;


        /// <summary>
        /// Initial and maximum count are both 1, so WaitOne blocks a second caller until the first
        /// releases the semaphore at the end of its call.
        /// </summary>
        private static System.Threading.Semaphore mSem = new System.Threading.Semaphore(1, 1);

        /// <summary>
        /// Used only in debug mode, where it holds the last requested pressure for GetPressure to
        /// return.
        /// </summary>
        private static float mSetPressure = 0f;

        /// <summary>
        /// Passed to each driver's GetPressure for logging raw replies.
        /// </summary>
        public static Log mLogObj;

        public static void SetLogObj(Log Obj)
        {
            mLogObj = Obj;
        }

        public static bool StartZero(Uart uart, int type)
        {
            bool bRet = false;

            if (PubData.DebugEn.bPresGen)
            {
                return true;
            }


            // Taken only after the debug check, so simulated calls never wait on a real one.
            mSem.WaitOne();
            // A type outside 0 to 4 matches no case and returns false, still after taking and
            // releasing the semaphore.
            switch (type)
            {
                case PRE_GEN_CPC4000: bRet = PresGen_CPC.StartZero(uart); break;
                case PRE_GEN_CPC6000: bRet = PresGen_CPC.StartZero(uart); break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC.StartZero(uart); break;
                case PRE_GEN_BEAMEX_POC8: bRet = PresGen_BeamexPOC8.StartZero(uart); break;
                case PRE_GEN_CONST82X: bRet = PresGen_ConST82X.StartZero(uart); break;

            }

            mSem.Release();
            return bRet;
        }

        public static bool StartLeakTest(Uart uart, int type)
        {
            bool bRet = false;

            if (PubData.DebugEn.bPresGen)
            {
                return true;
            }

            mSem.WaitOne();
            switch (type)
            {
                case PRE_GEN_CPC4000: bRet = PresGen_CPC.StartLeakTest(uart); break;
                case PRE_GEN_CPC6000: bRet = PresGen_CPC.StartLeakTest(uart); break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC.StartLeakTest(uart); break;
                case PRE_GEN_BEAMEX_POC8: break;
                case PRE_GEN_CONST82X: break;

            }

            mSem.Release();
            return bRet;
        }

        public static bool GetLeakTestResult(Uart uart, int type, out bool result)
        {
            bool bRet = false;

            // Set first so that result is false for every type without a leak test and on any
            // failure.
            result = false;
            if (PubData.DebugEn.bPresGen)
            {
                // In debug mode the leak test always passes.
                result = true;
                return true;
            }

            mSem.WaitOne();
            switch (type)
            {
                case PRE_GEN_CPC4000: bRet = PresGen_CPC.GetLeakTestResult(uart, out result); break;
                case PRE_GEN_CPC6000: bRet = PresGen_CPC.GetLeakTestResult(uart, out result); break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC.GetLeakTestResult(uart, out result); break;
                case PRE_GEN_BEAMEX_POC8: break;
                case PRE_GEN_CONST82X: break;

            }

            mSem.Release();
            return bRet;
        }

        public static bool SetChannel(Uart uart, int type, string chName)
        {
            bool bRet = false;

            if (PubData.DebugEn.bPresGen)
            {
                return true;
            }

            mSem.WaitOne();
            switch (type)
            {
                // Of the CPC types, only PRE_GEN_CPC6050 selects a channel; CPC4000 and CPC6000
                // return false.
                case PRE_GEN_CPC4000: break;
                case PRE_GEN_CPC6000: break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC6050.SetChannel(uart, chName); break;
                case PRE_GEN_BEAMEX_POC8: break;
                case PRE_GEN_CONST82X: break;
            }

            mSem.Release();
            return bRet;
        }

        public static bool SetVentMode(Uart uart, int type)
        {
            bool bRet = false;

            if (PubData.DebugEn.bPresGen)
            {
                return true;
            }

            mSem.WaitOne();
            switch (type)
            {
                case PRE_GEN_CPC4000: bRet = PresGen_CPC.SetVentMode(uart); break;
                case PRE_GEN_CPC6000: bRet = PresGen_CPC.SetVentMode(uart); break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC.SetVentMode(uart); break;
                case PRE_GEN_BEAMEX_POC8: bRet = PresGen_BeamexPOC8.SetVentMode(uart); break;
                case PRE_GEN_CONST82X: bRet = PresGen_ConST82X.SetVentMode(uart); break;
            }

            mSem.Release();
            return bRet;
        }

        public static bool SetControlMode(Uart uart, int type)
        {
            bool bRet = false;

            if (PubData.DebugEn.bPresGen)
            {
                return true;
            }

            mSem.WaitOne();
            switch (type)
            {
                case PRE_GEN_CPC4000: bRet = PresGen_CPC.SetControlMode(uart); break;
                case PRE_GEN_CPC6000: bRet = PresGen_CPC.SetControlMode(uart); break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC.SetControlMode(uart); break;
                case PRE_GEN_BEAMEX_POC8: bRet = PresGen_BeamexPOC8.SetControlMode(uart); break;
                case PRE_GEN_CONST82X: bRet = PresGen_ConST82X.SetControlMode(uart); break;
            }

            mSem.Release();
            return bRet;
        }

        public static bool SetPressure(Uart uart, int type, float pressure)
        {
            bool bRet = false;

            // Applied before the debug branch, so the simulated read-back also holds the
            // magnitude; the CPC driver takes the absolute value again, which changes nothing.
            if (PubData.bValveEn)
            {
                pressure = Math.Abs(pressure);
            }

            if (PubData.DebugEn.bPresGen)
            {
                mSetPressure = pressure;
                return true;
            }

            mSem.WaitOne();
            switch (type)
            {
                case PRE_GEN_CPC4000: bRet = PresGen_CPC.SetPressure(uart, pressure); break;
                case PRE_GEN_CPC6000: bRet = PresGen_CPC.SetPressure(uart, pressure); break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC.SetPressure(uart, pressure); break;
                case PRE_GEN_BEAMEX_POC8: bRet = PresGen_BeamexPOC8.SetPressure(uart, pressure); break;
                case PRE_GEN_CONST82X: bRet = PresGen_ConST82X.SetPressure(uart, pressure); break;
            }

            mSem.Release();
            return bRet;
        }

        public static bool GetPressure(Uart uart, int type, out float pressure)
        {
            bool bRet = false;

            pressure = 0;
            // Example in debug mode: SetPressure with -1.5 while PubData.bValveEn is on stores
            // 1.5, and this returns 1.5; with the valve block off it returns -1.5.
            if (PubData.DebugEn.bPresGen)
            {
                pressure = mSetPressure;
                return true;
            }
            mSem.WaitOne();
            switch (type)
            {
                case PRE_GEN_CPC4000: bRet = PresGen_CPC.GetPressure(uart, out pressure, mLogObj); break;
                case PRE_GEN_CPC6000: bRet = PresGen_CPC.GetPressure(uart, out pressure, mLogObj); break;
                case PRE_GEN_CPC6050: bRet = PresGen_CPC.GetPressure(uart, out pressure, mLogObj); break;
                case PRE_GEN_BEAMEX_POC8: bRet = PresGen_BeamexPOC8.GetPressure(uart, out pressure, mLogObj); break;
                case PRE_GEN_CONST82X: bRet = PresGen_ConST82X.GetPressure(uart, out pressure, mLogObj); break;
            }

            mSem.Release();
            return bRet;
        }
    }
}
