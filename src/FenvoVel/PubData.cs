/*
 * Program-wide state and lookup helpers, all static: calibration, test and check settings, shared
 * Uart handles, device-type and debug switches, and tables that turn HART unit codes into display
 * names, list indexes and pressure conversion factors. PresUnitConvert pivots through pascals
 * using the two coefficient tables, and uses Param.density for m, cm and mm. For this to work,
 * HartUnit, those tables and the code arrays in the unit helpers must agree. Every field is a
 * mutable static, so a value set in one part of the program is seen everywhere.
 */
using System;

namespace FenvoVel
{
	public class PubData
	{
        /// <summary>
        /// The arrays are sized from the CALIB_* counts at construction, so changing those counts
        /// later does not resize existing instances.
        /// </summary>
        public class RunData
        {
            public int[] calibSenTempAdc;
            public int[,] calibPresAdc;    //利用这两个值计算出对应的绝对的压力值，[0]通常表示25度？
            public int[] calibChipTemp;
            /// <summary>
            /// For both 2-D arrays the first index is the temperature point. The second index is
            /// the current point for calibCurrent and the pressure point for calibPresAdc.
            /// </summary>
            public float[,] calibCurrent;

            public RunData()
            {
                calibSenTempAdc = new int [CALIB_TEMP_NUM];
                calibChipTemp = new int [CALIB_TEMP_NUM];
                calibCurrent = new float [CALIB_TEMP_NUM, CALIB_CURRENT_NUM];
                calibPresAdc = new int[CALIB_TEMP_NUM, CALIB_PRES_NUM];
            }
        }

        /// <summary>
        /// Calib, Test and each new RunData take their array lengths from these counts.
        /// </summary>
        public static byte DEVICE_MAX_NUM = 32;
        public static int deviceNum;
        public static byte CALIB_TEMP_NUM = 7;
        public static byte CALIB_CURRENT_NUM = 20;
        public static byte CALIB_PRES_NUM = 21;

		public static int CALIB_T_COEFF = 100;
		public static int CALIB_P_COEFF = 1000;
		public static int CALIB_A_COEFF = 10000;
		public static float DAC_CONVERT_COEFF = 2730.625f;

        //板子版本为2P2C的单个模块通信居然不回复错误码，必须至少期待3个字节，为此特增加一个全局变量，初始化时及发下一条指令前都
        //设置为0xFF，为了舍弃此错误帧做处理
        public static bool bValveEn;
        public static byte u8RespCode2;
        public static string GetUintString(byte unitVal)
        {
            // hartUnit and strUnit are parallel arrays: code 12 at index 1 is named "kPa". The
            // same code list is repeated in GetUnitValue and GetUnitSelectIdx, and all three must
            // keep the same order for names and indexes to agree. An unknown code returns an empty
            // string.
            byte[] hartUnit = { 11, 12, 237, 6, 7, 8, 13, 14, 1, 2, 3, 4, 5, 9, 10, 45, 48, 49 };
            string[] strUnit = { "Pa", "kPa", "MPa", "psi", "bar", "mbar", "Torr", "atm", "inH2O", "inHg", "ftH2O", "mmH2O", "mmHg", "g/cm2", "kg/cm2", "m", "cm", "mm" };
            string strRet = "";

            for (int i = 0; i < hartUnit.Length; i++)
            {
                if (hartUnit[i] == unitVal)
                {
                    strRet = strUnit[i];
                    break;
                }
            }

            return strRet;
        }

        public static byte GetUnitValue(int selectIdx)
        {
            byte[] hartUnit = { 11, 12, 237, 6, 7, 8, 13, 14, 1, 2, 3, 4, 5, 9, 10, 45, 48, 49 };
            byte unitVal = 0;

            // A negative index yields 0, which is not in the list. An index of 18 or more throws
            // IndexOutOfRangeException.
            if (selectIdx >= 0)
            {
                unitVal = hartUnit[selectIdx];
            }

            return unitVal;
        }

