/*
 * Declares logic event kinds and a pipe that takes events from logic items and registers items to
 * receive them.
 */
using UnityEngine;

public enum eLogicEventType
{
    none            =  0,
    launch,
    finish,
    
    enemySpawn,
    enemyDestroy,
    
    enemyStateInit,
    enemyStateDeath,    
}
public interface ICommandPipe
{
    void InEvent(eLogicEventType evtype, ILogicItem fromItem);
    void RegistryOut(ILogicItem toItem);
}
