using UnityEngine;

/// <summary>
/// On-screen FPS label updated once per interval, placed by screen-size percentages.
/// </summary>
public class FpsCounter : MonoBehaviour
{
    readonly double updateInterval = 1.0; // How often should the number update? (in seconds)
    double fps = 15.0; // The current FPS
    public Vector2 topLeftCornerPercent = new Vector2(0f, 0f);
    private readonly float _epsilon = 0.0000001f;

    double accum; // Holds the accumulated frames over all the intervals
    int frames; // The number of frames over all the intervals
    double timeleft; // The time left for the current interval
    double lastSample; // The last sample time
    /// <summary>
    /// Counts finished intervals; HasFPS is true only after three.
    /// </summary>
    int gotIntervals; // at least give some time to fill average.

    Rect _labelRect;
    string _labelString = "FPS: N/A"; // The string showing the current FPS
    Vector2 _screenSize;

    void Start()
    {
        timeleft = updateInterval;
        lastSample = Time.realtimeSinceStartup;
        _screenSize = new Vector2(Screen.width, Screen.height);

        _labelRect.width = 100;
        _labelRect.height = 20;

        UpdateLabelRectPosition();
    }

    double GetFPS()
    {
        return fps;
    }

    bool HasFPS()
    {
        return gotIntervals > 2;
    }

    // Called by Unity every frame
    void Update()
    {
        ++frames;
        double nowTime = Time.realtimeSinceStartup;
        double diff = nowTime - lastSample;
        lastSample = nowTime;
        timeleft -= diff;
        // Averages per-frame rates, not frame count over time: frames of 0.01s and 0.03s give
        // (100+33.3)/2 = 66.7, not 50. A zero delta would add infinity.
        accum += 1 / diff;

        // Interval ended - update GUI text and start new interval
        if (timeleft <= 0.0)
        {
            // frames is at least 1 here because it is incremented every Update.
            fps = accum / frames;
            _labelString = string.Format("FPS: {0:F2}", fps);
            timeleft = updateInterval;
            accum = 0.0;
            frames = 0;

            ++gotIntervals;

            // Screen size is only checked at interval ends, so the label moves up to one interval
            // after a resize.
            if (DidScreenSizeChange())
            {
                _screenSize = new Vector2(Screen.width, Screen.height);
                UpdateLabelRectPosition();
            }
        }
    }

    /// <summary>
    /// Repositions when the inspector values change.
    /// </summary>
    void OnValidate()
    {
        UpdateLabelRectPosition();
    }

    private bool DidScreenSizeChange()
    {
        return (Mathf.Abs(_screenSize.x - Screen.width) > _epsilon) ||
            (Mathf.Abs(_screenSize.y - Screen.height) > _epsilon);
    }

    /// <summary>
    /// Clamps the 100x20 label inside the screen; e.g. x percent 0.95 on a 1920 width gives 1824,
    /// clamped to 1820.
    /// </summary>
    private void UpdateLabelRectPosition()
    {
        float screenWidth = _screenSize.x;
        float screenHeight = _screenSize.y;

        _labelRect.x = screenWidth * topLeftCornerPercent.x;
        if (_labelRect.x + _labelRect.width > screenWidth)
        {
            _labelRect.x = screenWidth - _labelRect.width;
        }
        else if (_labelRect.x < 0.0f)
        {
            _labelRect.x = 0.0f;
        }

        _labelRect.y = screenHeight * topLeftCornerPercent.y;
        if (_labelRect.y + _labelRect.height > screenHeight)
        {
            _labelRect.y = screenHeight - _labelRect.height;
        }
        else if (_labelRect.y < 0.0f)
        {
            _labelRect.y = 0.0f;
        }
    }

    void OnGUI()
    {
        GUI.Label(_labelRect, _labelString);
    }
}
