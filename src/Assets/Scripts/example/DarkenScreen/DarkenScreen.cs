/*
 * Darkens the screen with a child overlay as touch progress builds up. IncrementProgress raises
 * count up to countMax, and once count passes countMin the overlay alpha grows linearly to
 * maxAlpha. After touching stops, Update counts down over clearTimeDelay, lowering count from the
 * last incremented level toward countMin, then hides the overlay. Each time the overlay appears
 * after being hidden, its texture offset is set so that the point playerHeightFocus above the
 * world origin sits at the screen centre.
 */
using UnityEngine;

public class DarkenScreen : MonoBehaviour
{
    public LayoutTransform[] layouts;
    Material darkMat;

    public float maxAlpha = 1f;

    public float playerHeightFocus = 180f;

    public int countMin = 4;
    public int countMax = 10;
    private int count;

    public float clearTimeDelay = .5f;
    float clearTimeleft = -1f;
    /// <summary>
    /// Count reached by the last IncrementProgress; the clear countdown steps down from this value.
    /// </summary>
    float countDelayMax;

    Vector3 centerViewPos = Vector3.zero;

    public bool IsMaxDarken
    {
        get
        {
            return count >= countMax;
        }
    }

    public Vector3 CenterViewPosition
    {
        get
        {
            return centerViewPos;
        }
    }

    void Start()
    {
        SetupLayouts();
        if (darkMat == null)
        {
            SetupMaterial();
        }
    }

    void SetupMaterial()
    {
        // Activates the hierarchy first, because GetComponentInChildren skips inactive objects by
        // default.
        gameObject.SetActiveRecursively(true);
        Renderer rd = GetComponentInChildren<Renderer>();
        darkMat = rd.material;
    }

    void SetupLayouts()
    {
        LayoutTransform.ApplyArray(layouts, null);
    }

    void Update()
    {
        if (TouchController.instance.IsTouch)
        {
            clearTimeleft = clearTimeDelay;
        }
        else
        {
            if (clearTimeleft >= 0f)
            {
                clearTimeleft -= Time.deltaTime;
                if (clearTimeleft > 0f)
                {
                    // With countMin 4, countDelayMax 10 and half the delay left, count is 4 +
                    // floor(0.5 * 6) = 7.
                    count = countMin + Mathf.FloorToInt(clearTimeleft / clearTimeDelay * (countDelayMax - countMin));
                }
                else
                {
                    count = 0;
                }
                // At or below countMin the overlay is transparent, so the countdown stops.
                if (count <= countMin)
                {
                    clearTimeleft = -1f;
                }
                UpdateAlpha();
            }
        }
    }

    void DarkProgress(float k)
    {
        if (darkMat == null)
        {
            SetupMaterial();
        }
        if (darkMat == null)
            return;

        if (k <= 0f)
        {
            gameObject.SetActiveRecursively(false);
            Color clr = darkMat.color;
            clr.a = 0f;
            darkMat.color = clr;
            return;
        }
        // Recentres only while the overlay is inactive, so only when it first appears after being
        // hidden.
        if (!gameObject.active)
        {
            centerViewPos = ExorcCamera.instance.refDefaultCamera.WorldToViewportPoint(Vector3.up * playerHeightFocus);
            Vector2 offsetToCenter = Vector2.zero;
            offsetToCenter.x = 0.5f - centerViewPos.x;
            offsetToCenter.y = 0.5f - centerViewPos.y;
            darkMat.mainTextureOffset = offsetToCenter;
        }
        gameObject.SetActiveRecursively(true);
        Color color = darkMat.color;
        color.a = k * maxAlpha;
        darkMat.color = color;
    }

    public void StartNewTouch()
    {
        if (count <= countMin)
        {
            count = 0;
        }
        UpdateAlpha();
    }

    public void IncrementProgress()
    {
        if (count < countMax)
        {
            count++;
        }
        countDelayMax = count;
        UpdateAlpha();
    }

    public void ClearProgress()
    {
        if (count != 0)
        {
            count = 0;
            UpdateAlpha();
        }
    }

    void UpdateAlpha()
    {
        if (count > countMin)
        {
            // With countMin 4 and countMax 10, a count of 7 gives 0.5 of maxAlpha.
            DarkProgress(Mathf.Clamp01((float)(count - countMin) / (float)(countMax - countMin)));
        }
        else
        {
            DarkProgress(0f);
        }
    }
}
