/*
 * Drives a three-slot profile picker: slot events arrive with an id of "1" to "3", a border moves
 * to highlight the slot, and the slot's rank and record, or a not-available text, are shown.
 * Picking an already highlighted slot confirms it: an existing profile becomes ProfileData's
 * current profile and ChoosedProfile, while an empty slot opens a yes/no prompt to create one.
 * Deletion also goes through a prompt. The prompt's answer comes back as a promptFinish event, and
 * curPromtRequest records which request it answers.
 */
using UnityEngine;

public class ProfileManager : BaseEvent {
	/// <summary>
	/// Name of each slot's child that holds the picture whose material shows whether the slot has a
	/// profile.
	/// </summary>
	public const string profileImageNod = "pic";
    #region static elements
    static ProfileManager _singleton = null;
    public static ProfileManager instance { get { return ProfileManager._singleton;}}
    #endregion
    #region external data
    /// <summary>
    /// Slot transforms, indexed by the values 0 to 2 that GetProfileNum returns.
    /// </summary>
    public Transform[] profiles = new Transform[3];
    public Transform border;

	public Transform datNodRank;
	public Transform datNodRecord;
	
	public Material matHasProfile;
	public Material matNoProfile;
    #endregion

    enum EPromtMode {
        none,
        deleteProfile,
        createProfile,
    }
    // внутренние данные - текущий профайл  -1: - не определен
    int curProfile;
    /// <summary>
    /// Confirmed slot. It stays -1 until a highlighted slot with an existing profile is picked
    /// again; Launch resets it to -1, and the setter lets other code overwrite it.
    /// </summary>
    int chooseProfile = -1;
    /// <summary>
    /// Set just before a prompt is launched, so PromtFinish knows whether "ok" means delete or
    /// create.
    /// </summary>
    EPromtMode curPromtRequest;

    public int ChoosedProfile { 
        get {return chooseProfile;}
        set {chooseProfile = value;}
    }

    #region unity messages
    void Awake() {
        _singleton = this;
        curProfile = -1;
        chooseProfile = -1;
    }
    #endregion

    #region message processing
    /// <summary>
    /// Every event is also passed to base.Execute after it is handled here.
    /// </summary>
    public override void Execute(eBaseEventType etype, string param = null) {
        switch(etype) {
        case eBaseEventType.chooseProfile:
            SelectProfile(GetProfileNum(param));
            break;
        case eBaseEventType.deleteProfile:
            // The slot is highlighted first so that curProfile names it; the prompt only opens if
            // that slot has a profile.
            OnSelectProfile(GetProfileNum(param));
            if(ProfileData.instance.IsHaveProfile(curProfile)) {
                curPromtRequest = EPromtMode.deleteProfile;
                PromptDialog.Launch(LocService.GetLocString("DeleteProfileTitle"),
                                    LocService.GetLocString("DeleteProfileMsg", param),
                                    PromptDialog.EMode.YesNo, -1.0f, this);
            }
            break;
        case eBaseEventType.promptFinish:
            PromtFinish(param);
            break;
        }

        base.Execute(etype, param);
    }

    /// <summary>
    /// Only the answer "ok" acts; any other answer leaves the profile untouched. After creation,
    /// SelectProfile on the same slot takes its confirm path, so the new profile is also made
    /// current.
    /// </summary>
    void PromtFinish(string param) {
        switch(curPromtRequest) {
        case EPromtMode.deleteProfile:
            if (param == "ok") {
                ClearProfile();
            }
            break;
        case EPromtMode.createProfile:
            if (param == "ok") {
                CreateProfile();
                SelectProfile(curProfile);
            }
            break;
        }
    }
    
    /// <summary>
    /// Both ClearProfile and CreateProfile refresh the slot label and the rank and record texts;
    /// nothing happens while curProfile is still -1.
    /// </summary>
    void ClearProfile() {
        if (curProfile >= 0) {
            ProfileData.instance.RemoveProfile(curProfile);
            SetupProfileData(curProfile);
            UpdateProfileData();
        }
    }

