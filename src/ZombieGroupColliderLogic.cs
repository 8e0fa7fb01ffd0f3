/*
 * Each collider object takes its group number once at start from the ZombieGroupLogic on its
 * parent, falling back to group 0 when none exists.
 */
using UnityEngine;

public class ZombieGroupColliderLogic : MonoBehaviour
{
    public int groupNumber;

    // Use this for initialization
    void Start()
    {
        ZombieGroupLogic groupLogic = transform.parent.GetComponent<ZombieGroupLogic>();
        if (groupLogic != null)
        {
            groupNumber = groupLogic.data.groupNumber;
        }
        else
        {
            groupNumber = 0; // default group number
        }
    }

    // Update is called once per frame
    void Update()
    {
     
    }

}
