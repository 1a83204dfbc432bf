/*
 * Holds mutable state for a running test as public fields. The empty constructor leaves numbers
 * zero, flags false and both float arrays null until a caller assigns them.
 */
namespace DeviceTest
{
    public class WorkInfo
    {
        public int status;
        public int step;
        public int subStep;
        public int lastValveState;
        public bool testComplete;
        public bool presSteady;
        public int steadyCnt;
        public uint lastTimestamp;
        public uint lastLogTimestamp;
        public float[] presValue;
        public float[] currentValue;
        public int devNum;
        public int presNum;
        public int travelNum;
        public int travelIdx;
        public int devIdx;
        public int presIdx;
        public int direction;
        public bool bSwNextChannel;

        public float cpcPres;
        public float current;
        public double totalCurrent;
        public int currentCount;
        public float fMax;
        public float fMin;

        public WorkInfo()
        {
        }
    }
}
