/*
 * Holds shared flags and numbers in static fields behind properties whose getters and setters only
 * read and write the field, with no lock and no checks. Until set, Pressure is NaN, ProfileNum and
 * PressureTableNum are -1, RunPVPID and Parked are false, and SurfaceOpsGo, SORecoveryMode and
 * CheckStuckPressure are true.
 */
using System;

namespace abstractState
{
    public class SV
    {
        private static bool runPVPID = false;
        private static bool parked = false;
        private static bool surfaceOpsGo = true;
        private static bool sORecoveryMode = true;
        private static int profileNum = -1;
        /// <summary>
        /// Every ordered comparison with NaN is false, so a test such as Pressure &gt; limit is
        /// false until a reading is stored.
        /// </summary>
        private static double pressure = Double.NaN;
        private static int pressureTableNum = -1;
        private static bool checkStuckPressure = true;

        public static bool RunPVPID
        {
            get
            {
                return runPVPID;
            }
            set
            {
                runPVPID = value;
            }
        }

        public static bool Parked
        {
            get
            {
                return parked;
            }
            set
            {
                parked = value;
            }
        }

        public static bool SurfaceOpsGo
        {
            get
            {
                return surfaceOpsGo;
            }
            set
            {
                surfaceOpsGo = value;
            }
        }

        public static bool SORecoveryMode
        {
            get
            {
                return sORecoveryMode;
            }
            set
            {
                sORecoveryMode = value;
            }
        }

        public static int ProfileNum
        {
            get
            {
                return profileNum;
            }
            set
            {
                profileNum = value;
            }
        }

        public static double Pressure
        {
            get
            {
                return pressure;
            }
            set
            {
                pressure = value;
            }
        }

        public static int PressureTableNum
        {
            get
            {
                return pressureTableNum;
            }
            set
            {
                pressureTableNum = value;
            }
        }

        public static bool CheckStuckPressure
        {
            get
            {
                return checkStuckPressure;
            }
            set
            {
                checkStuckPressure = value;
            }
        }
    }
}
