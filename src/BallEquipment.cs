/*
 * Keeps a ring of equipment on a pinball. SetEquipment runs once to store the ball, type, count
 * and hit layer, and for swords it spawns evenly spaced sword prefabs as children. Update then
 * keeps this object at the ball's position, and RandomRotation turns the whole ring by less than
 * one sword gap.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallEquipment : MonoBehaviour {

    public enum EquipmentType
    {
        none,
        Sword,
    }

    private PinballGameLogic pinball = null;
    private EquipmentType equipmentType = EquipmentType.none;
    public GameObject swordPrefab;

    private LayerMask hitLayer;

    Rigidbody rb;
    float rotateSpeed;
    int equipmentCount;
    bool isInitialized = false;
    List<GameObject> equipmentList = new List<GameObject>();


    private void OnEnable()
    {
       
        rb = this.GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Only the first call takes effect. Later calls return at once, so the type, count and layer
    /// cannot change afterwards.
    /// </summary>
    public void SetEquipment(PinballGameLogic _pinball,EquipmentType _equipmentType, float _rotateSpeed, int _equipCount, LayerMask _hitLayer)
    {
        if(isInitialized)
        {
            return;
        }
    
        pinball = _pinball;
        equipmentType = _equipmentType;
        rotateSpeed = _rotateSpeed;
        equipmentCount = _equipCount;
        isInitialized = true;
        hitLayer = _hitLayer;
        switch (_equipmentType)
        {
            case EquipmentType.none:
                break;
            case EquipmentType.Sword:
                // Float division, e.g. 3 swords gives 120 and 7 gives about 51.43; a count of 0
                // places no swords.
                float tilt = 360f / equipmentCount;               
                for (int i = 0; i < equipmentCount; i++)
                {
                    var sword = GameObject.Instantiate(swordPrefab, this.transform, false);
                    var cSwords = sword.GetComponentsInChildren<SwordLogicMetalBall>();
                    // Every SwordLogicMetalBall under each spawned sword gets the same hit layer.
                    foreach (var cSword in cSwords)
                    {
                        cSword.hitLayer = hitLayer;
                    }
                    // The sword is parented with worldPositionStays false, so this local turn
                    // about up places sword i at tilt*i around this object.
                    sword.transform.Rotate(Vector3.up, tilt * i);                                        
                }
                break;
        }
    }

    public void RandomRotation()
    {
        // This is integer division. With 3 swords, 360/3 is 120, so the turn is 10 to 109 degrees,
        // because the int Range excludes its max.
        this.transform.Rotate(Vector3.up, Random.Range(10, (360 / equipmentCount)-10));

    }
    // Update is called once per frame
    void Update()
    {
        // Nothing moves until SetEquipment has run with a non-null ball, and only the position is
        // copied, not the rotation.
        if(isInitialized && pinball != null)
        {
            switch (equipmentType)
            {
                case EquipmentType.none:
                    break;

                case EquipmentType.Sword:
                    this.transform.position = pinball.transform.position;
                    break;

                default:
                    break;
            }

        }

    }

}
