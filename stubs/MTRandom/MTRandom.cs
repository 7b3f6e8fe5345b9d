// Stand-in for the MTRandom generator: a real Mersenne Twister (MT19937).
public class MTRandom
{
	const int N = 624, M = 397;
	readonly uint[] mt = new uint[N];
	int mti;

	public MTRandom(int seed = 5489)
	{
		mt[0] = (uint)seed;
		for (mti = 1; mti < N; mti++)
			mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
	}

	uint Next()
	{
		if (mti >= N)
		{
			for (int k = 0; k < N; k++)
			{
				uint y = (mt[k] & 0x80000000u) | (mt[(k + 1) % N] & 0x7fffffffu);
				mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
			}
			mti = 0;
		}
		uint x = mt[mti++];
		x ^= x >> 11;
		x ^= (x << 7) & 0x9d2c5680u;
		x ^= (x << 15) & 0xefc60000u;
		x ^= x >> 18;
		return x;
	}

	// A float in [0, 1), or [0, 1] when maxInclusive; 24 random bits, so it never rounds up to 1 by accident.
	public float value(bool maxInclusive)
	{
		uint r = Next() >> 8;
		return maxInclusive ? r / 16777215f : r / 16777216f;
	}
}
