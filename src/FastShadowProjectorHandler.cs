/*
 * Empty MonoBehaviour that adds no behavior beyond being attachable.
 */
using UnityEngine;

public class FastShadowProjectorHandler : MonoBehaviour
{

}
