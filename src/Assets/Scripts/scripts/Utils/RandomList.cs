/*
 * Shared buffer of up to 64 ints: fill it with increasing random values or by hand, shuffle it,
 * then copy it out or draw a random entry.
 */
using UnityEngine;

/*	generated psewdo random list*/

class RandomList {
	private const int maxSize = 64;
	
	public static int[] list;
	public static int size;
	
	public static void Randomize( int min, int max, int q) {
		if( list == null)
			list = new int[maxSize];
		
		size = q;
		int m1 = min;
		int idx = 0;
		for( ; q > 0; q--) {
			// Each value comes from a slice of the remaining range: min 0, max 10, q 2 gives delta
			// 5 and a first value in 0..4, say 3, then the second from 4..9.
			int delta = (max - m1) / q;
			m1 = Random.Range( m1, m1 + delta);
			list[idx++] = m1;
			m1++;
		}
	}
	
	public static void ClearList() {
		if( list == null)
			list = new int[maxSize];
		
		size = 0;
	}
	
	public static void AddValue( int val) {
		if( size < maxSize) {
			list[ size++] = val;
		}
	}
	
	//------------------------
	public static void Intermix() {
		if( size < 2)
			return;
		
		int iterCount = size / 2;
		for( int i = 0; i < iterCount; i++) {
			int j = i + Random.Range( 0, size);
			if( j == i)
				continue;
			
			if( j >= size) 
				j -= size;
			Swap( i, j);
		}
	}
	
	private static void Swap( int i, int j) {
		int v = list[i];
		list[i] = list[j];
		list[j] = v;
	}
	
	public static int[] GetListClone() {
		if( size <= 0)
			return null;
		
		int[] newList = new int[size];
		for( int i = 0; i < size; i++)
			newList[i] = list[i];
		
		return newList;
	}
	
	public static int GetRandomVal() {
		if( size <= 0)
			return 0;
		
		return list[ Random.Range( 0, size)];
	}
	
}
