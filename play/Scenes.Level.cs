// A level scene (build index 2–28) as the start builds it.
using UnityEngine;

namespace Play
{
    public static partial class Scenes
    {
        static void BuildLevel(int index)
        {
            MainCamera(0f, 0f);
        }
    }
}
