using System.Diagnostics;

namespace Welvavex.Base.Util
{
    /// <summary>
    /// The call stack as text, a frame a line.
    /// </summary>
    public static class GetCallStack
    {
        /// <summary>
        /// The stack of the method that calls this one, starting with that method.
        /// </summary>
        public static string CallingSequence()
        {
            return new StackTrace(1, true).ToString();
        }
    }
}