        public static int GetUnitSelectIdx(byte unitVal)
        {
            byte[] hartUnit = { 11, 12, 237, 6, 7, 8, 13, 14, 1, 2, 3, 4, 5, 9, 10, 45, 48, 49 };
            // An unknown code falls back to index 0, the same index as Pa (code 11), so a caller
            // cannot tell the two apart.
            int selectIdx = 0;

            for (int i = 0; i < hartUnit.Length; i++)
            {
                if (hartUnit[i] == unitVal)
                {
                    selectIdx = i;
                    break;
                }
            }

            return selectIdx;
        }

        public static string GetDeviceTypeStr(byte devType)
        {
            // Only 0x21 gives VL3051. Every other value, including unknown ones, reports VL2051.
            if (devType == 0x21)
            {
                return "VL3051";
            }
            else
            {
                return "VL2051";
            }
        }

        public static string GetSensorTypeStr(byte sensorType)
        {
            string[] strSenType = { 
                                      "单晶硅", 
                                      "扩散硅",
                                  };

            // A value of 2 or more returns an empty string. The display, dot, alarm and
            // transfer-function helpers below use the same bound check.
            if (sensorType < strSenType.Length)
            {
                return strSenType[sensorType];
            }
            else
            {
                return "";
            }
        }

        public static string GetDisplayModeStr(byte displayMode)
        {
            string[] strDisplayMode = { 
                                            "PV值", 
                                            "电流值", 
                                            "工程量",
                                      };

            if (displayMode < strDisplayMode.Length)
            {
                return strDisplayMode[displayMode];
            }
            else
            {
                return "";
            }
        }

        public static string GetDisplayDotStr(byte dotNum)
        {
            string[] strDot = {  
                                "不显示小数",
                                "1位小数", 
                                "2位小数", 
                                "3位小数",
                              };

            if (dotNum < strDot.Length)
            {
                return strDot[dotNum];
            }
            else
            {
                return "";
            }
        }

        public static string GetAlarmModeStr(byte alarmMode)
        {
            string[] strAlarm = { 
                                  "22.5mA", 
                                  "3.8mA"
                                };

            if (alarmMode < strAlarm.Length)
            {
                return strAlarm[alarmMode];
            }
            else
            {
                return "";
            }
        }

        public static string GetTranCodeStr(byte codeMode)
        {
            string[] strCodeMode = { 
                                   "线性",
                                   "开方",
                                   "工程量", 
                                   };

            if (codeMode < strCodeMode.Length)
            {
                return strCodeMode[codeMode];
            }
            else
            {
                return "";
            }
        }

        public static byte ModifyCmd(byte devTypeID, byte cmdNo)
        {
            byte cmd = cmdNo;

            // Only for device type 43 are commands 120, 121 and 127 raised by 20, to 140, 141 and
            // 147. All other combinations pass through unchanged.
            if ((devTypeID == 43) && ((cmdNo == 120) || (cmdNo == 121) || (cmdNo == 127)))
            {
                cmd += 20;
            }

            return cmd;
        }

        public static class DebugEn
        {
            public static bool bAmmeter = false;
            public static bool bCtrlBoard = false;
            public static bool bHart = true;
            public static bool bPresGen = false;
            public static bool bTempBox = true;
        }

        public static class DevType
        {
            public static int presGen;
            public static int tempBox;
            public static int ammeter;
            public static int ctrlBoard;
            public static int cpc6050ch;
        }

        public static class DevUart
        {
            /// <summary>
            /// Shared Uart instances reachable from anywhere. Each field is null until some code
            /// assigns it.
            /// </summary>
            public static Uart presGen;
            public static Uart tempBox;
            public static Uart ammeter;
            public static Uart ctrlBoard;
            public static Uart device;
        }

