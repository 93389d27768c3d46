using System;
using System.Threading;

namespace abstractState
{
    /// <summary>
    /// Owns the shared timer that samples instruments periodically; Park and Anchor change its
    /// schedule.
    /// </summary>
    public abstract class InstrumentHandler
    {
        //This is the timer which samples instruments (i.e. not the SBE41.
        public static System.Threading.Timer instrumentTimer = new System.Threading.Timer(instrumentTimerCallback, null, TimeSpan.Zero, configFile.instrumentSamplePeriod);

        // Reads instruments
        //0-False, 1-True
        public static int sampleInstruments(Byte instruments)
        {
            return 1;
        }

        public abstract int processSQ(StructQueue.qStruct record);

        private static void instrumentTimerCallback(object o)
        {
            // Passes 7 as the instrument bit mask on every tick.
            sampleInstruments(7);
        }

    }
}
