/*
 * Serializable record of a pressure, a PV value, a sampleList byte and a park time.
 */
using System;

namespace abstractState
{
    [Serializable]
    public struct PressureTable
    {
        public float pressure;
        public float PV;
        public byte sampleList;
        public TimeSpan parkTime;
    }
}