        public static float PresUnitConvert(float fValue, int srcUnit, int dstUnit)
        {
            float fRetVal = fValue;

            // Equal codes return the input directly, so density is not applied even for m, cm or
            // mm.
            if (srcUnit == dstUnit)
            {
                return fValue;
            }

            // Step one converts the source value to pascals. A code missing from mCoeffOther2Pa
            // leaves the value unchanged, as if it were already Pa. For m, cm and mm the result is
            // also multiplied by density: 2 m with density 1.0 gives 2 × 9806.38 = 19612.76 Pa.
            if (srcUnit != PubData.HartUnit.UNIT_Pa)
            {
                for (int i = 0; i < mCoeffOther2Pa.Length; i++)
                {
                    if (srcUnit == mCoeffOther2Pa[i].unit)
                    {
                        fRetVal = (float)(fRetVal * mCoeffOther2Pa[i].fCoeff);
                        if ((srcUnit == PubData.HartUnit.UNIT_m) || (srcUnit == PubData.HartUnit.UNIT_cm)
                            || (srcUnit == PubData.HartUnit.UNIT_mm))
                        {
                            fRetVal *= PubData.Param.density;
                        }
                        break;
                    }
                }
            }

            // Step two converts pascals to the target. For m, cm and mm it also divides by
            // density, skipped when density is 0. Example: 1 bar to kPa gives 1 × 100000 = 100000
            // Pa, then × 0.001 = 100 kPa. An unknown target code returns the pascal value.
            if (dstUnit != PubData.HartUnit.UNIT_Pa)
            {
                for (int i = 0; i < mCoeffPa2Other.Length; i++)
                {
                    if (dstUnit == mCoeffPa2Other[i].unit)
                    {
                        fRetVal = (float)(fRetVal * mCoeffPa2Other[i].fCoeff);
                        if (((dstUnit == PubData.HartUnit.UNIT_m) || (dstUnit == PubData.HartUnit.UNIT_cm)
                            || (dstUnit == PubData.HartUnit.UNIT_mm)) && (PubData.Param.density != 0))
                        {
                            fRetVal /= PubData.Param.density;
                        }
                        break;
                    }
                }
            }

            return fRetVal;
        }

        public static class HartUnit
        {
            /// <summary>
            /// These codes match the hartUnit arrays above. The coefficient tables copy the values
            /// when PubData initializes, so changing a field here afterward does not update those
            /// tables.
            /// </summary>
            public static int UNIT_Pa = 11;
            public static int UNIT_kPa = 12; 
            public static int UNIT_MPa = 237; 
            public static int UNIT_psi = 6;
            public static int UNIT_bar = 7;
            public static int UNIT_mbar = 8;
            public static int UNIT_torr = 13; 
            public static int UNIT_ATM = 14;  
            public static int UNIT_InH2O = 1;
            public static int UNIT_InHg = 2;
            public static int UNIT_FtH2O = 3;
            public static int UNIT_mmH2O = 4;
            public static int UNIT_mmHg = 5;
            public static int UNIT_g_cm2 = 9;
            public static int UNIT_kg_cm2 = 10;
            public static int UNIT_m = 45;
            public static int UNIT_cm = 48;
            public static int UNIT_mm = 49;
        }

        /// <summary>
        /// Pairs a unit code with a multiplier. Inside PubData this name hides System.Convert, so
        /// framework conversions there must use the full name System.Convert.
        /// </summary>
        public class Convert
        {
            public int unit;
            public double fCoeff;
        }

