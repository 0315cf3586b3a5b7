/*
 * Creates the configured number of pigeon prefabs from Resources as children of this object and
 * passes each the group's radius and height variation through Pigeon.Setup. Destroy removes them,
 * and the property setters only store the value.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class PigeonGroup : MonoBehaviour {
	private const string BIRD_NAME = "Pigeon";
	private const string PREFAB_BASE_PATH = "Prefabs/AnimatedRealisticPigeon/";
	
	[SerializeField]
	private int _instances = 10;
	[SerializeField]
	private float _heightVariation = 20;
	[SerializeField]
	private float _radius = 200;
	[SerializeField]
	private bool _forceLowPoly;
	
	private List<GameObject> birds;
	
	public int instances {
		get {
			return _instances;
		}
		set {
			if (value != _instances) {
				_instances = value;
			}
		}
	}
	
	public float heightVariation {
		get {
			return _heightVariation;
		}
		set {
			if (value != _heightVariation) {
				_heightVariation = value;
			}
		}
	}
	public float radius {
		get {
			return _radius;
		}
		set {
			if (value != _radius) {
				_radius = value;
			}
		}
	}
	public bool forceLowPoly {
		get {
			return _forceLowPoly;
		}
		set {
			if (value != _forceLowPoly) {
				_forceLowPoly = value;
			}
		}
	}
	
	private void Start() {
		
		birds = new List<GameObject>();
		
		for (int i = 0; i < _instances; i++) {
			GameObject bird = (GameObject)Instantiate(Resources.Load(PREFAB_BASE_PATH + (_forceLowPoly ? "PigeonLowPoly" : "PigeonLOD")));
			bird.name = BIRD_NAME + i;
			bird.transform.parent = transform;
			
			// Unlike the crow group, no per-bird angle, speed or radius is drawn here; each pigeon
			// receives the same radius.
			bird.GetComponent<Pigeon>().Setup(radius, _heightVariation);
			birds.Add(bird);
		}
	}
	
	private void Update() {
		
	}
	
	public void Destroy() {
		if (birds != null) {
			int l = birds.Count;
			for (int i = 0; i < l; i++) {
				// Destroy with an argument resolves to UnityEngine.Object.Destroy, since this
				// class's own Destroy takes none.
				Destroy(birds[i]);
			}
			birds = null;
		}
	}
}
