/*
 * Component on a spawned costume that holds its buff, given through Init, and lists the materials
 * and props it carries by id. When the component is destroyed, every listed prop object is
 * destroyed with it.
 */
using UnityEngine;
using System;

public class CostumeLogic : MonoBehaviour
{
    [Serializable]
    public struct MaterialData
    {
        public string id;
        public Material material;
    }

    [Serializable]
    public struct PropData
    {
        public string id;
        public GameObject prop;
    }

    public MaterialData[] materialDataArray;
    public PropData[] propDataArray;

    Buff buff;
    public Buff CurrentBuff
    {
        get
        {
            return buff;
        }
    }

    public void Init(Buff _buff)
    {
        this.buff = _buff;
    }

    public void OnDestroy()
    {
        for (int i = 0; i < propDataArray.Length; ++i)
        {
            Destroy(propDataArray[i].prop);
        }
    }
}
