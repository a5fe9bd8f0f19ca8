/*
 * Static helpers that treat an int as a set of bit positions: test, add, count and random
 * selection of bits.
 */
using UnityEngine;

[System.Serializable]
public class IntegerMask {
	public int mask;
	
//-------------
	public IntegerMask() {
		mask = 0;
	}
	
	public IntegerMask( int n) {
		mask = n;
	}
	
//--------
	public static bool IsMasked( int n, int mask) {
		return (( 1 << n) & mask) != 0;
	}
	
	public static int AddMask( int n, int mask) {
		return ( 1 << n) | mask;
	}
	
	public static int MaskedQuantity( int mask) {
		int q = 0;
		// Counts set bits by halving, as intended for non-negative masks.
		for( int n = mask; n != 0; n /= 2) {
			if( (n & 1) != 0)
				q++;
		}
		
		return q;
	}
	
	
	//-------------------------------
	public static int RandomFreeBit( int min, int max, int mask) {
		int numFreeBits = 0;
		int iterNum, n;
		for( iterNum = 1 << min, n = 1 << max;
				n >= iterNum; n = n >> 1) {
			if( ( mask & n) != 0)
				numFreeBits++;
		}

		int result = Random.Range( min, max + 1 - numFreeBits);

		for( n = min; n <= result; n++) {
			if( IsMasked( n, mask))
				result++;
		}

		return result;
	}
}
