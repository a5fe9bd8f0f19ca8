/*
 * Declares the game-wide event kinds passed to an IBaseEvent implementation's Execute along with
 * an optional string parameter. It also declares StatIncrement, a callback delegate that takes one
 * integer.
 */
using UnityEngine;

public enum eBaseEventType
{
    unknown                         = 0,
    hit,
    waveReady,
    waveDestroy,
    
    changeGameType,
    startGame,
    startMainScreen,

    waveIncrement,
    waveDecrement,
    
    cameraIncrement,
    cameraDecrement,
    
    levelIncrement,
    levelDecrement,
    
    chargePowerUp,
    chargeFreeze,
    chargeCast,
    
    chitTurnon,
    chitTurnoff,
    
    
    endSingleLevel,
    startDieScreen,
    restartLevel,
    dialogAnswer,
    toNextLevel,
    chooseProfile,
    deleteProfile,
    promptFinish,
    buttonActivate,
    generateLevel,
    pauseStart,
    pauseContinue,
    folderState,
    activateElement,
    buyItem,
    folderOpen,
    enterToStore,
    continueStartGame,
}
public delegate void StatIncrement(int q);
public interface IBaseEvent
{
    /// <summary>
    /// param may be null; ChitMenu passes null for every event it sends.
    /// </summary>
    void Execute(eBaseEventType etype, string param);
}
