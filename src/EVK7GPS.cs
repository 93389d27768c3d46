/*
 * readI2C always returns 1, which SurfaceOps reads as a successful GPS read.
 */
using Microsoft.SPOT;
using Microsoft.SPOT.Hardware;

namespace abstractState
{
  public class EVK7GPS
  {
    public static int readI2C()
    {
      return 1;
    }
  }
}
