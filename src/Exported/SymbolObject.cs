/*
 * Shows one symbol mesh and fades it. RecreateMesh asks SymbolBase.instance to rebuild the mesh
 * for symbolId, where a null id means the current drawing. StartFader sets a countdown that Update
 * lowers by Timer.RealDelta: alpha fades in over fadingTime when requested, holds at 1, fades out
 * over the last fadingTime, and then the renderer's object is deactivated.
 */
using UnityEngine;


//===============================================================================
/// <summary>
/// Summary description for SymbolObject.
/// </summary>
public class SymbolObject : MonoBehaviour
{
    //-----------------------------------------------
    public Renderer refRender = null;
    public MeshFilter refMeshFilter = null;
    public string symbolId = string.Empty;
    public Vector3 symbolSize = Vector3.one * 128;
    public float fadingTime = 0.2f;
    /// <summary>
    /// timeout is the visible time set by StartFader. timeleft counts down from it, plus fadingTime
    /// when fading in, and -1 means idle.
    /// </summary>
    private float timeout = 1;
    private float timeleft = -1;

    //-----------------------------------------------
    void Awake()
    {
        timeout = 1;
        timeleft = -1;

        if (refRender == null)
        {
            refRender = this.GetComponent<Renderer>();
        }
        if (refMeshFilter == null)
        {
            refMeshFilter = this.GetComponent<MeshFilter>();
        }
    }

    //-----------------------------------------------
    void Start()
    {
        // Start runs after Awake calls, so a SymbolBase awakened in the same scene load has set
        // instance; an empty id builds nothing.
        if (symbolId != null && symbolId.Length > 0)
        {
            RecreateMesh();
        }
    }

    //-----------------------------------------------
    void Update()
    {
        if (timeleft >= 0)
        {
            timeleft -= Timer.RealDelta;
            if (timeleft <= 0)
            {
                refRender.gameObject.active = false;
            }
            else if (timeleft < fadingTime)
            {
                SetAlpha(timeleft / fadingTime);
            }
            else if (timeleft > timeout)
            {
                // Happens only during a fade-in: with timeout 2 and fadingTime 0.2, timeleft 2.1
                // gives alpha 0.5.
                SetAlpha(Mathf.Clamp01((timeout + fadingTime - timeleft) / fadingTime));
            }
            else if (refRender.material.color.a < 1.0f)
            {
                SetAlpha(1.0f);
            }
        }
    }

    //-----------------------------------------------
    void SetAlpha(float a)
    {
        Color color = refRender.material.color;
        color.a = a;
        refRender.material.color = color;
    }

    //-----------------------------------------------
    public void SetColor(Color col)
    {
        // Keeps the current alpha so a running fade is not disturbed.
        col.a = refRender.material.color.a;
        refRender.material.color = col;
    }

    //-----------------------------------------------
    public void RecreateMesh()
    {
        SymbolBase.instance.GenerateSymbolMesh(refMeshFilter.mesh, symbolId);
    }

    //-----------------------------------------------
    public void StartFader(float timeOut, bool isFadeIn)
    {
        if (refRender != null)
        {
            timeout = timeOut;
            timeleft = timeOut;
            if (isFadeIn)
                timeleft += fadingTime;
            refRender.gameObject.active = true;
            SetAlpha(isFadeIn ? 0.0f : 1.0f);
        }
    }

    //-----------------------------------------------
};
