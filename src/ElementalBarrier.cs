/*
 * Keeps an elemental wall whose collider changes layer depending on whether the current hero's
 * element matches the wall's element. Walls of type Normal match every hero. At stage start the
 * element comes from the inspector, the first or last hero, or a timed cycle through a pattern or
 * random picks. setElement passes it to each ElementalBarrierGroup for materials and effects, and
 * setCollider updates the layer. Awake also builds the wall from prefab sections laid along
 * barrierWidth, larger and higher near the two staffs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ElementalBarrier: MonoBehaviour {
    public ElementType myElementType;

    public GameObject crystalSource1;
    public GameObject crystalSource2;
    public List<ElementalBarrierGroup> validElements;
    public Collider colliderReference;
    public LayerMask layerWhenElementMatched;
    public LayerMask layerWhenElementNotMatched;

    public bool setElementToLastHero;
    public bool setElementToFirstHero;

    [Header("Swapping Pattern")]
    public bool doesChangeOverTime;
    public float timeBetweenChanges;
    public bool followsPattern;
    public ElementType[] patternList;
    private int patternIndex = 0;
    private bool resumeChangesOnEnable;

    [Header("Dynamic Generation")]
    public GameObject wallHolder;
    public GameObject[] wallPrefabsWithCore;
    public GameObject[] wallPrefabsWithoutCore;
    public GameObject staff1;
    public GameObject staff2;
    public GameObject mesh;

    /// <summary>
    /// Static, so all barriers share one list of every ElementType value, filled by whichever
    /// instance is enabled first.
    /// </summary>
    private static List<ElementType> elementList = new List<ElementType>();

    [Header("Gizmos")]
    [Range(0f, 40f)]
    public float barrierWidth = 10;
    [Range(0f, 10f)]
    public float barrierHeight = 2;
    private float multiplier = 0.25f;
    [Range(0, 1f)]
    public float scaleMultiplier = 0.5f;
    [Range(0, 1f)]
    public float vPositionMultiplier = 0.2f;


    void Awake() {
        generateWall();
    }

    void OnEnable() {
        BattleController.OnStageStart += onStageStart;
        HeroSequence.OnSwitchedHero += onHeroChange;

        if (resumeChangesOnEnable) {
            resumeChangesOnEnable = false;
            InvokeRepeating("changeElement", timeBetweenChanges, timeBetweenChanges);
        }

        if(elementList == null || elementList.Count == 0){
            //cache
            foreach (ElementType elementType in Enum.GetValues(typeof(ElementType))) {
                elementList.Add(elementType);
            }
        }
    }

    void OnDisable() {
        BattleController.OnStageStart -= onStageStart;
        HeroSequence.OnSwitchedHero -= onHeroChange;
        resumeChangesOnEnable = IsInvoking("changeElement");
        CancelInvoke("changeElement");
    }

    public void setElement() {
        foreach(ElementalBarrierGroup group in validElements) {
            group.SetElement(myElementType, this);
        }
    }

    /// <summary>
    /// Without timed changes, the element comes from the last hero when only setElementToLastHero
    /// is set, or from the first hero when only setElementToFirstHero is set and the list is not
    /// empty. With both or neither set, the inspector value stays.
    /// </summary>
    void onStageStart(int stageID) {
        if (!doesChangeOverTime) {
            if (setElementToLastHero && !setElementToFirstHero) {
                myElementType = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count - 1].Element;
            }
            if (setElementToFirstHero && !setElementToLastHero && Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count > 0) {
                myElementType = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[0].Element;
            }
            setElement();
        }
        else {
            // The first change runs at once, then every timeBetweenChanges seconds, calling the
            // method by its name.
            CancelInvoke("changeElement");
            InvokeRepeating("changeElement", 0f, timeBetweenChanges);
        }

        setCollider(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
    }

    void changeElement() {
        if (followsPattern) {
            // Cycles patternList in order and wraps to index 0 after the last entry. Example:
            // [Fire, Water] gives Fire, Water, Fire and so on.
            if (patternIndex < patternList.Length) {
                myElementType = patternList[patternIndex];
                patternIndex++;
            }
            else {
                patternIndex = 0;
                myElementType = patternList[patternIndex];
                patternIndex++;
            }
        } else {

            // Redraws until the pick differs from the current element, so the element changes on
            // every call. This needs at least two ElementType values to finish.
            int rng = UnityEngine.Random.Range(0, elementList.Count);
            while (myElementType == elementList[rng]) {
                rng = UnityEngine.Random.Range(0, elementList.Count);
            }
            myElementType = elementList[rng];
        }
        setElement();
        setCollider(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
    }

    void onHeroChange (Hero theHero){
        setCollider(theHero);
    }

    public void setCollider (Hero currentHero) {
        if (currentHero.Element == myElementType || myElementType == ElementType.Normal){
            colliderReference.gameObject.layer = layerFromLayerMask(layerWhenElementMatched);
        }
        else{
            colliderReference.gameObject.layer = layerFromLayerMask(layerWhenElementNotMatched); 
        }     
    }

    /// <summary>
    /// Counts shifts until the mask is empty, which gives the index of its highest set bit.
    /// Example: value 256 (bit 8) takes 9 shifts and returns 8. An empty mask returns -1.
    /// </summary>
    int layerFromLayerMask(LayerMask theMask) {
        int bitShiftCount = 0;
        int layerNumber = theMask.value;
        while (layerNumber > 0) {
            layerNumber >>= 1;
            bitShiftCount++;
        }
        return bitShiftCount - 1;
    }

    /// <summary>
    /// In the editor, the staffs and mesh are fitted to barrierWidth and barrierHeight, and the
    /// object is renamed to show where its element comes from.
    /// </summary>
    void OnDrawGizmos() {
        if (!Application.isPlaying) {
            setElement();
            staff1.transform.localPosition = new Vector3(-barrierWidth/2, 0, 0);
            staff2.transform.localPosition = new Vector3(barrierWidth/2, 0, 0);
            mesh.transform.localPosition = new Vector3(0, barrierHeight/2, 0);
            mesh.transform.localScale = new Vector3(barrierWidth, barrierHeight, 1);

            if (!setElementToFirstHero && !setElementToLastHero)
                gameObject.name = "elementalBarrier(" + myElementType.ToString() + ")";
            if (setElementToLastHero && !setElementToFirstHero)
                gameObject.name = "elementalBarrier(Last Hero's Element)";
            if (setElementToFirstHero && !setElementToLastHero)
                gameObject.name = "elementalBarrier(First Hero's Element)";
        }
    }
    public void generateWall() {
        List<Vector3> positions = getWallPositions();
        destroyWall();
        foreach (Vector3 point in positions) {
            createWallSection(point);
        }
    }

    public void destroyWall() {
        // DestroyImmediate removes the child at once, so the count drops and index 0 is always the
        // next child.
        while (wallHolder.transform.childCount > 0) {
            DestroyImmediate(wallHolder.transform.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Sections within a quarter width of a staff use the prefabs with a core. Scale and drop are
    /// based on distance to the nearer staff. Example: with width 10, scaleMultiplier 0.5 and
    /// vPositionMultiplier 0.2, a section at a staff has scale 1.5 and no drop, and one 5 units
    /// away has scale 1 and drops 0.2.
    /// </summary>
    public void createWallSection(Vector3 localPosition) {
        GameObject[] prefabCollection;

        Vector3 closestPos = closestCorner(localPosition);
        float distanceFromCorner;
        Vector3 distance = localPosition - closestPos;
        distanceFromCorner = distance.magnitude;

        if (distanceFromCorner <= barrierWidth/4) {
            prefabCollection = wallPrefabsWithCore;
        } else {
            prefabCollection = wallPrefabsWithoutCore;
        }

        int randomIndex = UnityEngine.Random.Range(0, prefabCollection.Length);
        GameObject currGO = Instantiate(prefabCollection[randomIndex]);
        currGO.transform.SetParent(wallHolder.transform, true);

        currGO.transform.localPosition = localPosition + Vector3.down * (vPositionMultiplier * (distanceFromCorner / (barrierWidth / 2)));
        currGO.transform.localScale = Vector3.one * (1 + scaleMultiplier * ((barrierWidth/2) - distanceFromCorner)/(barrierWidth/2));
        // Each section faces 0 or 180 degrees at random, to vary the look.
        currGO.transform.localRotation = Quaternion.Euler(new Vector3(0, 180 * UnityEngine.Random.Range(0, 2)));
    }

    Vector3 closestCorner(Vector3 pos) {
        Vector3 subtractedVector = pos - staff1.transform.localPosition;
        if ((subtractedVector).magnitude < (pos - staff2.transform.localPosition).magnitude) {
            return staff1.transform.localPosition;
        }
        else {
            return staff2.transform.localPosition;
        }
    }

    /// <summary>
    /// Makes ceil(barrierWidth) points one unit apart, placed alternately on either side of the
    /// centre. Example: width 3 gives 0, 1, -1, and width 4 gives -0.5, 0.5, -1.5, 1.5.
    /// </summary>
    public List<Vector3> getWallPositions() {
        int integralWidth = Mathf.CeilToInt(barrierWidth);
        List<Vector3> positions = new List<Vector3>();
        int index = 0;

        if (integralWidth % 2 == 0) {
            for (; index < integralWidth; index++) {
                positions.Add(new Vector3(evenFormula(index + 1), 0f, 0f));
            }
        } else {
            for (; index < integralWidth; index++) {
                positions.Add(new Vector3(oddFormula(index + 1), 0f, 0f));
            }
        }
        return positions;
    }

    public float evenFormula (int n) {
        return -0.5f + oddFormula(n);
    }

    /// <summary>
    /// (-1)^n flips the sign each step. n = 1 to 5 gives 0, 1, -1, 2, -2.
    /// </summary>
    public float oddFormula(int n) {
        return 0.25f * ((2*Mathf.Pow(-1,n))*n - Mathf.Pow(-1, n) + 1);
    }

    /// <summary>
    /// Matches one element to a crystal material and an effect object. Only the group whose element
    /// matches shows its effect and recolours both crystal sources and every wall section's child
    /// named mod_eb_wall_crystal.
    /// </summary>
    [Serializable]
    public class ElementalBarrierGroup {
        public ElementType myElement;
        public Material crystalMaterial;
        public GameObject meshObjFX;

        public void SetElement (ElementType element, ElementalBarrier eb) {
            if (element == myElement) {
                meshObjFX.SetActive(true);
                eb.crystalSource1.GetComponent<MeshRenderer>().material = crystalMaterial;
                eb.crystalSource2.GetComponent<MeshRenderer>().material = crystalMaterial;
                foreach (Transform child in eb.wallHolder.transform) {
                    Transform crystal = child.Find("mod_eb_wall_crystal");
                    if (crystal != null) {
                        crystal.GetComponent<MeshRenderer>().material =  crystalMaterial;
                    }
                }
            } else {
                meshObjFX.SetActive(false);
            }
        }
    }
}
