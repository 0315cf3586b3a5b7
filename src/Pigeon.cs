using UnityEngine;

/// <summary>
/// Circles its parent in local space at its own speed and height.
/// </summary>
public class Pigeon : MonoBehaviour {
	private const float RAD_TO_DEG = 180.0f / Mathf.PI;
	private const float MIN_SPEED = 15.0f;
	private const float MAX_SPEED = 25.0f;

	private float angle;
	private float speed;
	private float radius;
	private float height;
	
	
	public void Setup(float radius, float heightVariation) {
		angle = Random.value * Mathf.PI * 2.0f;
		speed = Random.Range(MIN_SPEED, MAX_SPEED);
		this.radius = radius;
		// The height lies within ±heightVariation/2 of the group.
		height = (Random.value - 0.5f) * heightVariation;
		
		// Places the bird at once, so it does not show at the parent's origin for its first frame.
		Update();
	}

	private void Update () {
		// Linear speed over the radius gives the angular step, as Crow does.
		angle += speed * Time.deltaTime / radius;
		
		float x = radius * Mathf.Sin(angle);
		float z = radius * Mathf.Cos(angle);
		
		transform.localPosition = new Vector3(x, height, z);
		// Yaws the bird along the tangent of its circle.
		transform.eulerAngles = new Vector3(0, Mathf.Atan2(z, -x) * RAD_TO_DEG, 0);
	}
}
