/*
 * Holds the float at a table row for that row's park time. Entry keeps the state it came from,
 * starts parkTimer, whose callback sets parkPeriodExpired, and switches instrument sampling to the
 * park period. Each pass steps through the actions getInBand, findNeutralBuoyancy and wait, and
 * the first two share callCount. checkEvents and doTimeoutAction both end through findNextState,
 * which moves past the held row and picks descend or ascend, and both exit paths stop the two
 * timers.
 */
using System;
using System.Threading;

namespace abstractState
{
    public class Park : Profile
     {
        enum Action
        {
            getInBand = 1,
            findNeutralBuoyancy,
            wait,
            lastAction,
            size = lastAction
        }

        Action currentAction;

        static TimeSpan parkTime;
        static System.Threading.Timer parkTimer;
        static bool parkPeriodExpired = false;
        static bool parkTimedout = false;

        public Park(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            this.ECTimeout = 1200000;
            // Constructing Park creates the instrument timer through InstrumentHandler's static
            // field, and this stops it at once, so periodic sampling stays off from the time Main
            // builds Park until a Park or Anchor entry rearms it.
            InstrumentHandler.instrumentTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            currentAction = Action.getInBand;
            // findNextState needs this after the first pass, when Program.PastState has already
            // become park.
            enteredFrom = Program.PastState;
            parkTime = getParkTime();
            // The first callback, after parkTime, marks the hold as over.
            parkTimer = new Timer(parkTimerCallback, null, parkTime, parkTime);
            sbTemp.Clear();
            sbTemp.Append("Starting park period = ");
            sbTemp.Append(parkTime.ToString());
            EngrLogger.writeToColumns(sbTemp);
            // The first instrument sample comes one second after entry, then one every
            // Mission.parkSamplePeriod until exit.
            InstrumentHandler.instrumentTimer.Change(new TimeSpan(0, 0, 1), Mission.parkSamplePeriod);
            // Both flags are cleared on every entry, because doTimeoutAction sets parkTimedout and
            // neither exit path clears it; a timeout left over from an earlier park would
            // otherwise end this one on its first pass.
            parkPeriodExpired = false;
            parkTimedout = false;
            return successState;
        }

        ///<summary>
        /// Execute these actions every state activity
        ///</summary>
        public override int doStateActions()
        {
            switch (currentAction)
            {
                case Action.getInBand:
                    ActionReturn = getInBand();
                    break;
                case Action.findNeutralBuoyancy:
                    ActionReturn = findNeutralBuoyancy();
                    break;
                case Action.wait:
                    ActionReturn = wait();
                    break;
                default:
                    EngrLogger.quickWTC("Error, got to default state in Park Action Sequence");
                    break;    
            }//end switch currentState
            currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);
            return successState;
        }

        ///<summary>
        /// Check events that would cause Program.CurrentState to change
        ///</summary>
        public override Program.CPFStates checkEvents()
        {
            return findNextState();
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
            // With a 1 ms due time and an infinite period, the timer fires one last callback and
            // then stays idle until an entry rearms it.
            InstrumentHandler.instrumentTimer.Change(1, Timeout.Infinite);
            parkTimer.Change(Timeout.Infinite, Timeout.Infinite);
            parkPeriodExpired = false;
            return successState;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }

        ///<summary>
        /// Action to perform when state has timed out, this
        /// allows recovery from hung states.
        ///</summary>
        public override Program.CPFStates doTimeoutAction()
        {
            InstrumentHandler.instrumentTimer.Change(1, Timeout.Infinite);
            parkTimer.Change(Timeout.Infinite, Timeout.Infinite);
            parkPeriodExpired = false;
            // Makes findNextState leave park even though the park period has not run out, for
            // example after the 1200000 ms watchdog ends a 20-minute stay.
            parkTimedout = true;
            return findNextState();
        }


        /// <summary>
        /// Shared by getInBand and findNeutralBuoyancy: starting from 0, each returns 0 for eleven
        /// calls while counting it up to 11, then on the twelfth call resets it and names the next
        /// action.
        /// </summary>
        static int callCount = 0;
        static int getInBand()
        {
            if (callCount > 10)
            {
                callCount = 0;
                return (int)Action.findNeutralBuoyancy;
            }
            else
            {
                callCount++;
                return 0;
            }
        }

        static void parkTimerCallback(object o)
        {
            parkPeriodExpired = true;
        }

        static int findNeutralBuoyancy()
        {
            if (callCount > 10)
            {
                callCount = 0;
                return (int)Action.wait;
            }
            else
            {
                callCount++;
                return 0;
            }
        }

        static int wait()
        {
            return (int)Action.wait;
        }

        static Program.CPFStates findNextState()
        {
            if (parkPeriodExpired || parkTimedout)
            {
                // Moves past the held row. It returns to descend only if rows remain in the
                // descend table and the park was entered from descend.
                SV.PressureTableNum++;
                // Example: descendTable has 5 rows and a park entered from descend held row 3; the
                // index becomes 4 and descend resumes. Holding row 4 makes the index 5, so ascend
                // follows.
                if (((SV.PressureTableNum < (Mission.descendTable.Length)) && (enteredFrom == Program.CPFStates.descend)))
                {
                    return Program.CPFStates.descend;
                }
                else
                {
                    return Program.CPFStates.ascend;
                }
            }
            else
            {
                return Program.CPFStates.park;
            }
        }
    }
}
