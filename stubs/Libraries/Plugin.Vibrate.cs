// Stand-in for Plugin.Vibrate: a vibration is reported to the device program.
using System;

namespace Plugin.Vibrate
{
    public class VibrateImplementation
    {
        public event Action<TimeSpan> Vibrated;

        public void Vibration(TimeSpan duration)
        {
            Vibrated?.Invoke(duration);
        }
    }

    public static class CrossVibrate
    {
        public static VibrateImplementation Current { get; } = new VibrateImplementation();
    }
}
