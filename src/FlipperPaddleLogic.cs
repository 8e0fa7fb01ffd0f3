/*
 * Ship item logic that only records its flipper type in m_type.
 */
using UnityEngine;

public class FlipperPaddleLogic : ShipItemLogic
{
    public FlipperTypes m_type;
}
