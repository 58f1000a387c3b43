namespace Dalrolin.Core
{
    using System;

    /// <summary>
    /// The shared random number source of the simulation. It can be reseeded, so a run can be
    /// repeated from a recorded seed.
    /// </summary>
    public static class Rng
    {
        private static readonly object sync = new object();
        private static int seed;
        private static Random random;

        static Rng()
        {
            Reinitialise();
        }

        public static int Seed
        {
            get { return seed; }
            set
            {
                lock (sync)
                {
                    seed = value;
                    random = new Random(value);
                }
            }
        }

        /// <summary>
        /// Starts a fresh sequence from a seed taken from the clock.
        /// </summary>
        public static void Reinitialise()
        {
            Seed = Environment.TickCount ^ Guid.NewGuid().GetHashCode();
        }

        /// <summary>
        /// Uniform on 0 to 1, both ends included.
        /// </summary>
        public static float Value
        {
            get
            {
                lock (sync)
                {
                    return (float)(random.Next(0, 16777217) / 16777216.0);
                }
            }
        }

        /// <summary>
        /// Integer range: min included, max excluded; max not above min gives min.
        /// </summary>
        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            lock (sync)
            {
                return random.Next(min, max);
            }
        }

        /// <summary>
        /// Float range: both ends included.
        /// </summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * Value;
        }
    }

    public static class Coin
    {
        public static bool Toss()
        {
            return Rng.Range(0, 2) == 0;
        }
    }

    public static class Dice
    {
        public static int RollD6()
        {
            return Rng.Range(1, 7);
        }
    }
}
