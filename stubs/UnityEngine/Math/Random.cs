// Stand-in for the engine's UnityEngine.Random (one repeatable generator with a fixed default seed).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(12345);

        // In [0, 1], both ends included.
        public static float value => rng.Next(0x1000001) / (float)0x1000000;
        public static float Range(float min, float max) => min + (max - min) * value;
        // Max is excluded (for min > max the range is (max, min]); equal ends give min.
        public static int Range(int min, int max) => min == max ? min : min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1);

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
    }
}
