using System.IO.Ports;
using System.Threading;

namespace abstractState
{
  public class SBE41
  {
    public struct LPFResults
    {
      public double LPFPressure;
      public double LPFVel;
      public double LPFAcc;
      public double diffVel;
      public double pressureAverage;
      public double pressureVariance;
    } 

    public enum commands
    {
      none = 0,
      crlf    ,
      ds      ,
      startProfile,
      stopProfile,
      dd
    }

    private static double dt = configFile.SBE41SamplePeriod / 1000.0; // sample period in seconds
    public static bool stopSBE41Timer = false; //used to indicate a stop of the timer

    private static Timer SBE41Timer = null;

    private static LPFResults SBE41LPFResults;

    private static bool initializeFilter = true;

    /// <summary>
    /// Seven antisymmetric taps with a zero centre form a smoothed derivative; the sign flip and
    /// division by dt below turn the sum into a rate.
    /// </summary>
    private static double[] filterCoef = {0.090171043318574,	0.151330004225777,	0.093823854938812,	0,  	-0.093823854938812,	-0.151330004225777,	-0.090171043318574};
    private static int numCoef = filterCoef.Length;

    /// <summary>
    /// Shared scratch and state for LPFPressure; the method is not re-entrant and all callers share
    /// one filter.
    /// </summary>
    private static double accum = 0;

    private static double x1 = 0;
    private static double x2 = 0;

    private static double y1 = 0;
    private static double y2 = 0;

    private static double sx1 = 0;
    private static double sx2 = 0;

    private static double pressureAverage=0;
    private static double pressureVariance=0;

    private static double[] velFilterDelayLine = new double[numCoef];
    private static double[] accFilterDelayLine = new double[numCoef];
    private static double[] x1DelayLine = new double[numCoef];
    private static double[] x2DelayLine = new double[numCoef];

    private static int filterI;

    /// <summary>
    /// Called once per pressure sample. The first call after initializeFilter is set primes every
    /// delay line with that sample, so a steady start gives zero velocity and zero variance. dt is
    /// the CTD's sample period in seconds.
    /// </summary>
    public static LPFResults LPFPressure(double pressureSample)
    {
      if (initializeFilter)
      {
        sx1 = 0;
        sx2 = 0;
        for (filterI = 0; filterI < numCoef; filterI++)
        {
          velFilterDelayLine[filterI] = pressureSample; //HACK to fill up the first values of the array to account for the convolution window
          x1DelayLine[filterI] = pressureSample;
          x2DelayLine[filterI] = pressureSample * pressureSample;

          sx1 = sx1 + x1DelayLine[filterI];
          sx2 = sx2 + x2DelayLine[filterI];
        }

        // y1 and y2 hold the oldest sample and its square so the running sums can drop them when
        // the new sample is added.
        y1 = x1DelayLine[numCoef - 1];
        y2 = x2DelayLine[numCoef - 1];


        
        
      }

      SBE41LPFResults.LPFPressure = pressureSample;
      
      accum = 0;
      velFilterDelayLine[0] = pressureSample;
      for (filterI = 0; filterI < numCoef; filterI++)
      {
        accum = accum + filterCoef[filterI] * velFilterDelayLine[filterI];
      }
      // With a constant pressure the antisymmetric taps cancel, giving 0 velocity.
      SBE41LPFResults.LPFVel = -1.0 * accum / dt;
      SBE41LPFResults.diffVel = (velFilterDelayLine[1] - velFilterDelayLine[0]) / dt; 
      
      
      // The acceleration line is primed with the first velocity only after that velocity exists,
      // so it cannot be merged with the first priming block.
      if (initializeFilter)
      {
        for (filterI = 0; filterI < numCoef; filterI++)
        {
          accFilterDelayLine[filterI] = SBE41LPFResults.LPFVel; //HACK to fill up the first values of the array to account for the convolution window
          initializeFilter = false;
        }
      }

      accum = 0;
      accFilterDelayLine[0] = SBE41LPFResults.LPFVel;
      for (filterI = 0; filterI < numCoef; filterI++)
      {
        accum = accum + filterCoef[filterI] * accFilterDelayLine[filterI];

      }

      SBE41LPFResults.LPFAcc = accum / dt;

      x1 = pressureSample;
      x2 = x1 * x1;

      // Running window sums: add the newest value and remove the one leaving, giving sums over the
      // last numCoef samples with no per-call loop.
      sx1 = sx1 + x1 - y1;
      sx2 = sx2 + x2 - y2;

      pressureAverage = sx1 / numCoef;

      // Sample variance over the window: (n*sum(x^2) - (sum x)^2) / (n(n-1)). With n = 7 and
      // samples all equal to 5 it gives (7*175 - 35^2)/42 = 0.
      pressureVariance = (numCoef * sx2 - sx1 * sx1) / (numCoef * (numCoef - 1));


      SBE41LPFResults.pressureAverage = pressureAverage;
      SBE41LPFResults.pressureVariance = pressureVariance;

      x1DelayLine[0] = x1;
      x2DelayLine[0] = x2;

      y1 = x1DelayLine[numCoef - 1];
      y2 = x2DelayLine[numCoef - 1];


      // The shift runs from the top down so each slot is copied before it is overwritten. Slot 0
      // is refilled with the next sample on the next call.
      for (filterI = numCoef - 2; filterI >= 0; filterI--)
      {
        velFilterDelayLine[filterI + 1] = velFilterDelayLine[filterI]; //shift the array up
        accFilterDelayLine[filterI + 1] = accFilterDelayLine[filterI]; //shift the array up

        x1DelayLine[filterI + 1] = x1DelayLine[filterI]; //shift the array up
        x2DelayLine[filterI + 1] = x2DelayLine[filterI]; //shift the array up
      }

      
      return SBE41LPFResults;
    }//SBE41LPFPressure
    
    
    /// <summary>
    /// The hardware command methods below only return 1, meaning success, and perform no I/O.
    /// </summary>
    public static int sendDS()
    {
      return 1;
    }

    public static int stopTimer()
    {
      return 1;
    }


    

    public static int sendCRLF()
    {
      return 1;
    }
    
    
    public static int startProfile()
    {

      return 1;
    }


    public static int stopProfile()
    {

      return 1;
    }


    public static int dd()
    {
      return 1;
    }



    public static int restartCommandTimer()
    {
      return 1;
    }


    public static bool SBE41TimerStopped()
    {
        return true;
    }
    

    public static int restartTimer(int dueTime, int period)
    {
      return 1;
    }
    public static bool waitForResponse(commands command)
    {
      return true;
    }
  }// SBE41

}
