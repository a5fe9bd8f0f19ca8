/*
 * Rate limiter on Time.time: IsTimeout reports whether timeout seconds have passed since lastTime
 * and, with autoNextTime, restarts the period when it does.
 */
using UnityEngine;

[System.Serializable]
public class TimeCountdownValue {
	private float lastTime = 0;
	public float timeout = 0.2f;
	public bool autoNextTime = true;
	
	//-----------------------------
	public TimeCountdownValue() {
		timeout =0.2f;
		autoNextTime = true;
		ForceNextRequestSucessfull();
	}
		
	public TimeCountdownValue( float timeoutVal, bool autoToNextTime = true) {
		timeout = timeoutVal;
		autoNextTime = autoToNextTime;
		ForceNextRequestSucessfull();
	}
	
	public void ForceNextRequestSucessfull() {
		// Backdates the start by one timeout so the next IsTimeout returns true at once.
		lastTime =  Time.time  - timeout;
	} 
	
	public void Reset() {
		lastTime = Time.time;
	}
	
	public bool IsTimeout() {
		if( Time.time - lastTime < timeout)
			return false;

		if( autoNextTime)
			lastTime = Time.time;
		
		return true;
	}
	
	public float TimePast {
		get {
			return Time.time - lastTime;
		}
	}
	
	public float TimeLeft {
		get {
			// Goes negative once the timeout has passed.
			return lastTime + timeout - Time.time;
		}
	}	  
} // class TimeCountdownValue
