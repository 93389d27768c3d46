/*
 * Declares Utilities, a public class with no members.
 */
using Microsoft.SPOT;

namespace abstractState
{
    public class Utilities
    {
    }
}
