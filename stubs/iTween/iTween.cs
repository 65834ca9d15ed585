// Small working replacement of the iTween tween library, written from the game's calls: MoveTo
// (local position) and ScaleTo with delay, time, ease type and an oncomplete message. Each tween is
// a component on the object it moves, advanced by the engine's frames.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeOutSine,
        easeOutElastic,
        easeOutCubic,
        easeOutBounce,
        easeInCubic,
        easeInExpo
    }

    private bool bScale;
    private Vector3 vFrom;
    private Vector3 vTo;
    private float fDelay;
    private float fTime;
    private float fElapsed;
    private bool bBegun;
    private EaseType eEase;
    private GameObject hCompleteTarget;
    private string sComplete;

    // Nothing to prepare: the object is left as it is.
    public static void Init(GameObject target)
    {
    }

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, false, (Vector3)args["position"]);
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, true, (Vector3)args["scale"]);
    }

    // Stops the tweens running on the object.
    public static void Pause(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween.enabled = false;
    }

    // A new tween of the same kind replaces the one running on the object.
    private static void Launch(GameObject target, Hashtable args, bool scale, Vector3 to)
    {
        foreach (iTween running in target.GetComponents<iTween>())
        {
            if (running.bScale == scale)
            {
                running.enabled = false;
                Destroy(running);
            }
        }
        iTween tween = target.AddComponent<iTween>();
        tween.bScale = scale;
        tween.vTo = to;
        tween.fDelay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween.fTime = Convert.ToSingle(args["time"]);
        tween.eEase = (EaseType)args["easetype"];
        tween.hCompleteTarget = args["oncompletetarget"] as GameObject;
        tween.sComplete = args["oncomplete"] as string;
    }

    private void Update()
    {
        fElapsed += Time.deltaTime;
        if (fElapsed < fDelay)
            return;
        // The start value is taken when the delay ends.
        if (!bBegun)
        {
            bBegun = true;
            vFrom = bScale ? transform.localScale : transform.localPosition;
        }
        float t = fTime > 0f ? Mathf.Clamp01((fElapsed - fDelay) / fTime) : 1f;
        Vector3 value = t >= 1f ? vTo : vFrom + (vTo - vFrom) * Ease(eEase, t);
        if (bScale)
            transform.localScale = value;
        else
            transform.localPosition = value;

        if (t >= 1f)
        {
            enabled = false;
            Destroy(this);
            if (hCompleteTarget != null && sComplete != null)
                hCompleteTarget.SendMessage(sComplete);
        }
    }

    private static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeOutSine:
                return MathF.Sin(t * MathF.PI / 2f);
            case EaseType.easeOutElastic:
                return MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * (2f * MathF.PI / 3f)) + 1f;
            case EaseType.easeOutCubic:
                return 1f - MathF.Pow(1f - t, 3f);
            case EaseType.easeOutBounce:
                return Bounce(t);
            case EaseType.easeInCubic:
                return t * t * t;
            default:
                return MathF.Pow(2f, 10f * (t - 1f));
        }
    }

    private static float Bounce(float t)
    {
        if (t < 1f / 2.75f)
            return 7.5625f * t * t;
        if (t < 2f / 2.75f)
            return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
        if (t < 2.5f / 2.75f)
            return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
        return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
    }
}
