/*
 * Pool bookkeeping: an integer id and a link to another pooled instance.
 */
using UnityEngine;

public class PooledObjectInstance : MonoBehaviour
{
	public int id;
	public PooledObjectInstance next;
}
