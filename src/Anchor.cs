using System;
using System.Threading;

namespace abstractState
{
    /// <summary>
    /// Anchors at the current row for its park time. It returns to descend if the float sinks 5 or
    /// more below its starting pressure.
    /// </summary>
    public class Anchor : Profile
    {

        enum Action
        {
            setBellowsAnchorPosition = 1,
            wait,
            lastAction,
            size = lastAction
        }

        Action currentAction;
        static TimeSpan anchorTime;
        static System.Threading.Timer anchorTimer;
        static Double initialAnchorPressure = Double.NaN;
        static Double initialAnchorBP = Double.NaN;
        static bool anchorPeriodExpired = false;
        static bool anchorBellowsExtend = false;

        public Anchor(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            this.ECTimeout = 1500000;
        }

        ///<summary>
        /// Execute every state entry
        ///</summary>
        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            currentAction = Action.setBellowsAnchorPosition;
            anchorTime = getParkTime();
            // As in Park, the first callback, after the park time, ends the period.
            anchorTimer = new System.Threading.Timer(anchorTimerCallback, null, anchorTime, anchorTime);
            sbTemp.Clear();
            sbTemp.Append("Starting anchor period = ");
            sbTemp.Append(anchorTime.ToString());            
            EngrLogger.writeToColumns(sbTemp);
            // These reference values are taken once on entry and used by the false-anchor and
            // oil-retreat checks.
            initialAnchorPressure = SV.Pressure;
            initialAnchorBP = BuoyancyControl.bellowsPosition;
            InstrumentHandler.instrumentTimer.Change(new TimeSpan(0, 0, 1), Mission.parkSamplePeriod);

            return successState;
        }

        ///<summary>
        /// Execute these actions every state activity
        ///</summary>
        public override int doStateActions()
        {
            switch (currentAction)
            {
                case Action.setBellowsAnchorPosition:
                    ActionReturn = setBellowsAnchorPosition();
                    break;
                case Action.wait:
                    ActionReturn = wait();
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
            // An expired period takes priority over the bellows and false-anchor checks.
            if (anchorPeriodExpired)
            {
                return Program.CPFStates.startCPMode;
            }
            else
            {
                checkBellowsOilRetreat();
                if (checkFalseAnchor())
                {
                    return Program.CPFStates.descend;
                }
                else
                {
                    return Program.CPFStates.anchor;
                }
            }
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
            // Every exit stops the timer and clears the flag, so they cannot end the next anchor.
            InstrumentHandler.instrumentTimer.Change(1, Timeout.Infinite);
            anchorTimer.Change(Timeout.Infinite, Timeout.Infinite);
            anchorPeriodExpired = false;
            return successState;
        }

        ///<summary>
        /// Action to perform when state has timed out, this
        /// allows recovery from hung states.
        ///</summary>
        public override Program.CPFStates doTimeoutAction()
        {
            InstrumentHandler.instrumentTimer.Change(1, Timeout.Infinite);
            anchorTimer.Change(Timeout.Infinite, Timeout.Infinite);
            anchorPeriodExpired = false;
            return Program.CPFStates.startCPMode;
        }

        ///<summary>
        /// Handle error return values
        ///</summary>
        public override int handleErrors(int returnVal, int currentAction)
        {
            throw new NotImplementedException();
        }

        static int setBellowsAnchorPosition()
        {
            return (int)Action.wait; 
        }

        static void anchorTimerCallback(object o)
        {
            anchorPeriodExpired = true;
        }

        /// <summary>
        /// This was added to simulate the oil retreat when pressure suddenly decreases while at the surface.
        /// This function is to put the bellow back to the initial anchor position.
        /// </summary>
        static void checkBellowsOilRetreat()
        {
            // Starts extending when the bellows has dropped more than 1 below its entry position,
            // and stops once it is back within 0.3. The gap between the two limits stops the motor
            // from toggling.
            if (BuoyancyControl.bellowsPosition < (initialAnchorBP - 1))
            {
                // The extend call is repeated on every pass while the position stays below the
                // lower limit.
                Elmo.extendBellows(2000);
                anchorBellowsExtend = true;
                sbTemp.Clear();
                sbTemp.Append("Extending bellows back to initial anchor position");
                EngrLogger.writeToColumns(sbTemp);
            }

            if (anchorBellowsExtend)
            {
                if (BuoyancyControl.bellowsPosition > initialAnchorBP - 0.3)
                {
                    Elmo.stopMotor();
                    anchorBellowsExtend = false;
                    sbTemp.Clear();
                    sbTemp.Append("Stop extending bellows");
                    EngrLogger.writeToColumns(sbTemp);
                }
            }
        }

        static bool checkFalseAnchor()
        {
            // A pressure increase of 5 or more since entry means the float is still sinking, so it
            // is not anchored.
            if ((SV.Pressure - initialAnchorPressure) >= configFile.exitAnchorPressureThreshold)
                return true;
            else
                return false;
        }

        static int wait()
        {
            return (int)Action.wait;
        }
    }
}
