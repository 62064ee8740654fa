// Stand-in for UnityEngine.GUI (Unity engine immediate-mode GUI): draws nothing; a text field gives back its text, a button is never pressed.
namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) { func(id); return clientRect; }
        public static void Label(Rect position, string text) { }
        public static string TextField(Rect position, string text) { return text; }
        public static bool Button(Rect position, string text) { return false; }
    }
}
