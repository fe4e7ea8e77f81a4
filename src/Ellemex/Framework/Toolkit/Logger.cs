using System.Diagnostics;

namespace Ellemex.Framework.Toolkit
{
    /// <summary>
    /// Writes log lines to System.Diagnostics.Trace, one line per call with its level. The parts
    /// are usually a "Class.Method" category and a message, or a message alone.
    /// </summary>
    public static class Logger
    {
        public static void Debug(params object[] parts)
        {
            Write("Debug", parts);
        }

        public static void Warn(params object[] parts)
        {
            Write("Warn", parts);
        }

        public static void Error(params object[] parts)
        {
            Write("Error", parts);
        }

        /// <summary>
        /// Marks the steps that tests and test logs follow.
        /// </summary>
        public static void Test(params object[] parts)
        {
            Write("Test", parts);
        }

        static void Write(string level, object[] parts)
        {
            Trace.WriteLine(level + ": " + string.Join(": ", parts));
        }
    }
}
