// Stand-in for the Xbox 360 .NET Compact Framework's Thread.SetProcessorAffinity(int), which pins a thread to one of the
// console's hardware threads. The desktop runtime has no such member; here it is an extension method that does nothing.
namespace System.Threading
{
    public static class XboxThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, int hardwareThread)
        {
        }
    }
}
