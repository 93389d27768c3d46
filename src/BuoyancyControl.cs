/*
 * Holds buoyancy values as static auto-properties with private setters. init sets IB to 0.75 and
 * OB to 2; the bellows position and limits keep their default 0 because no code here sets them.
 */
namespace abstractState
{
    public class BuoyancyControl
    {
        public static double bellowsPosition
        {
            get;
            private set;
        }

        public static double bellowsUpperLimit
        {
            get;
            private set;
        }

        public static double bellowsLowerLimit
        {
            get;
            private set;
        }

        public static double IB
        {
            get;
            private set;
        }

        public static double OB
        {
            get;
            private set;
        }

        public static void init()
        {

            IB = 0.75;
            OB = 2;
        }

        public static void resetPVPID()
        {

        }
    }
}
