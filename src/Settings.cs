/*
 * Holds the user settings and their defaults: no startup entry, start all services, a 60-second
 * check interval and no auto-restart.
 */
namespace WNMPLight
{
    public class Settings
    {
        public bool RunOnStartup { get; set; } = false;
        public bool RunAllOnStartup { get; set; } = true;
        public int CheckInterval { get; set; } = 60;
        public bool AutoStartStopped { get; set; } = false;
    }
}
