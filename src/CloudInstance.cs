/*
 * Attaches to cloud objects; its visibility callback takes no action.
 */
using UnityEngine;

public class CloudInstance : MonoBehaviour 
{
	void OnBecameInvisible()
	{
	}
}
