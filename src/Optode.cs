/*
 * doSample returns 1 when wakeUp reports a positive value and -1 otherwise; wakeUp and getAll
 * always return 1, so doSample always returns 1.
 */
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;
using System.IO.Ports;


namespace abstractState
{
  public class Optode
  {
    public static int doSample()
    {
            if (wakeUp() > 0)
                return 1;
            else
                return -1;
    }

    public static int getAll()
    {
      return 1;
    }

    private static int wakeUp()
    {
      return 1;
    }

  }
}
