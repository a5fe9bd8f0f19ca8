/*
 * Shows the player's three current tasks between runs, stamps tasks that are newly complete, pays
 * the reward, and animates the switch to new tasks. Launch resets the panels and stamps and fills
 * in the texts. If TaskManager.IsCompleteTask(-1) is true, it pays the reward and sets mode
 * needChange. ScreenUpdate runs a state machine over eMode. In common and needChange it only ticks
 * the stamps and panels. A "next" press in needChange starts hideTasks. Once every panel has
 * stopped moving, the new tasks are written and the panels shown again, or the no-more-tasks
 * panels if GameStats says none remain. In any other mode "next" closes the screen and opens the
 * die menu.
 */
using UnityEngine;

public class TaskScreen : BaseScreen
{
    private static TaskScreen _singleton;
    public static TaskScreen instance { get { return _singleton; } }

    public StampObjWithDelay stampReward;
    /// <summary>
    /// Indexed directly as 0..2 by UpdateData and LaunchNewTasks, so this array and taskName need
    /// at least three entries.
    /// </summary>
    public StampWithDelay[] stamps = new StampWithDelay[3];
    public PopupWithDelay[] panels;
    public PopupWithDelay[] noTasksPanels;

    public TextMesh[] taskName = new TextMesh[3];
    public TextMesh noMoreTaskText;
    public TextMesh rankText;
    public TextMesh rewardText;

    public Vector3 newRankFxOffset = Vector3.zero;
    public Color completeTaskColor = Color.black;
    public Color incompleteTaskColor = Color.white;

    public EffectManager.FxDescribe newRankFx;

    /// <summary>
    /// These hold per-panel delays. Only as many panels as the shorter of panels and the delay
    /// array are animated.
    /// </summary>
    public float[] hidePopupDelays;
    public float[] showPopupDelays;

    private enum eMode
    {
        common,
        needChange,
        hideTasks,
        showTasks,
        showNoTasks
    }

    /// <summary>
    /// The current step of the screen's state machine. Launch sets it to common or needChange,
    /// "next" moves needChange to hideTasks, and hideTasks ends in showTasks or showNoTasks.
    /// </summary>
    private eMode taskMode;

    public override bool SetupInstance()
    {
        // Only the first instance registers. Any later instance returns false without running the
        // base setup.
        if (_singleton == null)
        {
            _singleton = this;
            return base.SetupInstance();
        }

        return false;
    }
    protected override void Launch()
    {
        base.Launch();

        // Turns off the GuiManager while the task screen is shown.
        GuiManager.instance.ActivateManager(false);

        // Reset panels
        if (panels != null)
        {
            for (int i = 0; i < panels.Length; ++i)
            {
                panels[i].Prestart();
            }
        }
        if (noTasksPanels != null)
        {
            for (int i = 0; i < noTasksPanels.Length; ++i)
            {
                noTasksPanels[i].Prestart();
            }
        }
        if (stamps != null)
        {
            for (int i = 0; i < stamps.Length; ++i)
            {
                if (stamps[i] != null && stamps[i].stamp != null)
                {
                    stamps[i].stamp.ForceReset();
                }
            }
        }
        if (stampReward != null && stampReward.stamp != null)
        {
            stampReward.stamp.ForceReset();
        }

        // Update data
        UpdateRankText();
        // UpdateData runs before the reward is paid, so the rows show the state of the finished
        // set.
        UpdateData();
        bool isComplete = false;
        if (TaskManager.instance.IsCompleteTask(-1))
        {
            isComplete = true;

            if (rewardText != null)
            {
                // RewardGems is read before Reward() is called, so the label shows the amount
                // being paid.
                rewardText.text = "+"+TaskManager.instance.RewardGems;
            }

            TaskManager.instance.Reward();
        }
        // needChange is what lets a later "next" press start the swap to new tasks instead of
        // leaving the screen.
        taskMode = isComplete?eMode.needChange:eMode.common;

        // The reward stamp plays only when a reward was actually paid on this launch.
        if (isComplete && stampReward!=null && stampReward.stamp != null)
        {
            stampReward.Start();
        }
    }

    private void UpdateRankText()
    {
        if (rankText != null)
        {
            rankText.text = LocService.GetLocString("ttlRank") + " " + PlayerController.instance.Rank;
        }
    }

