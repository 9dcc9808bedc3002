// Stand-in for Newtonsoft.Json.Utilities.AotHelper of Unity's fork of Json.NET (not in the
// Newtonsoft.Json package): it makes an ahead-of-time compiler keep the generic collections the
// serializer needs. .NET compiles them when they are first used, so there is nothing to keep.
namespace Newtonsoft.Json.Utilities
{
    public static class AotHelper
    {
        public static void EnsureList<T>()
        {
        }

        public static void EnsureDictionary<TKey, TValue>()
        {
        }
    }
}
