// Stand-in for the .NET Micro Framework device runtime (Microsoft.SPOT), which exists only on the
// device: just the members the firmware calls, doing their work on this machine.
using System;
using System.Text.Json;

namespace Microsoft.SPOT
{
    public static class Debug
    {
        /// <summary>
        /// The device prints to the debugger; here the line goes to standard output.
        /// </summary>
        public static void Print(string text)
        {
            Console.WriteLine(text);
        }
    }

    /// <summary>
    /// The runtime's watchdog on a thread's run time. No watchdog runs here, so it never fires.
    /// </summary>
    public static class ExecutionConstraint
    {
        public static void Install(int timeout, int priority)
        {
        }
    }

    public class ConstraintException : Exception
    {
    }

    public static class Reflection
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Reads the bytes as JSON of the given type, public fields included (TimeSpans as "hh:mm:ss").
        /// </summary>
        public static object Deserialize(byte[] data, Type type)
        {
            return JsonSerializer.Deserialize(data, type, options);
        }
    }
}

// The device's hardware namespace; the firmware names it but uses none of its types.
namespace Microsoft.SPOT.Hardware
{
}
