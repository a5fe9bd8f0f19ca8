/*
 * Keeps a current profile number, loaded from and saved to the lastprofile key, that the calls
 * without a profile argument use. Every key is built from a profile number and an eDataId name, so
 * the enum names are part of the stored keys. A profile counts as existing while its "p" + number
 * flag is nonzero; clearing deletes each id key and the waves list.
 */
using UnityEngine;

// Saved data of the profiles (0..2) and the shared data (profile -1) in PlayerPrefs.
public class ProfileData
{
	public enum eDataId
	{
		gemsQnt,
		record,
		playerrank,
		taskSet,
		randTasks,
		storeList1,
		storeList2,
		storeList3,
		sndvolume,
		portalCloseTutor,
		fatalityTutor
	}

	private const string lastProfileKey = "lastprofile";

	private static ProfileData _singleton = null;
	public static ProfileData instance
	{
		get
		{
			if (_singleton == null)
			{
				_singleton = new ProfileData();
			}
			return _singleton;
		}
	}

	private int curProfile;

	private ProfileData()
	{
		// A negative saved number falls back to profile 0.
		curProfile = Mathf.Max(0, PlayerPrefs.GetInt(lastProfileKey, 0));
	}

	public int CurProfile
	{
		get { return curProfile; }
		set
		{
			curProfile = value;
			PlayerPrefs.SetInt(lastProfileKey, value);
		}
	}

	// keys: "p0_gemsQnt" for a profile, "all_record" for the shared data
	private static string DataKey(int profile, eDataId id)
	{
		if (profile < 0)
		{
			return "all_" + id;
		}
		return "p" + profile + "_" + id;
	}

	private static string ProfileKey(int profile)
	{
		return "p" + profile;
	}

	// completed wave prefab ids of a profile: ";id1;id2;"
	private static string WavesKey(int profile)
	{
		return "p" + profile + "_waves";
	}

	#region profiles
	public bool IsHaveProfile(int profile)
	{
		return PlayerPrefs.GetInt(ProfileKey(profile), 0) != 0;
	}

	public void CreateProfile(int profile)
	{
		// Creating over an existing profile wipes its data first.
		ClearProfile(profile);
		PlayerPrefs.SetInt(ProfileKey(profile), 1);
	}

	public void RemoveProfile(int profile)
	{
		ClearProfile(profile);
		PlayerPrefs.DeleteKey(ProfileKey(profile));
	}

	public void ClearProfile(int profile)
	{
		// Walks every eDataId value, so an id added to the enum is cleared too; renaming an id
		// leaves its old key behind.
		foreach (eDataId id in System.Enum.GetValues(typeof(eDataId)))
		{
			PlayerPrefs.DeleteKey(DataKey(profile, id));
		}
		PlayerPrefs.DeleteKey(WavesKey(profile));
	}
	#endregion

	#region data
	public int GetIntData(eDataId id)
	{
		return GetIntData(curProfile, id);
	}

	public int GetIntData(int profile, eDataId id)
	{
		return PlayerPrefs.GetInt(DataKey(profile, id), 0);
	}

	public string GetStrData(eDataId id)
	{
		return PlayerPrefs.GetString(DataKey(curProfile, id));
	}

	public void SetData(eDataId id, int value)
	{
		SetData(curProfile, id, value);
	}

	public void SetData(int profile, eDataId id, int value)
	{
		PlayerPrefs.SetInt(DataKey(profile, id), value);
	}

	public void SetData(eDataId id, string value)
	{
		if (value == null)
		{
			// A null string deletes the key instead of storing it.
			PlayerPrefs.DeleteKey(DataKey(curProfile, id));
		}
		else
		{
			PlayerPrefs.SetString(DataKey(curProfile, id), value);
		}
	}
	#endregion

	#region wave prefabs
	public bool WavePrefabIsCompleted(string prefabId)
	{
		string waves = PlayerPrefs.GetString(WavesKey(curProfile));
		// The semicolons around the id keep "a" from matching inside ";ab;".
		return waves.IndexOf(";" + prefabId + ";") >= 0;
	}

	public void WavePrefabComplete(string prefabId, bool isComplete)
	{
		string waves = PlayerPrefs.GetString(WavesKey(curProfile));
		string mark = ";" + prefabId + ";";
		bool isCompleted = waves.IndexOf(mark) >= 0;
		// Nothing to write when the stored state already matches the request.
		if (isComplete == isCompleted)
		{
			return;
		}

		if (isComplete)
		{
			// Empty gives ";w1;"; adding w2 then gives ";w1;w2;", since the list already ends with
			// ';'.
			waves = (waves.Length == 0) ? mark : waves + prefabId + ";";
		}
		else
		{
			// Removing ";w1;" from ";w1;w2;" leaves ";w2;"; the lone ";" left after the last id
			// becomes empty.
			waves = waves.Replace(mark, ";");
			if (waves == ";")
			{
				waves = string.Empty;
			}
		}
		PlayerPrefs.SetString(WavesKey(curProfile), waves);
	}
	#endregion
}
