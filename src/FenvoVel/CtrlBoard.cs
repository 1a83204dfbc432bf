/*
 * Sets outputs on a control board by writing Modbus RTU coils to slave address 1 over the Uart's
 * serial port. Coils 0 to channelNum-1 select one device channel, coils 32 to 35 set the pressure
 * valves, and coils 36 to 39 drive the alarm lamps and beeper. Each method builds a fresh Modbus
 * master on uart.mSerialPort, opens the port, writes one block of coils and closes the port again.
 * When PubData.DebugEn.bCtrlBoard is set or the box type is CTRL_BOX_NONE, every method returns
 * true without touching the port.
 */
namespace FenvoVel
{
    public class CtrlBoard
    {
        private static byte SLAVE_ADDRESS = 1;
        private static ushort DEVICE_CHANNEL_REG = 0;                                                     //device channel reg

        private static ushort PRESSURE_VALVE_REG = 32;                                                    //pressure valve reg
        private static ushort ALARM_LED_REG  = 36;                                                        //alarm led reg
        public const int CTRL_BOX_NONE = 0;
        public const int CTRL_BOX_CC08C = 1;

        public static bool SwitchDevChannel(Uart uart, int type, int channelNo, int channelNum = 32)
        {
            bool bRet = false;

            if (PubData.DebugEn.bCtrlBoard || type == CTRL_BOX_NONE)
            {
                return true;
            }

            bool[] dout;
            Modbus.Device.IModbusMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(uart.mSerialPort);

            // With one retry and a 1000 timeout, a failed or timed-out write throws inside the try
            // below and the method returns false.
            master.Transport.Retries = 1;
            master.Transport.ReadTimeout = 1000;

            if (!uart.Open())
            {
                return bRet;
            }
            try
            {
                // One coil per channel with only channelNo set. For example, channelNo 3 and
                // channelNum 32 writes coils 0 to 31 with only coil 3 on. A channelNo outside the
                // range turns every channel off. With the default of 32, the block ends just below
                // the valve coils at 32.
                dout = new bool[channelNum];
                for (int i = 0; i < channelNum; i++)
                {
                    if (i == channelNo)
                    {
                        dout[i] = true;
                    }
                    else
                    {
                        dout[i] = false;
                    }
                }
                master.WriteMultipleCoils(SLAVE_ADDRESS, DEVICE_CHANNEL_REG, dout);
                bRet = true;

                Common.COM_Sleep(500);
            }
            catch
            {
            }

            uart.Close();
            return bRet;
            
        }

        public static bool SwitchValveMode(Uart uart, int type, int presMode)
        {
            bool bRet = false;

            // The method also returns true without writing when PubData.bValveEn is off, so the
            // valves are driven only when the valve block is enabled.
            if (PubData.DebugEn.bCtrlBoard || type == CTRL_BOX_NONE || !PubData.bValveEn)
            {
                return true;
            }

            bool[] dout;
            Modbus.Device.IModbusMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(uart.mSerialPort);

            master.Transport.Retries = 1;
            master.Transport.ReadTimeout = 2000;
            if (!uart.Open())
            {
                return bRet;
            }
            try
            {
                dout = new bool[4];
                // Positive and negative set opposite patterns on the four valves; any other
                // presMode, including 0, gives the vent pattern.
                if (presMode == 1)          //positive
                {
                    dout[0] = false;
                    dout[1] = true;
                    dout[2] = false;
                    dout[3] = true;
                }
                else if (presMode == -1)    //negative
                {
                    dout[0] = true;
                    dout[1] = false;
                    dout[2] = true;
                    dout[3] = false;
                }
                else                        //vent
                {
                    dout[0] = false;
                    dout[1] = true;
                    dout[2] = true;
                    dout[3] = false;
                }

                master.WriteMultipleCoils(SLAVE_ADDRESS, PRESSURE_VALVE_REG, dout);
                bRet = true;
            }
            catch
            {
            }

            uart.Close();
            return bRet;

        }

        public static bool SetAlarmLedStatus(Uart uart, int type, bool bRed, bool bYellow, bool bGreen, bool bBeeper)
        {
            bool bRet = false;

            bool[] dout = new bool[4];
            if (PubData.DebugEn.bCtrlBoard || type == CTRL_BOX_NONE)
            {
                return true;
            }
            Modbus.Device.IModbusMaster master = Modbus.Device.ModbusSerialMaster.CreateRtu(uart.mSerialPort);
            master.Transport.Retries = 1;
            master.Transport.ReadTimeout = 1000;
            if (!uart.Open())
            {
                return bRet;
            }
            try
            {
                dout[0] = bRed;
                dout[1] = bYellow;
                dout[2] = bGreen;
                dout[3] = bBeeper;

                master.WriteMultipleCoils(SLAVE_ADDRESS, ALARM_LED_REG, dout);

                bRet = true;
            }
            catch
            {
                
            }
            uart.Close();
            return bRet;

        }
    }
}
