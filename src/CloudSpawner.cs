/*
 * Holds two inspector-set arrays of cloud transforms; its methods have empty bodies.
 */
using UnityEngine;

[AddComponentMenu("CloudMenu/Spawner")]
public class CloudSpawner : MonoBehaviour 
{
	public Transform[] Clouds;
	public Transform[] Clouds_b;


	// Use this for initialization
	void Start () 
	{	
	}
    void SpawnCloud(int type, bool back= false)
    {
    }
}
