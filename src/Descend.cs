using System;

namespace abstractState
{
    /// <summary>
    /// Follows the descend table, sampling and moving on to the next row each time the pressure
    /// reaches the set point.
    /// </summary>
    public class Descend : Profile
    {

        enum Action
        {
            setPV = 1,
            lastAction,
            size = lastAction
        }

        Action currentAction;

        public Descend(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            // 20-minute watchdog; a timeout leads to startCPMode.
            this.ECTimeout = 1200000;
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            currentAction = Action.setPV;
            // Clearing Parked and resetting the PID stops state left over from a previous hold
            // from carrying into the descent.
            SV.Parked = false;          //Not Parked
            BuoyancyControl.resetPVPID();
            SV.RunPVPID = true;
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
            // PressureSetPoint was refreshed in doStateActions earlier in the same pass, so this
            // compares against the current row.
            if (SV.Pressure >= PressureSetPoint)
            {
                InstrumentHandler.sampleInstruments(Mission.descendTable[SV.PressureTableNum].sampleList);
                // After the last row the index equals descendTable.Length, which the startCPMode
                // branch below detects.
                SV.PressureTableNum++;
            }

            // Checks run in order: park, then anchor, then end of table. Park and anchor read the
            // row that was just advanced to.
            if (checkParkConditions())
                return Program.CPFStates.park;
            else if (checkAnchorConditions())
                return Program.CPFStates.anchor;
            else if (SV.PressureTableNum >= Mission.descendTable.Length)
                return Program.CPFStates.startCPMode;
            else
                return Program.CPFStates.descend;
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
            return Program.CPFStates.startCPMode;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }
    }
}