    void CreateProfile() {
        if (curProfile >= 0) {
            ProfileData.instance.CreateProfile(curProfile);
            SetupProfileData(curProfile);
            UpdateProfileData();
        }
    }

    /// <summary>
    /// Maps "1" to "3" onto 0 to 2; any other id, null included, logs a warning and falls back to
    /// slot 0.
    /// </summary>
    int GetProfileNum(string id) {
        int ret = 0;
        switch(id) {
        case "1":   ret = 0; break;
        case "2":   ret = 1; break;
        case "3":   ret = 2; break;
        default:    
            Debug.LogWarning(Time.time + ": Unknown profile id = " + id);
            break;
        }
        return ret;
    }

    /// <summary>
    /// A first pick of a slot only highlights it; a pick on the slot already highlighted confirms
    /// it or asks to create a profile there.
    /// </summary>
    void SelectProfile(int profileNum) {
        if (curProfile != profileNum) {
            OnSelectProfile(profileNum);
        } else {
            if (curProfile >= 0) {
                if(ProfileData.instance.IsHaveProfile(curProfile)) {
                    ProfileData.instance.CurProfile = curProfile;
                    chooseProfile = curProfile;
                } else {
                    curPromtRequest = EPromtMode.createProfile;
                    PromptDialog.Launch(LocService.GetLocString("Create Profile"),
                                        LocService.GetLocString("CreateProfileMsg"),
                                        PromptDialog.EMode.YesNo, -1.0f, this);
                }

            }
        }
    }

    void OnSelectProfile(int profileNum) {
        curProfile = profileNum;
        // Only x is taken from the slot, keeping the border's y and z.
        Vector3 pos = this.border.position;
        pos.x = profiles[profileNum].position.x;
        border.position = pos;

        UpdateProfileData();
    }

    #endregion

    void UpdateProfileData() {
        if(ProfileData.instance.IsHaveProfile(curProfile)) {
			// Rank is shown as at least 1, so a stored 0 displays "1"; the record is shown as
			// stored.
			this.datNodRank.Find("Value").GetComponent<TextMesh>().text = string.Empty+Mathf.Max(1, ProfileData.instance.GetIntData(curProfile, ProfileData.eDataId.playerrank));
            this.datNodRecord.Find("Value").GetComponent<TextMesh>().text = string.Empty+ProfileData.instance.GetIntData(curProfile, ProfileData.eDataId.record);
        } else {
            this.datNodRank.Find("Value").GetComponent<TextMesh>().text = LocService.GetLocString("not available");
			this.datNodRecord.Find("Value").GetComponent<TextMesh>().text = LocService.GetLocString("not available");
        }
    }

    /// <summary>
    /// Clears the previous choice, redraws all three slot labels and highlights ProfileData's
    /// current profile without confirming it.
    /// </summary>
    public void Launch() {
        chooseProfile = -1;
        SetupProfileData(0);
        SetupProfileData(1);
        SetupProfileData(2);
        OnSelectProfile(ProfileData.instance.CurProfile);
    }

    void SetupProfileData(int profileNum) {
        if(ProfileData.instance.IsHaveProfile(profileNum)) {
            this.profiles[profileNum].Find(profileImageNod).renderer.material = this.matHasProfile;
            // Slot numbers shown to the player start at 1, so slot index 0 passes "1" for the
            // name.
            this.profiles[profileNum].GetComponent<TextMesh>().text = LocService.GetLocString("ProfileName", string.Empty+(profileNum+1));
        } else {
            this.profiles[profileNum].Find(profileImageNod).renderer.material = this.matNoProfile;
            this.profiles[profileNum].GetComponent<TextMesh>().text = LocService.GetLocString("Empty");
        }
    }

}