        /// <summary>
        /// Multiply by fCoeff to go from the listed unit to pascals. Pa has no row because it is
        /// the pivot. The m, cm and mm factors differ by powers of ten: 9806.38, 98.0638 and
        /// 9.80638.
        /// </summary>
        public static Convert[] mCoeffOther2Pa = 
        {
          new Convert { unit = PubData.HartUnit.UNIT_kPa, fCoeff = 1000, },
          new Convert { unit = PubData.HartUnit.UNIT_MPa, fCoeff = 1000000, },
          new Convert { unit = PubData.HartUnit.UNIT_psi, fCoeff = 6894.757, },
          new Convert { unit = PubData.HartUnit.UNIT_bar, fCoeff = 100000, },
          new Convert { unit = PubData.HartUnit.UNIT_mbar, fCoeff = 100, },
          new Convert { unit = PubData.HartUnit.UNIT_torr, fCoeff = 133.32199, },
          new Convert { unit = PubData.HartUnit.UNIT_ATM, fCoeff = 101324.9966, },
          new Convert { unit = PubData.HartUnit.UNIT_InH2O, fCoeff = 249.082052, },
          new Convert { unit = PubData.HartUnit.UNIT_InHg, fCoeff = 3386.3786981, },
          new Convert { unit = PubData.HartUnit.UNIT_FtH2O, fCoeff = 2988.984624, },
          new Convert { unit = PubData.HartUnit.UNIT_mmH2O, fCoeff = 9.80638, },
          new Convert { unit = PubData.HartUnit.UNIT_mmHg, fCoeff = 133.3219921, },
          new Convert { unit = PubData.HartUnit.UNIT_g_cm2, fCoeff = 98.0665205, },
          new Convert { unit = PubData.HartUnit.UNIT_kg_cm2, fCoeff = 98066.5205, },
          new Convert { unit = PubData.HartUnit.UNIT_m, fCoeff = 9806.38, },
          new Convert { unit = PubData.HartUnit.UNIT_cm, fCoeff = 98.0638, },
          new Convert { unit = PubData.HartUnit.UNIT_mm, fCoeff = 9.80638, },
        };

        /// <summary>
        /// Multiply by fCoeff to go from pascals to the listed unit. Lookups search by code, so the
        /// row order does not matter.
        /// </summary>
        public static Convert[] mCoeffPa2Other = 
        {
          new Convert { unit = PubData.HartUnit.UNIT_kPa, fCoeff = 0.001, },
          new Convert { unit = PubData.HartUnit.UNIT_MPa, fCoeff = 0.000001, },
          new Convert { unit = PubData.HartUnit.UNIT_psi, fCoeff = 0.00014503774, },
          new Convert { unit = PubData.HartUnit.UNIT_bar, fCoeff = 0.00001, },
          new Convert { unit = PubData.HartUnit.UNIT_mbar, fCoeff = 0.01, },
          new Convert { unit = PubData.HartUnit.UNIT_torr, fCoeff = 0.0075006, },
          new Convert { unit = PubData.HartUnit.UNIT_ATM, fCoeff = 0.0000098692, },
          new Convert { unit = PubData.HartUnit.UNIT_InH2O, fCoeff = 0.0040147, },
          new Convert { unit = PubData.HartUnit.UNIT_InHg, fCoeff = 0.0002953, },
          new Convert { unit = PubData.HartUnit.UNIT_FtH2O, fCoeff = 0.0003346, },
          new Convert { unit = PubData.HartUnit.UNIT_mmH2O, fCoeff = 0.1019743, },
          new Convert { unit = PubData.HartUnit.UNIT_mmHg, fCoeff = 0.0075006, },
          new Convert { unit = PubData.HartUnit.UNIT_g_cm2, fCoeff = 0.0101972, },
          new Convert { unit = PubData.HartUnit.UNIT_kg_cm2, fCoeff = 0.0000102, },
          new Convert { unit = PubData.HartUnit.UNIT_m, fCoeff = 0.0001019743, },
          new Convert { unit = PubData.HartUnit.UNIT_cm, fCoeff = 0.01019743, },
          new Convert { unit = PubData.HartUnit.UNIT_mm, fCoeff = 0.1019743, },
        };

        // save operate param
        public static class Option
        {
            public static bool wrParams;
            public static bool trimGain;
            public static bool calibCurrent;
            public static bool calibPres;
            public static bool dataBackup;
            public static bool testCurrent;
            public static bool testPres;
            public static bool chSkipOnErr;
        }

