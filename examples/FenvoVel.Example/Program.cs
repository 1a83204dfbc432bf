using System;
using System.IO;
using System.IO.Ports;
using FenvoVel;

namespace FenvoVel.Example
{
    /// <summary>
    /// Reads an 8808A ammeter, sets and reads back a CPC6000 pressure controller and switches the
    /// CC08C control box to channel 3; raw replies go to a daily log in the current folder.
    /// Usage: FenvoVel.Example.exe AMMETER_PORT PRESSURE_PORT CTRL_BOX_PORT
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Log log = new Log(Directory.GetCurrentDirectory(), LogType.Daily);
            Uart ammeter = new Uart(new SerialPort());
            Uart presGen = new Uart(new SerialPort());
            Uart ctrlBoard = new Uart(new SerialPort());
            float current;
            float pressure;

            Ammeter.SetLogObj(log);
            PressureGen.SetLogObj(log);
            Console.WriteLine("Open: " + ammeter.Open(args[0]) + " " + presGen.Open(args[1]) + " " + ctrlBoard.Open(args[2]));

            Console.WriteLine("Ammeter.InitConfig: " + Ammeter.InitConfig(ammeter, Ammeter.AMMETER_8808A));
            Console.WriteLine("Ammeter.ReadCurrent: " + Ammeter.ReadCurrent(ammeter, Ammeter.AMMETER_8808A, out current) + ", " + current + " mA");

            Console.WriteLine("PressureGen.SetControlMode: " + PressureGen.SetControlMode(presGen, PressureGen.PRE_GEN_CPC6000));
            Console.WriteLine("PressureGen.SetPressure 1.5 bar: " + PressureGen.SetPressure(presGen, PressureGen.PRE_GEN_CPC6000, 1.5f));
            Console.WriteLine("PressureGen.GetPressure: " + PressureGen.GetPressure(presGen, PressureGen.PRE_GEN_CPC6000, out pressure) + ", " + pressure + " bar");

            Console.WriteLine("CtrlBoard.SwitchDevChannel 3: " + CtrlBoard.SwitchDevChannel(ctrlBoard, CtrlBoard.CTRL_BOX_CC08C, 3));
        }
    }
}
