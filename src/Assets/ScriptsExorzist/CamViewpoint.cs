/*
 * Holds inspector data for a camera viewpoint: weighted tracks leading to other viewpoints, spawn
 * index ranges, a clip list and a wave power multiplier.
 */
using UnityEngine;

public class CamViewpoint : MonoBehaviour
{
	[System.Serializable]
	public class ToTrack
	{
		public AnimationClip	track = null;
		public bool reverseTrack = false;
		public CamViewpoint toViewpoint = null;
		public float speed = 1f;
		public float chance = 1f;
	}
	public ToTrack[] toTracks;
	[System.Serializable]
	public class SpawnPoints
	{
		public TrackService.eSpawnType type;
		public GameObject model;
		public int minIndex;
		public int maxIndex;
		public string flyTracks;
	}
	public SpawnPoints[] spawnList;
	public AnimationClip[] trackList;
	public float wavePowerMul = 1f;
}
