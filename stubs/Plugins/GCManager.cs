// Stands in for the Game Center plug-in (sign-in and leaderboards).
// There is no Game Center here: it is never connecting nor available; board requests are only logged.
using UnityEngine;

public class GCManager
{
	static public bool IsConnecting()
	{
		return false;
	}

	static public bool IsAvailable()
	{
		return false;
	}

	static public void LaunchBoard(string board)
	{
		Debug.Log("GCManager: launch board " + board);
	}

	static public void SetLeaderboardScore(string board, int score)
	{
		Debug.Log("GCManager: set leaderboard score " + board + " = " + score);
	}
}
