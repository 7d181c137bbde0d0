using UnityEngine;

/// <summary>
/// Keeps the letter at its own angle while the circle turns.
/// </summary>
public class LockTransform : MonoBehaviour
{
	public Vector3 vecTarget;

	void LateUpdate()
	{
		transform.eulerAngles = vecTarget;
	}
}
