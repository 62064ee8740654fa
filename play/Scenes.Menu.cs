// The main menu scene (build index 1) as the start builds it.
using UnityEngine;

namespace Play
{
    public static partial class Scenes
    {
        static void BuildMainMenu()
        {
            MainCamera(0f, 0f);
        }
    }
}
