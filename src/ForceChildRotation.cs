/*
 * Spins the object every LateUpdate. Euler angles starting at baseRotation grow by axis times
 * rotateSpeed per second and set its world rotation.
 */
using UnityEngine;

public class ForceChildRotation : MonoBehaviour
{
    public Vector3 baseRotation;
    public Vector3 axis;
    public float rotateSpeed=10;
    Vector3 curRotation;

    void Start()
    {
        curRotation = baseRotation;
    }

    void LateUpdate()
    {
        curRotation.Set(curRotation.x+axis.x*(rotateSpeed*Time.deltaTime), curRotation.y + axis.y * (rotateSpeed * Time.deltaTime), curRotation.z + axis.z * (rotateSpeed * Time.deltaTime));
        transform.rotation = Quaternion.Euler(curRotation);
    }
}
