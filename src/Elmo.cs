/*
 * Static entry points for the bellows motor that states call directly; ABRetractSlow reads
 * retracting before calling retractBellows, and Anchor calls extendBellows and stopMotor.
 */
using System;
using Microsoft.SPOT;

namespace abstractState
{
    public class Elmo
    {
        public static bool retracting = false;
        public static bool extending = false;

        public static void retractBellows(Int32 speedCPS)
        {
        }

        public static void extendBellows(Int32 speedCPS)
        {
        }

        public static int moveBellowsToPosition(Double position, Int32 speedCPS, Double allowableError)
        {
            return 1;
        }

        public static void stopMotor()
        {
        }
    }
}
