/*
 * Creates the configured number of crow prefabs from Resources as children of this object and
 * spreads them around a circle with random jitter in angle, speed and radius. Each bird gets its
 * values through Crow.Setup. Destroy removes all created birds; the property setters only store
 * the new value and do not rebuild the flock.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CrowGroup : MonoBehaviour {
	private const string BIRD_NAME = "Crow";
	private const string PREFAB_BASE_PATH = "Prefabs/AnimatedRealisticCrow/";
	private const float PI_DIV_2 = Mathf.PI / 2.0f;
	private const float PI_MUL_2 = Mathf.PI * 2.0f;
	
	[SerializeField]
	private int _instances = 10;
	[SerializeField]
	private float _heightVariation = 20;
	[SerializeField]
	private float _radius = 200;
	[SerializeField]
	private float _speed = 20;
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
	public float speed {
		get {
			return _speed;
		}
		set {
			if (value != _speed) {
				_speed = value;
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
		float halfRadius = _radius / 2.0f;

		birds = new List<GameObject>();

		float angleStep = PI_MUL_2 / _instances;
		for (int i = 0; i < _instances; i++) {
			GameObject bird = (GameObject)Instantiate(Resources.Load(PREFAB_BASE_PATH + (_forceLowPoly ? "CrowLowPoly" : "CrowLOD")));
			bird.name = BIRD_NAME + i;
			bird.transform.parent = transform;
			
			// The jitter lies within ±π/2 around the even step, so with 10 birds (step about 0.63
			// rad) neighbours can swap order.
			float initialAngle = angleStep * i + Random.value * PI_DIV_2 - Random.value * PI_DIV_2;
			// Speed falls in speed..1.5×speed, which is 20..30 by default. The radius below falls
			// in radius/2..radius, which is 100..200.
			float initialSpeed = _speed + Random.value * _speed / 2.0f;

			bird.GetComponent<Crow>().Setup(initialAngle, initialSpeed, halfRadius + Random.value * halfRadius, _heightVariation);
			birds.Add(bird);
		}
	}
	
	private void Update() {
		
	}
	
	public void Destroy() {
		if (birds != null) {
			int l = birds.Count;
			for (int i = 0; i < l; i++) {
				Destroy(birds[i]);
			}
			// Nulling the list makes a second Destroy call do nothing.
			birds = null;
		}
	}
}
