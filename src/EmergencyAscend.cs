/*
 * Runs the emergency ascent state. On entry it clears SV.CheckStuckPressure, sets
 * SV.SORecoveryMode and starts the step sequence at inflateBellows. Each call to doStateActions
 * runs the current step and passes its result to checkReturn, whose value becomes the next step.
 * checkEvents moves to surfaceOps once the bellows position lies inside a narrow band, and a
 * timeout also leads to surfaceOps.
 */
using System;
using Microsoft.SPOT;

namespace abstractState
{
    public class EmergencyAscend:Profile
    {
        private Action currentAction;
        enum Action
        {
            inflateBellows = 1,
            wait,
            lastAction,
            size = lastAction
        }

        public EmergencyAscend(string name)
        {
            stateName.Clear();
            stateName.Append(name);
            ECTimeout = 1500000;
        }

        public override int doStateEntryActions()
        {
            StateBase.basicStateEntry();
            // Every entry restarts the sequence at inflateBellows, so a re-entered state commands
            // the bellows move again.
            currentAction = Action.inflateBellows;
            SV.CheckStuckPressure = false;
            SV.SORecoveryMode = true;
            return successState;
        }

        public override int doStateActions()
        {
            switch (currentAction)
            {
                case Action.inflateBellows:
                    ActionReturn = moveBellowsToEAPosition();
                    break;
                case Action.wait:
                    ActionReturn = wait();
                    break;
                case Action.lastAction:
                    break;
            }
            currentAction = (Action)checkReturn(ActionReturn, (int)currentAction);

            return successState;
        }

        public override Program.CPFStates checkEvents()
        {
            // Both bounds are exclusive. A position of 68.5 goes to surfaceOps, while exactly 67.9
            // or 69.9 stays in emergencyAscend.
            if (BuoyancyControl.bellowsPosition > 67.9 && BuoyancyControl.bellowsPosition < 69.9)
            {
                return Program.CPFStates.surfaceOps;
            }
            else
            {
                return Program.CPFStates.emergencyAscend;
            }
        }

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

        public override Program.CPFStates doTimeoutAction()
        {
            return Program.CPFStates.surfaceOps;
        }

        public override int handleErrors(int returnVal, int currentAction)
        {
            // The incoming result is returned as is, with no handling here.
            return returnVal;
        }

        private static int moveBellowsToEAPosition()
        {
            // A result of 1 becomes wait; every other result, including 0, is returned unchanged.
            int retval = Elmo.moveBellowsToPosition(configFile.bellowsEAPosition, configFile.EAJV, 1d);
            if (retval == 1)
                return (int)Action.wait;
            else if (retval == 0)
                return 0;
            else
                return retval;
        }

        /// <summary>
        /// Always gives the wait value, so checkReturn gets the same result on each pass of the
        /// wait step.
        /// </summary>
        private static int wait()
        {
            return (int)Action.wait;
        }
    }
}
