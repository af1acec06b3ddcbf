/*
 * Produces clock-seeded pseudo random integers: the constructor fills the 624-word state, nextUInt
 * regenerates it in bulk once every word is used and tempers each output, and Next scales one
 * output into a range.
 */
using System;

namespace NativeComm.rand {
	/// <summary>
	/// MT19937 pseudo random generator, seeded from the clock.
	/// </summary>
	public class MersenneTwister {
		private const int N = 624;
		private const int M = 397;
		private const uint MATRIX_A = 0x9908b0df;
		private const uint UPPER_MASK = 0x80000000;
		private const uint LOWER_MASK = 0x7fffffff;

		private readonly uint[] mt = new uint[N];
		private int mti;

		public MersenneTwister() {
			uint seed = (uint)Environment.TickCount ^ (uint)DateTime.Now.Ticks;
			mt[0] = seed;
			for (mti = 1; mti < N; mti++) {
				mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
			}
		}

		private uint nextUInt() {
			uint y;
			// The constructor leaves mti at N, so the first call regenerates the whole state
			// before reading from it.
			if (mti >= N) {
				int kk;
				for (kk = 0; kk < N - M; kk++) {
					y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
					mt[kk] = mt[kk + M] ^ (y >> 1) ^ ((y & 1) * MATRIX_A);
				}
				for (; kk < N - 1; kk++) {
					y = (mt[kk] & UPPER_MASK) | (mt[kk + 1] & LOWER_MASK);
					mt[kk] = mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1) * MATRIX_A);
				}
				y = (mt[N - 1] & UPPER_MASK) | (mt[0] & LOWER_MASK);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1) * MATRIX_A);
				mti = 0;
			}

			y = mt[mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680;
			y ^= (y << 15) & 0xefc60000;
			y ^= y >> 18;
			return y;
		}

		/// <summary>
		/// A number from min up to, but not including, maxExclusive.
		/// </summary>
		public int Next(int min, int maxExclusive) {
			if (min > maxExclusive) {
				throw new ArgumentOutOfRangeException("min");
			}
			// Multiplying by the range and keeping the top 32 bits maps the output onto 0 to
			// range-1; for 5 to 10, an output of 0x80000000 gives 5 + 2 = 7, and min equal to
			// maxExclusive always returns min.
			return min + (int)((ulong)nextUInt() * (ulong)((long)maxExclusive - min) >> 32);
		}
	}
}
