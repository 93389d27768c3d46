using System;

namespace abstractState
{
    /// <summary>
    /// Follows the ascend table upward until pressure drops below 1.5 or its last row is passed, then
    /// returns to initProfile.
    /// </summary>
    public class Ascend : Profile
     {
        enum Action
        {
            setPV = 1,
            lastAction,
            size = lastAction
        }

        Action currentAction;

        public Ascend(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            this.ECTimeout = 1200000;
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            currentAction = Action.setPV;
            BuoyancyControl.resetPVPID();
            SV.RunPVPID = true;
            // Back from a park it went to itself, the float goes on from the row Park left.
            // Otherwise the index restarts at 0 and skipDeepStations advances it past rows the float
            // is already shallower than.
            if (Program.PastState != Program.CPFStates.park || enteredFrom != Program.CPFStates.ascend)
            {
                SV.PressureTableNum = 0;
                skipDeepStations();
            }
            profileState.Clear(); profileState.Append(Profile.profileStateNone);
            return successState;
        }

        ///<summary>
        /// Execute these actions every state activity
        ///</summary>
        public override int doStateActions()
        {
            switch (currentAction)
            {
                case Action.setPV:
                    ActionReturn = setPV();
                    break;
                case Action.lastAction:
                    currentAction = Action.setPV;
                    break;
                default:
                    break;
            }
            currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
            return successState;
        }

        ///<summary>
        /// Check events that would cause Program.CurrentState to change
        ///</summary>
        public override Program.CPFStates checkEvents()
        {
            // Shallower than the set point counts as reaching the station.
            if (SV.Pressure <= PressureSetPoint)
            {
                InstrumentHandler.sampleInstruments(Mission.ascendTable[SV.PressureTableNum].sampleList);
                SV.PressureTableNum++;
            }

            // Past the table's last row the ascend is over.
            if (SV.PressureTableNum < Mission.ascendTable.Length && checkParkConditions())
                return Program.CPFStates.park;
            else if (SV.Pressure < 1.5 || SV.PressureTableNum >= Mission.ascendTable.Length)
            {
                if (configFile.CPMode)
                {
                    DumpCPData = true;
                    return Program.CPFStates.initProfile;
                }
                else
                    return Program.CPFStates.initProfile;
            }
            else
                return Program.CPFStates.ascend;
        }

        ///<summary>
        /// Shut down any active controllers, stop all processes
        ///</summary>
        public override int doExitActions(bool timedOut)
        {
            if (timedOut)
            {
                StateBase.basicStateExit(true);
            }
            else
            {
                StateBase.basicStateExit(false);
            }
            return successState;
        }

        ///<summary>
        /// Action to perform when state has timed out, this
        /// allows recovery from hung states.
        ///</summary>
        public override Program.CPFStates doTimeoutAction()
        {
            return Program.CPFStates.initProfile;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }

        ///<summary>
        /// Skip deep stations only if actually lower
        ///</summary>
        static int skipDeepStations()
        {
            // The loop runs at most once per table row. Each match advances the index, so every
            // pass tests the next row; the last row is never skipped.
            for (int i = 0; i < Mission.ascendTable.Length; i++)
            {
                if (SV.PressureTableNum < Mission.ascendTable.Length - 1 && SV.Pressure < Mission.ascendTable[SV.PressureTableNum].pressure)
                {
                    sbTemp.Clear();
                    sbTemp.Append("Skipping ascend table depth = ");
                    sbTemp.Append(Mission.ascendTable[SV.PressureTableNum].pressure.ToString());
                    EngrLogger.writeToColumns(sbTemp);
                    SV.PressureTableNum++;
                }
            }
            return 1;
        }

     }
 }
