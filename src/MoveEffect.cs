using UnityEngine;

/// <summary>
/// Marks a points effect object.
/// </summary>
public class MoveEffect : MonoBehaviour
{
}
