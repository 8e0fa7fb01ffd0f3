/*
 * Holds one page of grid cells. AddCell reparents each non-null object here and records it, hiding
 * any cell past maxCellCount. Clear destroys every recorded cell and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIGridPage : MonoBehaviour
{
    public int maxCellCount = 8;
    public int rowCount = 2;    
    public int columnCount = 4;

    public List<GameObject> cellList = new List<GameObject>();

    public void AddCell(GameObject go)
    {
        if (go != null)
        {
            go.transform.SetParent(this.transform);
            this.cellList.Add(go);

            // With the default of 8, the ninth cell added is still kept in the list but made
            // inactive.
            if (this.cellList.Count > this.maxCellCount)
            {
                go.SetActive(false);
            }
        }
    }

    public void Clear()
    {
        for (int i = 0; i < this.cellList.Count; i++)
        {
            Destroy(this.cellList[i]);
        }

        this.cellList.Clear();
    }
}
