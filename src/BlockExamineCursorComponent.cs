/*
 * A component with no members that lets a GameObject be found as an IBlockExamineCursor.
 */
using UnityEngine;

public class BlockExamineCursorComponent : MonoBehaviour, IBlockExamineCursor
{

}
