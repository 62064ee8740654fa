// Stand-in for UnityEngine.Random (Unity engine static random numbers, here on System.Random): only the members that src/ calls.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        // 0 and 1 both included, as in Unity.
        public static float value => (float)(rng.Next() / (double)(int.MaxValue - 1));

        // Both ends included.
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // Max excluded; Range(n, n) returns n; a reversed range gives (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive > minInclusive) return rng.Next(minInclusive, maxExclusive);
            if (maxExclusive == minInclusive) return minInclusive;
            return maxExclusive + 1 + rng.Next(0, minInclusive - maxExclusive);
        }
    }
}
