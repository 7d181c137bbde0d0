/*
 * Carries one string value, passLock, on a game object.
 */
using UnityEngine;

public class MyPassLock : MonoBehaviour
{
	public string passLock;
}
