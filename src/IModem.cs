/*
 * Each of the four modem calls always returns 1, which the SurfaceOps steps count as success and
 * advance on.
 */
namespace abstractState
{
  public class IModem
  {
    public static int sendSBDD2()
    {
      return 1;
    }


    public static int sendCSQ()
    {
      return 1;
    }

    public static int loadSBDWT()
    {
      return 1;
    }


    public static int sendSBDI()
    {
      return 1;
    }
  }
}
