/*
 * Plays a startup splash sequence and then hands over to the game. A background renderer fades
 * from black to white, each logo is shown in turn with an alpha fade in and out, and then the
 * background fades back to black. After that the launcher deactivates itself and activates the
 * configured game objects. The state is held in logoIndex: -1 is the opening background fade, 0
 * and above is the current logo, and -2 is the closing fade. Update counts timeleft down, and
 * NextLogo advances the state whenever it runs out.
 */
using UnityEngine;


public class StartupLauncher : MonoBehaviour {
    public GameObject[] onlyObjectsToActivate;
    public GameObject[] foldersToActivate;
    public GameObject[] onlyObjectsPostActivate;
    public Renderer startupBack;
    public Renderer[] logos;
    private int logoIndex;
    public float logoTimeout = 3f;
    public float logoFadein = 0.5f;
    public float logoFadeout = 0.5f;
    public float backFadein = 0.3f;
    public float backFadeout = 0.5f;
    private float timeleft = -1;
    
    void Start()
    {
        if (startupBack != null)
        {
            startupBack.gameObject.SetActiveRecursively(true);
            startupBack.material.color = Color.black;
        }
        

        if (logos == null)
        {
            // With no logo array the sequence jumps straight to the closing state with timeleft
            // already negative, so the first Update calls PrepareGame.
            logoIndex = -2;
            timeleft = -1;           
        }
        else
        {
            logoIndex = -1;
            timeleft = backFadein;
        }

        PluginGate.DeleteAllNotifications();
        PluginGate.AddNotification("Launch game", "Demons attack!\nOnly you can safe the world.", 24 * 60 * 60 * 3);
		if (PlayerPrefs.GetInt("freever",-1)==-1)
		{
			GameStats.IsFullVersion= false;
		}
    }

    void NextLogo()
    {
        if (logos == null)
        {
            logoIndex = -2;
            timeleft = backFadeout;
            return;
        }

        // On the first call logoIndex is -1, so there is no previous logo to hide.
        if (logoIndex >= 0 && logoIndex < logos.Length && logos[logoIndex] != null)
	    {
		    logos[logoIndex].gameObject.SetActiveRecursively(false);
	    }
	    logoIndex++;

	    if (logoIndex >= 0 && logoIndex < logos.Length && logos[logoIndex] != null)
	    {
		    logos[logoIndex].gameObject.SetActiveRecursively(true);
            timeleft = logoTimeout;
	    }
	    else
	    {
            // Running past the last logo, or reaching a null entry, ends the sequence; a null slot
            // stops the iteration rather than being skipped.
            logoIndex = -2;
            timeleft = backFadeout;
		}
    }

    void UpdateLogo()
    {	    
        if (logoIndex >= 0 && logoIndex < logos.Length && logos[logoIndex] != null)
	    {
            float alpha = 1;

            // With timeout 3, fade-in 0.5 and fade-out 0.5: timeleft 2.8 gives alpha (3-2.8)/0.5 =
            // 0.4, timeleft 0.25 gives 0.5, and alpha stays 1 between 0.5 and 2.5.
            if (timeleft < logoFadeout)
            {
                alpha = timeleft / logoFadeout;
            }
            else if (timeleft > logoTimeout - logoFadein)
            {
                alpha = Mathf.Clamp01((logoTimeout - timeleft) / logoFadein);
            }

		    Color co = logos[logoIndex].material.color;
		    co.a = alpha;
		    logos[logoIndex].material.color=co;
	    }
    }

    void Update()
    {

        timeleft -= Time.deltaTime;

        switch (logoIndex)
        {
            case -2: //fading to out
                {
                    if (startupBack != null)
                    {
                        // The background goes from white when timeleft equals backFadeout to black
                        // at 0.
                        startupBack.material.color = Color.Lerp(Color.black, Color.white, Mathf.Clamp01(timeleft / backFadeout));
                    }

                    if (timeleft < 0)
                    {
                        PrepareGame();
                    }
                    break;
                }
            case -1: //fading from black to white without any logo
                {
                    if (startupBack != null)
                    {
                        startupBack.material.color = Color.Lerp(Color.white, Color.black, Mathf.Clamp01(timeleft / backFadein));
                    }

		            if (timeleft<=0)
		            {
			            NextLogo();
			            // This applies the new logo's alpha in the same frame; it starts at 0
			            // because timeleft equals logoTimeout.
			            if (timeleft >=0)
			            {
				            UpdateLogo();
			            }
		            }

                    break;
                }
            default: //state looping
                {
		            if (timeleft<=0)
		            {
			            NextLogo();
		            }

		            if (timeleft >=0)
		            {
			            UpdateLogo();
		            }
                    break;
                }
        }

    }

    void PrepareGame()
    {
        // Deactivating this object stops its Update calls, so PrepareGame runs only once.
        base.gameObject.SetActiveRecursively(false);

        if (this.onlyObjectsToActivate != null)
        {
            foreach (GameObject obj in this.onlyObjectsToActivate)
            {
                // Setting active changes only this object, whereas the folders below are activated
                // together with all their children.
                obj.active = true;
            }
        }

        if (this.foldersToActivate != null)
        {
            foreach (GameObject folder in this.foldersToActivate)
            {
                folder.SetActiveRecursively(true);
            }
        }

        if (this.onlyObjectsPostActivate != null)
        {
            foreach (GameObject obj in this.onlyObjectsPostActivate)
            {
                obj.active = true;
            }
        }

        GCManager.IsConnecting();
    }
}
