using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A shine over an image: the image flashes up to full and fades out over duration seconds,
/// once or over and over (loop), in real or game time.
/// </summary>
public class UISpriteShine : MonoBehaviour
{
    public class Param
    {
        public bool loop;
        public bool unscaledTime;

        public Param(bool _loop, bool _unscaledTime)
        {
            loop = _loop;
            unscaledTime = _unscaledTime;
        }
    }

    public Image image;
    public float duration = 0.5f;

    private Param param;
    private float elapsed;

    public void Shine()
    {
        Shine(new Param(false, true));
    }

    public void Shine(Param p)
    {
        param = p;
        elapsed = 0f;
        SetAlpha(1f);
    }

    void Update()
    {
        if (param == null)
        {
            return;
        }
        elapsed += param.unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        if (elapsed >= duration)
        {
            if (param.loop)
            {
                elapsed = 0f;
            }
            else
            {
                param = null;
                SetAlpha(0f);
                return;
            }
        }
        SetAlpha(1f - elapsed / duration);
    }

    void SetAlpha(float alpha)
    {
        Color c = image.color;
        c.a = alpha;
        image.color = c;
    }
}
