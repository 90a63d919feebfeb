// Engine stand-in: UnityEngine.Screen (a fixed resolution the host sets) and Handheld's activity indicator (does nothing).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1136;
        public static int height { get; private set; } = 640;

        static Screen() => Engine.ResetHooks.Add(() => SetResolution(1136, 640, true));

        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public enum AndroidActivityIndicatorStyle { Large }

    public static class Handheld
    {
        /// <summary>
        /// These are empty in this stub, while Unity shows and hides a spinner on the device.
        /// </summary>
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }
}
