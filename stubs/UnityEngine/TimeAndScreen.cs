// Stand-in for the Unity engine (UnityEngine), which can't be had here: Time and Screen. There is
// no engine loop, so the host's frame loop advances the clock through Time's setters; the screen
// is a fixed 1920 x 1080.
namespace UnityEngine
{
    public static class Time
    {
        // Public setters are host-only: Unity's are read-only.
        public static float time { get; set; }
        public static float unscaledTime { get; set; }
        public static float deltaTime { get; set; }
        public static int frameCount { get; set; }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
