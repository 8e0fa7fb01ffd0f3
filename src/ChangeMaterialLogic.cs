/*
 * Adds or removes extra materials on one renderer. It keeps its own list, seeded in Awake from
 * renderer.sharedMaterials, and writes the whole list back as an array; duplicates are ignored and
 * absent materials are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeMaterialLogic : MonoBehaviour
{
    protected List<Material> materialList;

    public Renderer renderer;

    private void Awake()
    {
        materialList = new List<Material>(renderer.sharedMaterials);
    }

    public void addMaterial(Material mat)
    {
        if (!materialList.Contains(mat))
        {
            materialList.Add(mat);

            renderer.materials = materialList.ToArray();
        }
    }

    public void removeMaterial(Material mat)
    {
        if (materialList.Contains(mat))
        {
            materialList.Remove(mat);

            renderer.materials = materialList.ToArray();
        }
    }
}
