// Stand-in for outside code that is not rebuilt: AotHelper of the engine's own Json.NET build (does nothing).
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>()
        {
        }
    }
}
