// Stand-in for the engine's immediate-mode GUI (UnityEngine): there is no screen, so labels draw nothing.
namespace UnityEngine
{
    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
        }
    }
}
