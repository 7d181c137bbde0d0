/*
 * Adds its game object to GameManager's shared escape list while it is enabled. Close closes
 * windows, removes that entry and hides the given object.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class EscapeScipt : MonoBehaviour
{
	public GameObject customeEscape;

	public bool escapeSupport = true,
	allClose = true,
	adsSupport = true;

	void OnEnable()
	{
		if (escapeSupport)
		{
			GameManager._interface.escapeList.Add(gameObject);
		}
	}
	void OnDisable()
	{
		// NamaBanner(true) runs on disable only for objects that have ads support and are not on
		// the escape list.
		if (adsSupport)
		{
			if (!escapeSupport)
			{
				GameManager._interface.NamaBanner(true);
			}
		}
	}
	public void RemoveEscape()
	{
		if (escapeSupport)
		{
			GameManager._interface.escapeList.Remove(gameObject);
		}
	}
	public void Close(GameObject obj)
	{
		GameManager._interface.CloseWindows(false);
		RemoveEscape();
		obj.SetActive(false);
	}
}
