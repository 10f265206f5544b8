using System;

namespace WiFiAPService
{
    /// <summary>
    /// What Util.RunCommand saw: the exit code and output of the program, or in ex the exception
    /// that kept it from running at all.
    /// </summary>
    public class CommandReturn
    {
        public int exitCode;
        public string output;
        public Exception ex;
    }
}
