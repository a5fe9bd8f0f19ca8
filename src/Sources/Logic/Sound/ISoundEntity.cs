/*
 * Contract for a sound instance with position, volume, a loop flag, playback and release.
 */
using UnityEngine;

public interface ISoundEntity
{
    Vector3 position { get; set; }
    float volume { get; set; }
    bool loop { set; }
    void Play(bool isPlay);
    void Release();
    void PlayPos(float time);
}
