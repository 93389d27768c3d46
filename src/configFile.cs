using System;

namespace abstractState
{
  public class configFile
  {
    #region Add a public const if you are going to use these elsewhere, or use a private const if you are not
    //these are in physical units.
    public const double SOSetBellowsPosition = 65.0;
    /// <summary>
    /// JV is a separate integer setting for the same state and is not a position.
    /// </summary>
    public const int SOSetBellowsJV = 40000; // jv for SurfaceOpsSetBellow.

    public const double exitAnchorPressureThreshold = 5.0; // pressure threshold for leaving anchored state

    public const double approachVel = .02; //set bellows rate during unanchored ascent by commands to appraoch surface

    /// <summary>
    /// In milliseconds.
    /// </summary>
    public const int SBE41SamplePeriod = 3000; // 3 seconds

    /// <summary>
    /// In the same pressure units as the other pressure thresholds.
    /// </summary>
    public const double maxPressure = 120; //max pressure - when this is reached, the CPF transitions to ABRetractFast

    public const int cpPressureCutoff = 1; // pressure cutoff - if the Sbe41 sees a pressure lower than cpPressureCutoff when CP from first profile, surface ops will start

    public static TimeSpan instrumentSamplePeriod = new TimeSpan(0, 5, 0);

    public const int EAJV = 30000; //this is the set bellows position for EAset state; that is, when bellows are retracted to depart the surface

    public const double bellowsEAPosition = 68.9; //phyiscal position in cm to move bellows to - for departl from surface

    public const double surfacePressure = 0.35; // a pressure reading lower than this calls the instrument "on the surface" for profile two transitions 

    public static bool CPMode = true; // true means the instrument goes to CP3; false goes to tow mode

    public const double bellowsLowerLimit = 23.9; //these physical limits are measured from the bottom of the instrument to the head end of the ram
    public const double bellowsUpperLimit = 69.9;
    #endregion

    #region Do not uncomment or use public constants unless they are also in the matlab config file


    #region Anchor bag definitions

    public const double ABSetBellowsPosition = 59.0;

    public const int ABSetBellowsJV = 20000;
    public const int ABRetractJV = 5000;

    public const double ABVelocityThreshold = -.020;
    public const double ABPressureThreshold = 0.20;
    #endregion

    public const double deanchorVelocityThreshold = 0.007;

    public const int deanchorJV = 10000;
    #endregion

    //These physical limits are given in FRN coordinates
    #region profile control parameters for velocity
    public const double KPlatVel = 80; //make sure these doubles have no trailing zero's - these strings are send to the elmo
    public const double TiPlatVel = 50000;
    public const double TdPlatVel = 10;
    public const double TfPlatVel = 2;
    public const double TtPlatVel = 100;
    public const double BPlatVel = 1;
    public const double uLowPlatVel = -50;
    public const double uHighPlatVel = 50;
    public const double hPlatVel = 3;

    #endregion

    #region profile control parameters for pressure
    /// <summary>
    /// Ti and Tt of 1000000 leave integral and tracking action close to off.
    /// </summary>
    public const double KPressure = .6;
    public const double TiPressure = 1000000;
    public const double TdPressure = .2;
    public const double TfPressure = 2;
    public const double TtPressure = 1000000;
    public const double BPressure = 1;
    public const double uLowPressure = -50;
    public const double uHighPressure = 50;
    public const double hPressure = 3;
    #endregion



  }//configFile
}
