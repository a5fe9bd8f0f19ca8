/*
 * Contract for a logic unit that can be launched, force-finished, report progress and accept
 * events.
 */
using UnityEngine;

public interface ILogicItem
{
    void Launch();
    void ForceFinish();
    float Progress { get; }
    void EventIn(eLogicEventType evtype, ILogicItem fromItem);
}