    private void UpdateData()
    {
        for (int i = 0; i < 3; ++i)
        {
            bool isComplete = TaskManager.instance.IsCompleteTask(i);

            if (taskName[i] != null)
            {
                // Incomplete tasks get their progress string appended, while completed ones show
                // only the description.
                taskName[i].text = TaskManager.instance.TaskDescribe(i) + (isComplete?string.Empty:TaskManager.instance.TaskProgressString(i));
                taskName[i].renderer.material.color = isComplete?completeTaskColor:incompleteTaskColor;
            }

            if (stamps[i] != null && stamps[i].stamp != null)
            {
                if (isComplete)
                {
                    // Only newly completed tasks play the stamp animation. Tasks completed earlier
                    // jump straight to the stamp's end state.
                    if (TaskManager.instance.IsNewComplete(i))
                    {
                        stamps[i].Start();
                    }
                    else if (stamps[i].stamp != null)
                    {
                        stamps[i].stamp.StampEnd();
                    }
                }
            }
        }

        // Every panel is started. Only indices 1 to 3 also get their root object forced active;
        // panel 0 and any panel past index 3 are left as Start leaves them.
        for (int i = 0; panels != null && i < panels.Length; ++i)
        {
            panels[i].Start();
            if ((i>=1) && (i<=3) && panels[i].panel != null && panels[i].panel.root != null)
            {
                panels[i].panel.root.gameObject.active = true;
            }
        }
    }

    protected override void EndScreen()
    {
        // Task stamps are reset when the screen ends, while the reward stamp is jumped to its end
        // state.
        if (stamps != null)
        {
            for (int i = 0; i < stamps.Length; ++i)
            {
                if (stamps[i] != null && stamps[i].stamp != null)
                {
                    stamps[i].stamp.ForceReset();
                }
            }
        }
        if (stampReward != null && stampReward.stamp != null)
        {
            stampReward.stamp.StampEnd();
        }
        base.EndScreen();
    }

