/*
 * Stand-in for Unity's NetworkServer: whether this game is the host, set by the host.
 */
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; set; }
    }
}
