/*
 * Plays a flipbook by swapping the renderer's material texture at frameRate frames per second,
 * looping over the textures array, and can turn the object to face the camera every frame.
 */
using UnityEngine;

public class AnimationSprite : MonoBehaviour
{
    public Renderer refRender;
    public bool faceToCamera;
    public Texture2D[] textures;

    Transform refTransform;

    public float frameRate = 25f;

    float frameCur = 0f;
    /// <summary>
    /// Starts at -1 so that the first SetFrame(0) in Awake is not skipped as unchanged.
    /// </summary>
    int curFrameIdx = -1;

    void Awake()
    {
        refTransform = transform;
        frameCur = 0f;
        if (refRender == null)
        {
            refRender = GetComponent<Renderer>();
        }
        curFrameIdx = -1;
        SetFrame(0);
    }

    void Update()
    {
        frameCur += Timer.Delta * frameRate;
        float f = textures.Length;
        // Wraps the frame position into the range from 0 up to textures.Length; with 3 textures,
        // 7.2 becomes 1.2 and frame 1 is shown.
        while (frameCur >= f)
        {
            frameCur -= f;
        }

        SetFrame(Mathf.FloorToInt(frameCur));            

        if (faceToCamera)
        {
            Vector3 v = refTransform.position;
            refTransform.rotation = GameUtils.GetRotateToCamera(v, true, true);
            refTransform.position = v;
        }
    }

    void SetFrame(int nFrame)
    {
        // Avoids reassigning the material texture while the same frame is still showing.
        if (nFrame == curFrameIdx)
            return;

        curFrameIdx = nFrame;

        refRender.material.mainTexture = textures[nFrame];
    }
}
