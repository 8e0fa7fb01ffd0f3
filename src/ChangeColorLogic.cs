/*
 * Layers named tint requests onto per-renderer copies of the renderers' shared materials. Awake
 * backs up each shared material and clones it. PushColorChange adds or replaces a request by name,
 * keeps the list in ascending priority and merges it into one combined mod, which
 * ApplyTempColorMod writes into the copies and assigns. RemoveColorChange and ResetColorChange put
 * the original materials back. Every public entry returns early when tintRenderers is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChangeColorLogic : MonoBehaviour, IChangeColorMod
{
    public List<EffectableObjectColorMod> colorModList = new List<EffectableObjectColorMod>();

    public Renderer[] tintRenderers;
    protected Material[] originalMats;
    protected Material[] tintMats;

    private EffectableObjectColorMod tempColorMod;

    private int colorID;
    private int additiveColorID;
    private int rimColorID;
    private int rimPowerID;

    public bool canChangeAdditive = true;

    protected virtual void Awake()
    {
        if (tintRenderers != null)
        {
            // An empty array means all renderers under this object are used; a null array makes
            // every public method a no-op.
            if (tintRenderers.Length == 0)
            {
                tintRenderers = GetComponentsInChildren<Renderer>();
            }
            int tintRendererCount = tintRenderers.Length;
            tintMats = new Material[tintRendererCount];
            originalMats = new Material[tintRendererCount];

            for (int i = 0; i < tintRendererCount; ++i)
            {
                if (tintRenderers[i] != null)
                {
                    InstantiateBackupMaterial(i);
                }
            }

            colorID = Shader.PropertyToID("_Color");
            additiveColorID = Shader.PropertyToID("_AdditiveColor");
            rimColorID = Shader.PropertyToID("_RimColor");
            rimPowerID = Shader.PropertyToID("_RimPower");
        }
    }

    void OnDestroy()
    {
        if (tintMats == null)
            return;

        for (int i = 0; i < tintMats.Length; ++i)
        {
            if (tintMats[i] != null)
            {
                Destroy(tintMats[i]);
            }
        }
    }

    void InstantiateBackupMaterial(int id)
    {
        if (id < tintRenderers.Length)
        {
            // The shared material is kept as the restore target, and tint writes go only to the
            // clone.
            Material backup = tintRenderers[id].sharedMaterial;
            originalMats[id] = backup;

            Material tintMat = new Material(backup);
            tintMats[id] = tintMat;
        }
    }

    void ApplyColorMod()
    {
        if (tintRenderers == null)
            return;

        ResetTempColorMod();

        // Ascending priority order means later entries win; for example, red main at priority 1
        // and blue main at priority 5 give blue. Rim is copied whole only when its changeRim is
        // set.
        for (int i = 0; i < colorModList.Count; ++i)
        {
            if (colorModList[i].changeMain)
            {
                tempColorMod.changeMain = true;
                tempColorMod.main = colorModList[i].main;
            }
            if (colorModList[i].changeAdditive)
            {
                tempColorMod.changeAdditive = true;
                tempColorMod.additive = colorModList[i].additive;
            }
            if (colorModList[i].rim.changeRim)
            {
                tempColorMod.rim = colorModList[i].rim;
            }
            if (colorModList[i].grayScale)
            {
                tempColorMod.grayScale = true;
            }
        }

        ApplyTempColorMod();
    }

    public void PushColorChange(EffectableObjectColorMod colorMod)
    {
        if (tintRenderers == null)
            return;
        bool addNew = true;
        for (int i = 0; i < colorModList.Count; ++i)
        {
            // The name is the key: a match is replaced in place without re-sorting, so a changed
            // priority keeps its old position.
            if (colorModList[i].name == colorMod.name)
            {
                addNew = false;
                colorModList[i] = colorMod;
                break;
            }
        }

        if (addNew)
        {
            colorModList.Add(colorMod);
            // List.Sort is not stable, so entries with equal priority may change relative order.
            colorModList.Sort(SortColorModeMethod);
        }

        ApplyColorMod();
    }

    int SortColorModeMethod(EffectableObjectColorMod a, EffectableObjectColorMod b)
    {
        if (a.priority < b.priority)
            return -1;
        else if (a.priority == b.priority)
            return 0;
        else
            return 1;
    }

    public void RemoveColorChange(string name)
    {
        if (tintRenderers == null)
            return;

        int id = colorModList.FindIndex((EffectableObjectColorMod mod) =>
        {
            return mod.name == name;
        });

        // An unknown name does nothing.
        if (id > -1)
        {
            if (colorModList.Count == 1)
            {
                ResetColorChange();
            }
            else
            {
                // The combined mod is rebuilt from the end of the list, keeping the first setter
                // found for each channel, so the highest priority wins while the removed index is
                // skipped. The entry is removed only after applying, so id stays valid during the
                // loop.
                ResetToOriginalMaterial();

                ResetTempColorMod();
                for (int i = colorModList.Count - 1; i >= 0; --i)
                {
                    if (i == id)
                    {
                        continue;
                    }
                    if (!tempColorMod.changeMain)
                    {
                        if (colorModList[i].changeMain)
                        {
                            tempColorMod.changeMain = true;
                            tempColorMod.main = colorModList[i].main;
                        }
                    }

                    if (!tempColorMod.changeAdditive)
                    {
                        if (colorModList[i].changeAdditive)
                        {
                            tempColorMod.changeAdditive = true;
                            tempColorMod.additive = colorModList[i].additive;
                        }
                    }

                    if (!tempColorMod.rim.changeRim)
                    {
                        if (colorModList[i].rim.changeRim)
                        {
                            tempColorMod.rim = colorModList[i].rim;
                        }
                    }
                }
                ApplyTempColorMod();
                colorModList.RemoveAt(id);
            }
        }
    }

    public void ResetColorChange()
    {
        if (tintRenderers == null)
            return;

        colorModList.Clear();
        ResetToOriginalMaterial();
        ResetTempColorMod();
    }

    /// <summary>
    /// Only the channels flagged in the combined mod are written, and additive only when
    /// canChangeAdditive is set; the other channels keep the original values restored by
    /// ResetTempColorMod.
    /// </summary>
    void ApplyTempColorMod()
    {
        for (int i = 0; i < tintRenderers.Length; ++i)
        {
            if (tintRenderers[i] != null)
            {
                if (tempColorMod.changeMain)
                {
                    tintMats[i].color = tempColorMod.main;
                }
                if (tempColorMod.changeAdditive && canChangeAdditive)
                {
                    tintMats[i].SetColor(additiveColorID, tempColorMod.additive);
                }
                if (tempColorMod.rim.changeRim)
                {
                    tintMats[i].SetColor(rimColorID, tempColorMod.rim.rimColor);
                    tintMats[i].SetFloat(rimPowerID, tempColorMod.rim.rimPower);
                }
                tintRenderers[i].material = tintMats[i];
            }
        }
    }

    /// <summary>
    /// Besides clearing the flags, this copies colour, additive and rim values from the originals
    /// back into the copies, skipping properties a shader lacks. A channel dropped from the stack
    /// therefore returns to its original value, which is why this runs before each merge.
    /// </summary>
    void ResetTempColorMod()
    {
        tempColorMod.changeMain = false;
        tempColorMod.changeAdditive = false;
        tempColorMod.rim.changeRim = false;
        tempColorMod.main = Color.white;
        tempColorMod.additive = Color.black;

        for (int i = 0; i < tintMats.Length; ++i)
        {
            if (i < originalMats.Length && tintMats[i] != null)
            {

                if (tintMats[i].HasProperty(colorID))
                {
                    tintMats[i].color = originalMats[i].color;
                }

                if (canChangeAdditive && tintMats[i].HasProperty(additiveColorID) && originalMats[i].HasProperty(additiveColorID))
                {
                    tintMats[i].SetColor(additiveColorID, originalMats[i].GetColor(additiveColorID));
                }

                if (tintMats[i].HasProperty(rimColorID) && originalMats[i].HasProperty(rimColorID))
                {
                    tintMats[i].SetColor(rimColorID, originalMats[i].GetColor(rimColorID));
                }

                if (tintMats[i].HasProperty(rimPowerID) && originalMats[i].HasProperty(rimPowerID))
                {
                    tintMats[i].SetFloat(rimPowerID, originalMats[i].GetFloat(rimPowerID));
                }
            }
        }
    }

    /// <summary>
    /// The copies are kept, so the next push reuses them.
    /// </summary>
    void ResetToOriginalMaterial()
    {
        for (int i = 0; i < tintRenderers.Length; ++i)
        {
            if (tintRenderers[i] != null)
            {
                tintRenderers[i].material = originalMats[i];
            }
        }
    }
}