    protected override void ScreenUpdate()
    {
        base.ScreenUpdate();

        switch (taskMode)
        {
            case eMode.common:
            // Both modes behave the same each frame; they differ only in how "next" is handled.
            case eMode.needChange:
                {
                    if (stamps != null)
                    {
                        for (int i = 0; i < stamps.Length; ++i)
                        {
                            if (stamps[i] != null && stamps[i].stamp != null)
                            {
                                stamps[i].Update();
                            }
                        }
                    }
                    if (panels != null)
                    {
                        for (int i = 0; i < panels.Length; ++i)
                        {
                            if (panels[i] != null)
                            {
                                panels[i].Update();
                            }
                        }
                    }
                    if (stampReward != null && stampReward.stamp != null)
                    {
                        stampReward.Update();
                    }
                } break;
            case eMode.hideTasks:
                {
                    // Stays true only if every non-null panel reports IsEndMoving. With no panels
                    // it is true on the first frame.
                    bool ready2Again = true;

                    if (panels != null)
                    {
                        for (int i = 0; i < panels.Length; ++i)
                        {
                            if (panels[i] != null)
                            {
                                panels[i].Update();
                                if (!panels[i].IsEndMoving)
                                {
                                    ready2Again = false;
                                }
                            }
                        }
                    }

                    if (ready2Again)
                    {
                        // The new task texts are written only after the hide animation has
                        // finished, so the old panels never show the new names.
                        UpdateTasks();

                        if (panels != null && showPopupDelays != null)
                        {
                            for (int i = 0; i < panels.Length && i < showPopupDelays.Length; ++i)
                            {
                                // Each panel is snapped to hidden and then shown after its own
                                // delay, which makes the panels appear one after another.
                                panels[i].panel.ForceHide();
                                panels[i].ChangeShow(showPopupDelays[i], true);
                            }
                        }
                        
                        // No-more-tasks branch: the message text depends on
                        // GameStats.IsFullVersion, and the no-tasks panels are started.
                        if (GameStats.IsNoMoreTask)
                        {
                            taskMode = eMode.showNoTasks;

                            if (noMoreTaskText != null)
                            {
                                if (GameStats.IsFullVersion)
                                {
                                    noMoreTaskText.text =LocService.GetLocString("NoMoreTasksText");
                                }
                                else
                                {
                                    noMoreTaskText.text =LocService.GetLocString("NoMoreTasksFree");
                                }
                            }

                            if (noTasksPanels != null)
                            {
                                for (int i = 0; i < noTasksPanels.Length; ++i)
                                {
                                    if (noTasksPanels[i] != null)
                                    {
                                        noTasksPanels[i].Start();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The showTasks state only keeps ticking the panels; nothing in this
                            // class leaves it.
                            taskMode = eMode.showTasks;
                        }
                    }
                } break;
            case eMode.showTasks:
                {
                    if (panels != null)
                    {
                        for (int i = 0; i < panels.Length; ++i)
                        {
                            if (panels[i] != null)
                            {
                                panels[i].Update();
                            }
                        }
                    }
                } break;
            case eMode.showNoTasks:
                {
                    if (noTasksPanels != null)
                    {
                        for (int i = 0; i < noTasksPanels.Length; ++i)
                        {
                            if (noTasksPanels[i] != null)
                            {
                                noTasksPanels[i].Update();
                            }
                        }
                    }
                    // And center rank popup
                    if (panels != null && panels.Length>0 && panels[0]!=null)
                    {
                         panels[0].Update();
                    }
                } break;
        }
    }

    public override void Execute(eBaseEventType etype, string param)
    {
        switch (etype)
        {
            case eBaseEventType.buttonActivate:
                OnPressButton(param);
                break;
        }

        base.Execute(etype, param);
    }

    private void OnPressButton(string btnId)
    {
        switch (btnId)
        {
            case "next":
                {
                    // needChange exists only after Launch found the set complete. Otherwise "next"
                    // closes the screen, and the die menu opens if it is set.
                    if (taskMode == eMode.needChange)
                    {
                        LaunchNewTasks();
                    }
                    else
                    {
                        ActivateScreen(false);

                        if (MainEventProcessor.instance.dieMenuScreen!=null)
                            MainEventProcessor.instance.dieMenuScreen.ActivateScreen(true);
                    }
                } break;
            case "buyFullVer":
                {
                    GameUtils.LaunchFullVersionPurchase();
                }break;
        }
    }

    private void UpdateTasks()
    {
        UpdateRankText();

        // All three rows are redrawn with the incomplete colour and without a progress suffix.
        for (int i = 0; i < 3; ++i)
        {
            if (taskName[i] != null)
            {
                taskName[i].text = TaskManager.instance.TaskDescribe(i);
                taskName[i].renderer.material.color = incompleteTaskColor;
            }
        }

        // The rank effect plays only when a prefab is assigned and a rank label exists, at the
        // label's position plus newRankFxOffset.
        if (newRankFx.prefab != null && rankText != null)
        {
            EffectManager.instance.CreateEffect(newRankFx, rankText.transform.position + newRankFxOffset, Vector3.forward);
        }
    }

    private void LaunchNewTasks()
    {
        // The mode is set first so that ScreenUpdate starts waiting for the panels to finish
        // hiding.
        taskMode = eMode.hideTasks;

        // Hide requests
        for (int i = 0; i < 3; ++i)
        {
            // Clears the old completion stamps so that they do not linger over the new tasks.
            if (stamps[i] != null && stamps[i].stamp != null)
            {
                stamps[i].stamp.ForceReset();
            }
        }

        if (stampReward != null && stampReward.stamp != null)
        {
            stampReward.stamp.ForceReset();
        }

        // Start hide popups
        if (panels != null && hidePopupDelays != null)
        {
            // Starts each panel's hide animation after its own delay from hidePopupDelays.
            for (int i = 0; i < panels.Length && i < hidePopupDelays.Length; ++i)
            {
                panels[i].ChangeShow(hidePopupDelays[i], false);
            }
        }
    }


    /// <summary>
    /// Picks the screen to show after a run. Without a task screen, or when neither
    /// HaveCompletedTask nor IsCompleteTask(-1) is true, the die menu opens instead. If the die
    /// menu is missing, control falls through and this screen is shown whenever it exists.
    /// </summary>
    public static void ShowBeforeComplete()
    {
        // If not complete, simple call die panel
        if ((_singleton == null) || (!TaskManager.instance.HaveCompletedTask && !TaskManager.instance.IsCompleteTask(-1)))
        {
            if (MainEventProcessor.instance.dieMenuScreen != null)
            {
                MainEventProcessor.instance.dieMenuScreen.ActivateScreen(true);
                return;
            }
        }

        if (_singleton != null)
        {
            _singleton.ActivateScreen(true);
        }
    }
}
