/*
 * Holds a group's ZombieGroupData asset: LoadAsset swaps it in only when it is non-null, and
 * CreateNewData replaces it with a fresh blank instance.
 */
using UnityEngine;

public class ZombieGroupLogic : MonoBehaviour
{

    //Data
    public ZombieGroupData data;

    public void SaveData()
    {
    }

    public void LoadAsset(ZombieGroupData _data)
    {
        if(_data != null)
        {
            data = _data;
        }
    }

    public void CreateNewData()
    {
        ZombieGroupData _data = ScriptableObject.CreateInstance<ZombieGroupData>();
        data = _data;
    }
}
