using System;

namespace BackgroundProcessor
{
    // the options the program was started with, e.g. /ProcessExit /ShowWindow
    public class clsCommandLine
    {
        public const string ClassName = "clsCommandLine";

        private string[] Arguments = null;

        public clsCommandLine(string[] Args)
        {
            Arguments = Args;
        }

        // true when the program was started with /Name (or -Name), without regard to case
        public bool GetBool(string Name)
        {
            foreach (string strArg in Arguments)
            {
                if (string.Equals(strArg.TrimStart('/', '-'), Name, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
    }
}
