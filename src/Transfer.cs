using UnityEngine;

/// <summary>
/// On a letter's collider: the letter button the touch belongs to.
/// </summary>
public class Transfer : MonoBehaviour
{
	public GameObject trans_root;
}
