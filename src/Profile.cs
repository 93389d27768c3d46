/*
 * Shared base for the profiling states. setPV picks the current row of the descend or ascend table
 * by SV.PressureTableNum, stores its pressure and absolute PV as set points, and turns them into a
 * signed PV set point through checkPressureBand, which also sets InBand and profileState.
 * getParkTime reads the row's park time, which checkParkConditions and checkAnchorConditions test;
 * checkParkConditions also compares pressure with the PressureSetPoint that setPV last stored, so
 * setPV must run first. Every member is static, so all states see the same values.
 */
using System;
using System.Text;

namespace abstractState
{
    public abstract class Profile : StateBase
    {
        
        protected static double m_PressureSetPoint;
        public static double PressureSetPoint
        {
            get { return m_PressureSetPoint; }
            protected set { m_PressureSetPoint = value; }
        }

        protected static double mPVSetPoint;
        public static double PVSetPoint
        {
            get { return mPVSetPoint; }
            protected set { mPVSetPoint = value; }
        }

        protected static double mAbsPVSetPoint;
        public static double AbsPVSetPoint
        {
            get { return mAbsPVSetPoint; }
            protected set { mAbsPVSetPoint = value; }
        }

        protected static bool mInBand;
        public static bool InBand
        {
            get { return mInBand; }
            protected set { mInBand = value; }
        }

        /// <summary>
        /// These builders are only appended into profileState, so their own text stays fixed.
        /// </summary>
        protected static readonly System.Text.StringBuilder profileStateNone = new System.Text.StringBuilder("None");
        protected static readonly System.Text.StringBuilder profileStateInBand = new System.Text.StringBuilder("In Band");
        protected static readonly System.Text.StringBuilder profileStateOuterBand = new System.Text.StringBuilder("Outer Band");
        protected static readonly System.Text.StringBuilder profileStateOutsideBand = new System.Text.StringBuilder("Outside Band");

        /// <summary>
        /// Holds the label of the last band check; Ascend and Descend reset it to None on entry.
        /// </summary>
        protected static System.Text.StringBuilder profileState = new System.Text.StringBuilder(32);

        /// <summary>
        /// The state that Park or StartCPMode was entered from, kept at its entry: Program.PastState
        /// names it only on a state's first pass.
        /// </summary>
        protected static Program.CPFStates enteredFrom;

        /// <summary>
        /// In ascend or descend, the current state's table decides. In any other state the descend
        /// row is used only while Program.PastState is descend and the index lies inside the
        /// descend table; otherwise the ascend row is used.
        /// </summary>
        protected static double getTargetPressure()
        {
            if (Program.CurrentState == Program.CPFStates.ascend)
            {
                return Mission.ascendTable[SV.PressureTableNum].pressure;
            }
            else if (Program.CurrentState == Program.CPFStates.descend)
            {
                return Mission.descendTable[SV.PressureTableNum].pressure;
            }
            else
            {
                if (((SV.PressureTableNum < (Mission.descendTable.Length)) && (Program.PastState == Program.CPFStates.descend)))
                {
                    return Mission.descendTable[SV.PressureTableNum].pressure;
                }
                else
                {
                    return Mission.ascendTable[SV.PressureTableNum].pressure;
                }
            }
        }
        protected static double getTargetPV()
        {
            // Unlike getTargetPressure, this ignores the current state. The descend row is used
            // only while Program.PastState is descend, so on Descend's first pass, when PastState
            // is still the state before it, it reads the ascend table at the same index.
            if (((SV.PressureTableNum < (Mission.descendTable.Length)) && (Program.PastState == Program.CPFStates.descend)))
            {
                return Mission.descendTable[SV.PressureTableNum].PV;
            }
            else
            {
                return Mission.ascendTable[SV.PressureTableNum].PV;
            }
        }

        protected static int setPV()
        {
            SV.RunPVPID = true;
            // The table PV is made positive here, and checkPressureBand applies the sign.
            AbsPVSetPoint = System.Math.Abs(getTargetPV());
            PressureSetPoint = getTargetPressure();
            PVSetPoint = checkPressureBand(SV.Pressure, PressureSetPoint, AbsPVSetPoint);

            return successState;
        }

        /// <summary>
        /// Returns the PV set point for the band the pressure falls in. Example with IB 1, OB 5 and
        /// a target of 100: a pressure of 100.5 is in band and gives 0, 103 is in the outer band
        /// and gives +0.02, and 90 is outside both and gives minus pvSP. A pressure at or above the
        /// target gives a positive sign, and one below it a negative sign.
        /// </summary>
        protected static double checkPressureBand(double pressure, double pressureSP, double pvSP)
        {
            Double signOfOuterBand = Double.NaN;
            Double checkPVOB = Double.NaN;
            InBand = false;

            if (pressure - pressureSP >= 0)
                signOfOuterBand = 1;
            else
                signOfOuterBand = -1;

            if (pressure >= (pressureSP - BuoyancyControl.IB) && pressure <= (pressureSP + BuoyancyControl.IB))
            {
                InBand = true;
                checkPVOB = 0;  // Do nothing PV If Pressure Is in the band.
                profileState.Clear(); profileState.Append(profileStateInBand);
            }
            else if (pressure >= (pressureSP - BuoyancyControl.OB) && pressure <= (PressureSetPoint + BuoyancyControl.OB))
            {
                InBand = false;
                checkPVOB = signOfOuterBand * 0.02;
                SV.RunPVPID = true;
                profileState.Clear(); profileState.Append(profileStateOuterBand);
            }
            else
            {
                InBand = false;
                checkPVOB = signOfOuterBand * pvSP;
                SV.RunPVPID = true;
                profileState.Clear(); profileState.Append(profileStateOutsideBand);
            }
            return checkPVOB;
        }

        ///<summary>
        ///check anchoring criteria after a profile
        ///if true, next continue to drift to the result depth
        ///</summary>
        protected static bool checkAnchorConditions()
        {
            // Any positive park time counts, whatever the pressure.
            if (getParkTime() > System.TimeSpan.Zero)
                return true;
            else
                return false;
        }

        protected static TimeSpan getParkTime()
        {
            if (((SV.PressureTableNum < (Mission.descendTable.Length)) && (Program.PastState == Program.CPFStates.descend)))
            {
                return Mission.descendTable[SV.PressureTableNum].parkTime;
            }
            else
            {
                return Mission.ascendTable[SV.PressureTableNum].parkTime;
            }
        }

        /// <summary>
        /// Returns true when a park time is set and the pressure is within the inner band
        /// </summary>
        protected static bool checkParkConditions()
        {
            // A zero park time never parks.
            if (getParkTime() != TimeSpan.Zero)
            {
                if (SV.Pressure >= PressureSetPoint - BuoyancyControl.IB && SV.Pressure <= PressureSetPoint + BuoyancyControl.IB)
                {
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }
    }
}
