/*
 * Moves the object back and forth on y forever with iTween. MoveDown and MoveUp start linear
 * moves, and each names the other as its oncomplete message.
 */
using UnityEngine;

public class FloatUpAndDown : MonoBehaviour {
    public bool ignoreTimeScale;
    public float time = 1.0f;
    public float timeVariance = 0.1f;
    public float distance = 10.0f;
    public float distanceVariance = 0.1f;

    void OnEnable() 
    {
        // Each value is shifted uniformly within ±variance and overwrites the field; for example,
        // 10 ± 0.1 gives 9.9 to 10.1.
        distance = distance - distanceVariance + Random.Range(0.0f, distanceVariance*2.0f);
        time = time - timeVariance + Random.Range(0.0f, timeVariance*2.0f);
        MoveDown();
    }

    void MoveDown()
    {
        iTween.MoveBy(this.gameObject, iTween.Hash("y", distance, "time", time, "easeType", iTween.EaseType.linear, "oncomplete", "MoveUp", "ignoretimescale", ignoreTimeScale));
    }

    void MoveUp()
    {
        iTween.MoveBy(this.gameObject, iTween.Hash("y", -distance, "time", time, "easeType", iTween.EaseType.linear, "oncomplete", "MoveDown", "ignoretimescale", ignoreTimeScale));
    }
}
