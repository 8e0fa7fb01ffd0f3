// Stand-in for the iTween tweening library (global class iTween): moves and scales a transform over time on the engine's frame loop, then sends "oncomplete".
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Each MoveTo, MoveBy or ScaleTo call adds an iTween component whose Update advances by frame time
/// until "time" has passed, then removes it and sends "oncomplete" to "oncompletetarget" or its own
/// GameObject.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType { linear, easeInOutSine, easeInOutExpo }

    private enum Kind { MoveTo, MoveBy, ScaleTo }

    private Kind kind;
    private Hashtable args;
    private Vector3 from, to;
    private float duration, elapsed, lastEased;

    /// <summary>Pairs of key and value; keys are matched without regard to case.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    /// <summary>Moves to "position" (world space).</summary>
    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveTo, target.transform.position, (Vector3)args["position"]);
    }

    /// <summary>Moves by "x"/"y"/"z" along the target's own axes.</summary>
    public static void MoveBy(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.MoveBy, Vector3.zero, new Vector3(Number(args, "x"), Number(args, "y"), Number(args, "z")));
    }

    /// <summary>Scales to "scale".</summary>
    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, args, Kind.ScaleTo, target.transform.localScale, (Vector3)args["scale"]);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            Destroy(tween);
        }
    }

    private static void Launch(GameObject target, Hashtable args, Kind kind, Vector3 from, Vector3 to)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.from = from;
        tween.to = to;
        // A missing "time" gives 0 here, so the tween ends on its first frame, whereas iTween
        // itself defaults to one second.
        tween.duration = Number(args, "time");
    }

    private static float Number(Hashtable args, string key)
    {
        return args.Contains(key) ? Convert.ToSingle(args[key]) : 0f;
    }

    private void Update()
    {
        bool unscaled = args.Contains("ignoretimescale") && (bool)args["ignoretimescale"];
        elapsed += unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
        bool done = elapsed >= duration;
        float t = elapsed / duration;
        // With no "easetype" the ease is an exponential ease-out.
        float eased = done ? 1f : args.Contains("easetype") ? Ease((EaseType)args["easetype"], t) : 1f - Mathf.Pow(2f, -10f * t);
        switch (kind)
        {
            case Kind.MoveTo:
                transform.position = Vector3.Lerp(from, to, eased);
                break;
            case Kind.MoveBy:
                transform.position += transform.rotation * (to * (eased - lastEased));
                break;
            case Kind.ScaleTo:
                transform.localScale = Vector3.Lerp(from, to, eased);
                break;
        }
        lastEased = eased;
        if (done)
        {
            Destroy(this);
            if (args.Contains("oncomplete"))
            {
                GameObject receiver = args.Contains("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
                // Unlike iTween, this stub reads neither "delay" nor "oncompleteparams", so the
                // message is sent with no argument.
                receiver.SendMessage((string)args["oncomplete"]);
            }
        }
    }

    private static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.linear:
                return t;
            case EaseType.easeInOutSine:
                return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case EaseType.easeInOutExpo:
                t *= 2f;
                return t < 1f ? 0.5f * Mathf.Pow(2f, 10f * (t - 1f)) : 0.5f * (2f - Mathf.Pow(2f, -10f * (t - 1f)));
        }
        return t;
    }
}
