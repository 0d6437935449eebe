using System;

namespace AvatarFighter
{
    public static class MyRandom
    {
        static Random random = new Random();
        public static void Seed(int seed)
        {
            random = new Random(seed);
        }

        public static int Next(int maxValue)
        {
            return random.Next(maxValue);
        }
    }
}
