// Stand-in for the NGUI asset's UITweener, written from the program's calls: moves a value from `from` to `to`
// over `duration` seconds of Time (at once when the duration is 0), forwards or in reverse, then runs onFinished
// with UITweener.current set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong,
    }

    public static UITweener current;

    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    public int tweenGroup;

    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [System.NonSerialized] private float _factor;
    [System.NonSerialized] private float _direction = 1f;
    [System.NonSerialized] private float _elapsedDelay;

    public float tweenFactor
    {
        get => _factor;
        set => _factor = Mathf.Clamp01(value);
    }

    public float amountPerDelta => duration > 0f ? 1f / duration : 1000f;

    protected virtual void Update()
    {
        var delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (_elapsedDelay < delay)
        {
            _elapsedDelay += delta;
            return;
        }
        Step(duration > 0f ? delta * amountPerDelta * _direction : _direction);
    }

    /// <summary>Advances the factor; at an end the tween loops, bounces or stops and reports.</summary>
    private void Step(float amount)
    {
        _factor += amount;
        if (style == Style.Loop && _factor > 1f) _factor -= Mathf.Floor(_factor);
        else if (style == Style.PingPong && (_factor > 1f || _factor < 0f))
        {
            _factor = _factor > 1f ? 2f - _factor : -_factor;
            _direction = -_direction;
        }
        var finished = style == Style.Once && (_factor >= 1f || _factor <= 0f);
        _factor = Mathf.Clamp01(_factor);
        Sample(_factor, finished);
        if (!finished) return;
        enabled = false;
        var previous = current;
        current = this;
        try
        {
            EventDelegate.Execute(onFinished);
        }
        finally
        {
            current = previous;
        }
    }

    public void Sample(float factor, bool isFinished) => OnUpdate(Mathf.Clamp01(factor), isFinished);

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play(bool forward)
    {
        _direction = forward ? 1f : -1f;
        _elapsedDelay = 0f;
        enabled = true;
        if (duration <= 0f) Step(_direction);
    }

    public void PlayForward() => Play(true);

    public void PlayReverse() => Play(false);

    public void ResetToBeginning()
    {
        _factor = _direction < 0f ? 1f : 0f;
        Sample(_factor, false);
    }

    public void Toggle() => Play(_direction < 0f);

    /// <summary>The tweener of that type on the object (added when missing), restarted from 0 over the duration.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        var comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.style = Style.Once;
        comp.delay = 0f;
        comp.duration = duration;
        comp._factor = 0f;
        comp._direction = 1f;
        comp._elapsedDelay = 0f;
        comp.enabled = true;
        return comp;
    }
}