        // save operate param
        public static class Param
        {
            public static byte unitValue;
            public static float URL;
            public static float LRL;
            public static float URL_kpa;
            public static float LRL_kpa;
            public static float URV;
            public static float LRV;

            public static int longAddr;

            public static byte displayMode;
            public static byte dotNum;
            public static byte alarmMode;
            public static byte transFun;

            public static byte devType;
            public static byte sensorType;
            public static float damp;
            public static float cutOff;

            public static string serialDate;
            public static int serialID;
            public static string password;
            public static string tag;
            public static string date;
            public static float height;
            /// <summary>
            /// PresUnitConvert reads this value. While it is still 0, converting from m, cm or mm
            /// yields 0, and converting to them skips the division.
            /// </summary>
            public static float density;
            public static string template;
            public static bool bGenerateSN;
        }

        public static class Calib
        {
            public static byte presGain;

            public static bool tempRoom;
            public static byte tempNum;
            public static byte currentNum;
            public static byte presNum;

            public static float tempUpper;
            public static float tempLower;
            public static float currentUpper;
            public static float currentLower;
            public static float presUpper;
            public static float presLower;

            /// <summary>
            /// These arrays are sized once, when Calib first initializes, from the counts 7, 20 and
            /// 21 set above. tempNum, currentNum and presNum are separate fields.
            /// </summary>
            public static float[] temp = new float[CALIB_TEMP_NUM];
            public static float[] current = new float[CALIB_CURRENT_NUM];
            public static float[] pressure = new float[CALIB_PRES_NUM];
        }

        public static class Test
        {
            public static bool tempRoom;
            public static byte tempNum;
            public static byte currentNum;
            public static byte presNum;

            public static float tempUpper;
            public static float tempLower;
            public static float currentUpper;
            public static float currentLower;
            public static float presUpper;
            public static float presLower;

            /// <summary>
            /// Same sizing as Calib, but separate arrays, so test points do not overwrite
            /// calibration points.
            /// </summary>
            public static float[] temp = new float[CALIB_TEMP_NUM];
            public static float[] current = new float[CALIB_CURRENT_NUM];
            public static float[] pressure = new float[CALIB_PRES_NUM];
        }

        public static class Check
        {
            /// <summary>
            /// Check holds wait times, sample counts and tolerances. The fields with initializers
            /// carry starting values, and the rest stay 0 or false until some code sets them.
            /// </summary>
            public static int tempBoxDelay;
            public static bool tempBoxAutoCheck;
            public static int tempBoxCheckNum;
            public static int tempBoxInterval;
            public static float tempBoxDeviation;

            public static int chipTempDelay;
            public static bool chipTempAutoCheck;
            public static int chipTempCheckNum;
            public static int chipTempInterval;
            public static float chipTempDeviation;

            public static int tempBoxDelayDef = 30;   ///回零/首次升温延迟时间
            public static int chipTempDelayDef = 40;  ///回零/首次升温延迟时间
            public static int senTempDelay = 90;
            public static int senPressDelay = 10;

            public static int currentDelay = 10;
            public static int currentCheckNum = 4;
            public static int currentInterval = 4;

            public static int presCheckNum = 4;
            public static int presInterval = 2;
            public static int presAdcDelay = 2;  /// 压力adc更新需要时间

            public static float CPCDeviation;
        }

        //选中运行指令后，把RunCmdItem中相应时间设为初始值，到时间后执行完运行指令然后把时间设为0
        public static class Seconds
        {
            public static int scan;
            public static int wrParams;
            public static int trimGain;
            public static int calib;
            public static int calibTempBox;
            public static int calibChipTemp;
            public static int calibSenTemp;
            public static int saveCalibData;
            public static int backup;
            public static int test;
            public static int testTempBox;
            public static int testChipTemp;
            public static int testSenTemp;
            public static int backToRoom;
        }
    }
}
