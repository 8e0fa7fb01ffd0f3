using UnityEngine;

/// <summary>
/// Anchors on a character's model where effects, hats and projectiles attach.
/// </summary>
public class GenericCharacterBody : MonoBehaviour
{
    public Transform headTop;
    public Transform headCenter;
    public Transform hat;
    public Transform leftEye;
    public Transform rightEye;
    public Transform leftHand;
    public Transform rightHand;
    public Transform[] sealPivots = new Transform[0];
}
