// Stand-in for the Kies host's assembly: the host's debug log, written to standard error.
using System;

namespace Kies.Common.Util
{
    public static class THNRLogger
    {
        public static void OutputDebugString(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
