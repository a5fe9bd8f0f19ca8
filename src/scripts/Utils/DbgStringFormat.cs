/*
 * Builds debug log text: an int array {1,2,3} becomes "list (3) = {1,2,3}", and an Animation is
 * logged along with each of its states.
 */
using UnityEngine;

class DbgStringFormat  {
	public static string FromIntList( int[] list) {
		if( list == null)
			return "list=null";
		
		string s = "list (" + list.Length + ") = {";
		
		if( list.Length > 0)
			s += list[0] ;

		for( int i = 1; i < list.Length; i++)
			s += ","+list[i];

		s += "}";
		return s;
	}		

	public static void DebugOutAnimInfo( Animation a) {
		Debug.Log( Time.time + ": Animation "+ a +" Play="+a.isPlaying+" Enable="+a.enabled);
		foreach( AnimationState s in a) {
			Debug.Log( "State " + s.name + ": time=" + s.time +"("+s.length+"), enable=" + s.enabled + ", blend="+ s.blendMode);
		}
	}
}
