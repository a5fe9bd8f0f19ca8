/*
 * Shows debug text on a TextMesh, either a live readout picked by TestDataType or temporary
 * messages passed to SetMessage. While a message's countdown runs, Update leaves the text alone;
 * once the countdown ends, the readout overwrites the text every frame. Messages that arrive
 * during a countdown are appended on new lines. The static singleton is set in Awake, and the
 * static SetMessage does nothing until it exists.
 */
using UnityEngine;

public class TestString : MonoBehaviour
{
    public enum eDataId
    {
        fps             = 0,
        waveInfo        = 1,
        camPoint        = 2,
        none            = 3,
    }

    private TextMesh refText                        = null;
    public float defaultTimeout                     = 1f;

    /// <summary>
    /// Negative means no message is showing; a positive value is the number of seconds the message
    /// stays up.
    /// </summary>
    private float timeLeft                          = -1f;
    private string msgText                          = string.Empty;

    private static TestString _singleton            = null;

    private static eDataId testData                 = eDataId.none;
    public static eDataId TestDataType
    {
        set
        {
            testData                                = value;
            if (_singleton != null && _singleton.refText != null)
                _singleton.refText.gameObject.active= testData != eDataId.none;
        }
        get { return testData; }
    }

    
    private void Awake()
    {
        _singleton                                  = this;
        refText                                     = GetComponent(typeof(TextMesh)) as TextMesh;
        // Assigned through the property so the text object starts hidden.
        TestDataType                                = eDataId.none;
    }
    private string GetTestString()
    {
        // For none, or any value without a case, txt stays null.
        string txt                                  = null;
        switch(testData)
        {
            case eDataId.fps:
                int curFPS                          = 0;
                // Guards against division by zero; for example, 0.016 gives 1 / 0.016 = 62.5,
                // floored to 62.
                if (Time.smoothDeltaTime > 0f)
                {
                    curFPS                          = Mathf.FloorToInt(1f / Time.smoothDeltaTime);
                }
                txt                                 = "FPS: " + curFPS;
                break;
            case eDataId.waveInfo:
                txt                                 = "Wave: " + WaveGenerator.instance.curWaveNum + ", enemy " + WaveGenerator.instance.enemyLevel;
                break;
            case eDataId.camPoint:
                txt                                 = "Cam: "+ CameraMoveControl.instance.CurViewpointIndex;
                break;
        }
        return txt;
    }
    private void Update()
    {
        if (refText != null)
        {
            if (timeLeft < 0f)
            {
                refText.text                        = GetTestString();
            }
            else
            {
                timeLeft                            -= Time.deltaTime;
                // The frame that reaches zero does not refresh; the next frame sees -1 and the
                // readout takes over again.
                if (timeLeft <= 0f)
                {
                    timeLeft                        = -1f;
                }
            }
        }
        
    }

    public static void SetMessage(string msg, float timeout)
    {
        if (_singleton != null)
            _singleton.InstSetMessage(msg, timeout);
    }
    private void InstSetMessage(string msg, float timeout)
    {
        // Any negative timeout selects defaultTimeout.
        if (timeout < 0f)
            timeout                                 = defaultTimeout;

        if (timeLeft < 0f)
        {
            // msgText is not cleared when a countdown ends, so a message arriving after that
            // replaces the old text here.
            msgText                                 = msg;
            refText.text                            = msgText;
            timeLeft                                = timeout;
        }
        else
        {
            msgText                                 = msgText + "\n" + msg;
            refText.text                            = msgText;
            // Keeps the longer of the two durations; remaining 0.3 with a new timeout of 1 becomes
            // 1, while remaining 2 stays 2.
            if (timeLeft < timeout)
            {
                timeLeft                            = timeout;
            }
        }
    }
}
