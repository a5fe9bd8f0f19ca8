/*
 * Offers a timed chance to spend gems on continuing a run. Launch reads the cost from
 * UpgradeService, adds a Timer time-scale entry that EndScreen later removes, and starts a
 * countdown. ScreenUpdate drains that countdown with Timer.RealDelta, but only while this screen
 * is the active one. When the countdown runs out, the screen closes and the die-screen event
 * fires. A "revive" press that the gem balance covers spends the gems, raises the used-revive
 * counter and revives the player; IsNeedRevive compares that counter with the owned revive
 * quantity.
 */
using UnityEngine;

public class ReviveScreen : BaseScreen
{
    private static ReviveScreen _singleton;
    public static ReviveScreen instance { get { return _singleton; } }

    public float reviveTimeout = 4.0f;
    /// <summary>
    /// Seconds left on the countdown. Launch resets it to reviveTimeout, and ReturnToScreen raises
    /// it to at least half of reviveTimeout.
    /// </summary>
    private float timeleft;

    //revive definition
    public TextMesh reviveCost;
    public Material reviveEnableMat;
    public Material reviveDisableMat;
    public GuiProgress reviveProgress;
    public ScreenButton buyButton;

    /// <summary>
    /// The 100 here is only an initial value; every Launch overwrites it with
    /// reviveData.ReviveCost.
    /// </summary>
    private int reviveGemsCost = 100;

    /// <summary>
    /// -1 means no time-scale entry is held. EndScreen deletes the entry only when the id is not -1
    /// and then sets it back to -1, so a second EndScreen deletes nothing.
    /// </summary>
    private int timeScaleId = -1;

    public override bool SetupInstance()
    {
        base.SetupInstance();
        _singleton = this;
        return true;
    }

    protected override void Launch()
    {
        base.Launch();

        timeleft = reviveTimeout;
        reviveGemsCost = UpgradeService.instance.reviveData.ReviveCost;
        if (reviveCost != null)
        {
            reviveCost.text = string.Empty+reviveGemsCost;

            // This runs only when the cost label exists. Without a label, the buy button keeps its
            // previous enabled state until ReturnToScreen refreshes it.
            UpdateGemsQuantity();
        }

        // The returned id is stored so that EndScreen can delete exactly this entry and no other.
        timeScaleId = Timer.instance.AddTimeScale(0, -1.0f, 0);
        GuiManager.instance.ActivateManager(false);
    }

    private void UpdateGemsQuantity()
    {
        // An exact balance is enough: with 100 gems and a cost of 100, canBuy is true.
        bool canBuy = reviveGemsCost <= ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);

        if (reviveCost != null)
        {
            reviveCost.renderer.material = canBuy?reviveEnableMat:reviveDisableMat;
        }

        if (buyButton != null)
        {
            buyButton.EnableButton = canBuy;
        }
    }
    protected override void EndScreen()
    {
        base.EndScreen();

        if (timeScaleId != -1)
        {
            Timer.instance.DelTimeScale(timeScaleId);
            timeScaleId = -1;
        }
    }
    protected override void ScreenUpdate()
    {
        base.ScreenUpdate();
        // While another screen is current, the countdown stands still and the progress bar is not
        // updated.
        if (InterfaceManager.instance.curActiveScreen == this)
        {
            timeleft -= Timer.RealDelta;

            if (timeleft <= 0.0f)
            {
                ActivateScreen(false);

                MainEventProcessor.instance.Execute(eBaseEventType.startDieScreen);
            }
            else
            {
                if (reviveProgress != null)
                {
                    // With timeleft 1.0 and reviveTimeout 4.0, the bar shows 0.25. Clamp01 keeps
                    // it within 0..1 even when timeleft is larger than the timeout.
                    reviveProgress.Progress = Mathf.Clamp01(timeleft / reviveTimeout);
                }
            }
        }
    }

    public override void Execute(eBaseEventType etype, string param)
    {
        switch (etype)
        {
            case eBaseEventType.buttonActivate:
                PressButton(param);
                break;
        }
    }
    private void PressButton(string btnId)
    {
        int nextGems;
        switch (btnId)
        {
            case "revive":
                // The balance is checked again at press time and does not rely on the button's
                // enabled state.
                if (ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) >= reviveGemsCost)
                {
                    nextGems = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) - reviveGemsCost;
                    ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, nextGems);
                    ActivateScreen(false);
                    // Raising this counter is what makes IsNeedRevive turn false once it reaches
                    // the owned "rv" quantity.
                    UpgradeService.instance.reviveData.ReviveIndex++;
                    PlayerController.instance.Revive();
                }
                break;
            case "buyreal":
                RealBuyBox.ShowBox();
                break;
        }
    }

    public override void ReturnToScreen()
    {
        // Dump revive timer
        if (timeleft < reviveTimeout * 0.5f)
        {
            // With a 4 second timeout, 1.2 s left becomes 2.0 s, while 3.0 s left stays as it is.
            timeleft = reviveTimeout * 0.5f;
        }

        // The gem balance may have changed while another screen was current, so the cost colour
        // and the button state are recomputed.
        UpdateGemsQuantity();
    }


    //static part
    public static bool IsNeedRevive()
    {
        int maxReviveCount = UpgradeService.instance.GetItemQuantity("rv");

        int curReviveCount = UpgradeService.instance.reviveData.ReviveIndex;

        // With 2 owned "rv" items, 1 used revive returns true and 2 used revives return false.
        return curReviveCount < maxReviveCount;
    }
}
