// Stand-in for the licence server (can't be had here): it accepts no key and no build, so every
// registration is refused with a message and no copy counts as licensed.
using System;

namespace LicenceServerStandIn
{
    public class LicenceServer
    {
        public static bool register(string key, long exeDate, out string message)
        {
            message = "Registration refused: the licence server is not available, the key was not accepted.";
            return false;
        }

        public static bool isLicensed(long exeDate)
        {
            return false;
        }
    }
}
