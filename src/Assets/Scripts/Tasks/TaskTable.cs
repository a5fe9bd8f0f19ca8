/*
 * Chooses which task preset the player gets for a rank. Packages sit in a singly linked list, and
 * GetPresetByRank asks each in turn for a preset matching the rank. When none has one, a random
 * three-task preset is loaded from profile data, or generated and saved there once. It is then
 * cached in profileTaskSet until ResetTaskSet clears both. Random generation keeps a bit mask in
 * PlayerPrefs so the kinds picked last time are barred from the next pick.
 */
using System;
using UnityEngine;

class PackageElement
{
	public PackageTask		pack = null;
	public PackageElement	next = null;
}

public class TaskTable : MonoBehaviour
{
	// Task system parameters
	private PackageElement				rootPackage = null;
	/// <summary>
	/// Set in Awake, so instance is null until the component has awoken.
	/// </summary>
	private static TaskTable     		_singleton = null;
	public static TaskTable 		instance { get { return _singleton; } }
	private PredefinedTaskSet			profileTaskSet;

	void Awake()
	{
		_singleton = this;
	}
	
	/// <summary>
	/// Prepends, so the package added last is searched first and wins when several have a preset
	/// for the same rank.
	/// </summary>
	public void AddPackage(PackageTask pack)
	{
		PackageElement e = new PackageElement();
		e.pack = pack;
		e.next = rootPackage;
		rootPackage = e;
	}
	
	public PredefinedTaskSet GetPresetByRank(int rank)
	{
		if (rank < 0)
			return null;
		// Negative ranks and the GameStats no-more-task state both yield no preset, skipping even
		// the random fallback.
		if (GameStats.IsNoMoreTask)
			return null;
		
		for (PackageElement e = rootPackage; e != null; e = e.next)
		{
			if (e.pack == null)
				continue;
			PredefinedTaskSet setFromPack = e.pack.FindPredefSetByRank(rank);
			if (setFromPack == null)
				continue;

			return setFromPack;
		}
		
		// if we have no normal tasks will try to generate random task set
		if (profileTaskSet == null)
		{
			profileTaskSet = LoadProfileTaskSet();
			if (profileTaskSet == null)
			{
				profileTaskSet = GenerateRandomTaskSet();	// generate once
				if (profileTaskSet != null)
					SaveProfileTaskSet(profileTaskSet);
			}
		}
		
		return profileTaskSet;
	}
	
	PredefinedTaskSet LoadProfileTaskSet()
	{
		string str = ProfileData.instance.GetStrData(ProfileData.eDataId.randTasks);
		if (string.IsNullOrEmpty(str))
			return null;

		// Expects the format written by SaveProfileTaskSet: reward count, then the three task
		// strings, comma separated. Reward type, rank 1 and no rank increment are fixed here
		// rather than stored.
		string[] tags = str.Split(","[0]);
		if (tags == null || tags.Length < 4)
			return null;
		
		PredefinedTaskSet pts = new PredefinedTaskSet();
		pts.rankRequired = 1;
		pts.rewardType = PredefinedTaskSet.eTaskReward.gems;
		pts.rewardCount = int.Parse(tags[0]);
		pts.rankIncrement = false;
		pts.task1 = tags[1];
		pts.task2 = tags[2];
		pts.task3 = tags[3];
		return pts;
	}
	
	void SaveProfileTaskSet(PredefinedTaskSet pts)
	{
		ProfileData.instance.SetData(ProfileData.eDataId.randTasks, 
						pts.rewardCount + "," + pts.task1 + "," + pts.task2 + "," + pts.task3);
	}
	
	PredefinedTaskSet GenerateRandomTaskSet()
	{
		PredefinedTaskSet pts = new PredefinedTaskSet();
		pts.rankRequired = 1;
		pts.rewardType = PredefinedTaskSet.eTaskReward.gems;
		pts.rankIncrement = false;
		pts.rewardCount = 0;
		
		// Bits set here were added by the previous generation and are barred now. Only bits added
		// during this run are saved, so a kind is skipped for one generation and then allowed
		// again. Example: stored 0b1 and a run ending with mask 0b110101 saves 0b110100.
		int masterMask = PlayerPrefs.GetInt("pretaskm", 0);
		int disableTaskMask = masterMask;
		
		pts.rewardCount += ChooseRandomTask(ref disableTaskMask, ref pts.task1);
		pts.rewardCount += ChooseRandomTask(ref disableTaskMask, ref pts.task2);
		pts.rewardCount += ChooseRandomTask(ref disableTaskMask, ref pts.task3);
		
		PlayerPrefs.SetInt("pretaskm", disableTaskMask & (~masterMask));
		return pts;
	}
	
