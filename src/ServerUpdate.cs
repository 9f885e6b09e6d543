/*
 * Holds the version number and download URL parsed from an update check answer.
 */
namespace WNMPLight
{
    public class ServerUpdate
    {
        public double Version { get; set; }
        public string Url { get; set; }
    }
}
