// Stands in for the store client's update installer, served by the store stand-in as the client
// update and run by the client as update.exe. There is no newer client to put in place, so it
// ends at once and reports success.
namespace Belrezo.ClientSetup
{
    internal static class Program
    {
        private static int Main()
        {
            return 0;
        }
    }
}
