/*
 * Boss enemy that routes hit events to an overridable BossHit hook and mirrors its normalized HP
 * into the GUI boss progress bar on each late update. It switches the GUI to boss mode on init and
 * back to attack mode on destroy.
 */
using UnityEngine;

public class BossEnemy : BaseEnemy
{
    public override void Execute(eBaseEventType etype, string param)
    {
        switch (etype)
        {
            case eBaseEventType.hit:
                killType = GameStats.eKillType.slice;
                // Any non-null param counts as a tap, including an empty string.
                hits.lastHitIsTap = param != null;
                BossHit();
                break;
            default:
                base.Execute(etype, param);
                break;
        }
    }
    public override void UpdLate()
    {
        base.UpdLate();
        // The progress bar is written only while its layer is zero.
        if (GuiManager.instance.bossProgress.ProgressLayer == 0)
            GuiManager.instance.bossProgress.Progress = hits.HpNormalized;
    }
    protected override void GotoState(EnemyState newState)
    {
        base.GotoState(newState);
        switch (newState)
        {
            case EnemyState.init:
                GuiManager.instance.ChangeState(GuiManager.eState.boss);
                break;
            case EnemyState.destroy:
                GuiManager.instance.ChangeState(GuiManager.eState.attack);
                break;
        }
    }
    protected virtual void BossHit()
    {

    }
}
