/*
 * Casts a time-slow that freezes the game timer, drops every enemy to 1 HP and then waits for a
 * kill. After the first kill it runs a shorter countdown; if no kill comes before the main
 * timeout, it ends at once. It also ends when no enemies remain, and releasing it unfreezes the
 * timer.
 */
using UnityEngine;

public class TimeslowSpell : BaseSpell
{
    bool waitKill;

    int enemyKilled = -1;
    float spellTimeout = -1;

    public TimeslowSpell(int spellPower)
        : base(-1)
    {
        Timer.instance.FreezeTime(1000);
        waitKill = true;

        // The kill count at cast time is the baseline, so any later rise in EnemesKillCount counts
        // as the awaited kill.
        enemyKilled = GameStats.instance.EnemesKillCount;

        for (BaseEnemy enemy = EnemesManager.instance.enemyRoot; enemy != null; enemy = enemy.next)
        {
            if (enemy.hits.Hp > 1)
                enemy.hits.Hp = 1;
        }

        spellTimeout = MagicManager.instance.timeslowParams.spellTimeout;
    }

    public override bool IsId(MagicManager.eSpell id)
    {
        return id == MagicManager.eSpell.freeze;
    }

    /// <summary>
    /// Example with the default params (6 and 3): with no kill, it ends after 6 real seconds; with
    /// a kill at 2 s, it ends about 3 s after that.
    /// </summary>
    protected override bool Update()
    {
        if (waitKill)
        {
            if (GameStats.instance.EnemesKillCount > enemyKilled)
            {
                waitKill = false;
                spellTimeout = MagicManager.instance.timeslowParams.afterKillTimeout;
            }

            if (waitKill && spellTimeout >= 0)
            {
                // Counts in Timer.RealDelta rather than scaled time, so the countdown still runs
                // while time is frozen.
                spellTimeout -= Timer.RealDelta;
                if (spellTimeout <= 0)
                {
                    spellTimeout = -1;
                    waitKill = false;
                }
            }
        }

        if (!waitKill && spellTimeout > 0)
        {
            spellTimeout -= Timer.RealDelta;
        }

        return EnemesManager.instance.enemyRoot == null || spellTimeout <= 0;
    }

    protected override void ReleaseSpell()
    {
        base.ReleaseSpell();

        Timer.instance.FreezeTime(-1);
    }
}
