/*
 * Both calls always return 1, a positive value callers treat as success.
 */
namespace abstractState
{
  public class FLBB
  {
    public static int init()
    {
      return 1;
    }

    public static int sendRunCmd()
    {      
      return 1;
    }



  }
}