	/// <summary>
	/// Adds 100 to the reward for each real pick. The fallback when too many kinds are barred is a
	/// plain kill task worth 0.
	/// </summary>
	int ChooseRandomTask(ref int disableTaskMask, ref string refTaskStr)
	{
		const int nChoices = 7;
		int n = IntegerMask.MaskedQuantity(disableTaskMask);
		if (nChoices < n)
		{
			refTaskStr = "kill 1";
			return 0;
		}
		
		int idx = IntegerMask.RandomFreeBit(0, nChoices, disableTaskMask);
		switch (idx)
		{
			case 0:	// enemy kill
				refTaskStr = GetRandomKillTask();
				break;
				
			case 1:	// collect gems
				// Unity's integer Random.Range excludes its maximum, so this yields 100 to 400
				// gems in steps of 50; the survive time below likewise yields 60 to 240.
				refTaskStr = "gems " + ((UnityEngine.Random.Range(2, 9)) * 50);
				break;
			
			case 2: // survive time
				refTaskStr = "time " + ((UnityEngine.Random.Range(2, 9)) * 30);
				break;
				
			case 3: // ice ball kill
				refTaskStr = "charge " + UnityEngine.Random.Range(15, 81);
				break;
			
			case 4:	// combo kill	
				refTaskStr = "combo " + UnityEngine.Random.Range(40, 101);
				break;
			
			case 5:	// magics usage
				refTaskStr = "mag " + UnityEngine.Random.Range(10, 31);
				break;
			
			case 6:	// fatalities	
				// Range(5, 7) yields only 5 or 6.
				refTaskStr = "fatal " + UnityEngine.Random.Range(5, 7);
				break;
				
			case 7:	// enemy freeze
				refTaskStr = "freeze " + ((UnityEngine.Random.Range(4, 11)) * 5);
				break;
		}
		disableTaskMask = IntegerMask.AddMask(idx, disableTaskMask);
		return 100;
	}
	
	private string GetRandomKillTask()
	{
		string s = null;
		// Draws 0 to 11. Both 0 and 11 match no case and leave s null, giving the generic kill
		// task of 50 to 200.
		switch (UnityEngine.Random.Range(0, 12))
		{
			case 1: s = "kill bat " + UnityEngine.Random.Range(5, 11) * 5; break;
			
			case 2: s = "kill pig " + UnityEngine.Random.Range(3, 7) * 5; break;
			
			case 3: s = "kill pigking " + UnityEngine.Random.Range(3, 6); break;
			
			case 4: s = "kill necr " + UnityEngine.Random.Range(5, 13); break;
			
			case 5: s = "kill necrofather " + UnityEngine.Random.Range(2, 4); break;
			
			case 6: s = "kill pin " + UnityEngine.Random.Range(10, 17); break;
			
			case 7: s = "kill grend " + UnityEngine.Random.Range(5, 13); break;
			
			case 8: s = "kill witch " + 5; break;
			
			case 9: s = "kill nesf " + UnityEngine.Random.Range(1, 3); break;
			
			case 10: s = "kill skull " + UnityEngine.Random.Range(15, 51); break;
		}
		if (s != null)
			return s;
		return "kill " + UnityEngine.Random.Range(10, 41) * 5;
	}

	public PredefinedTaskSet CurPreset()
	{
		return GetPresetByRank(PlayerController.instance.Rank);
	}
	
	/// <summary>
	/// Clearing the stored string makes LoadProfileTaskSet return null, so the next fallback lookup
	/// generates and saves a fresh random set.
	/// </summary>
	public void ResetTaskSet()
	{
		profileTaskSet = null;
		ProfileData.instance.SetData(ProfileData.eDataId.randTasks, string.Empty);
	}
}
