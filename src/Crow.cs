/*
 * Moves one crow around a circle in its parent's local space while its height cycles. It glides
 * down slowly to a lower bound, then climbs five times faster to an upper bound, crossfading
 * between the flying and gliding animations at each switch. Setup draws the random bounds, rates
 * and animation phase, then calls Update once so the bird is placed before its first frame.
 */
using UnityEngine;

public class Crow : MonoBehaviour {
	private const string ANIMATION_GLIDING = "crowGliding";
	private const string ANIMATION_FLYING = "crowFlying";
	private const float ANIMATION_TRANSITION_DURATION = 1.0f; // In seconds
	private const float RAD_TO_DEG = 180.0f / Mathf.PI;

	private float angle;
	private float speed;
	private float radius;
	private float minHeight;
	private float maxHeight;
	private float heightDif;
	private float height;
	private float decayVel;
	private float riseVel;
	
	private bool gliding = true;
	
	private Transform normalPoly;
	private Transform lowPoly;
	
	
	public void Setup(float initialAngle, float initialSpeed, float radius, float heightVariation) {
		angle = initialAngle;
		speed = initialSpeed;
		this.radius = radius;
		// With heightVariation 20, minHeight falls in -10..-5 and maxHeight in 5..10.
		minHeight = -heightVariation / 4.0f - Random.value * heightVariation / 4.0f;
		maxHeight = heightVariation / 4.0f + Random.value * heightVariation / 4.0f;
		heightDif = maxHeight - minHeight;
		height = minHeight + heightDif * Random.value;
		// A full glide takes heightDif/decayVel, about 20 to 22 seconds, and the climb takes a
		// fifth of that.
		decayVel = heightDif / 20.0f * (0.9f + Random.value * 0.1f);
		riseVel = decayVel * 5.0f;
		
		float delayAnim = Random.value;
		
		normalPoly = transform.FindChild("Crow");
		lowPoly = transform.FindChild("CrowLowPoly");
		
		// When a "Crow" child exists, it and "CrowLowPoly" get the same phase; otherwise the
		// object's own Animation is used.
		if (normalPoly != null) {
			normalPoly.animation[ANIMATION_GLIDING].normalizedTime = delayAnim;
			lowPoly.animation[ANIMATION_GLIDING].normalizedTime = delayAnim;
		} else {
			animation[ANIMATION_GLIDING].normalizedTime = delayAnim;
		}
		
		
		Update();
	}
	
	private void ChangeAnimation(string newAnimation) {
		if (normalPoly != null) {
			normalPoly.animation.CrossFade(newAnimation, ANIMATION_TRANSITION_DURATION, PlayMode.StopAll);
			lowPoly.animation.CrossFade(newAnimation, ANIMATION_TRANSITION_DURATION, PlayMode.StopAll);
		} else {
			animation.CrossFade(newAnimation, ANIMATION_TRANSITION_DURATION, PlayMode.StopAll);
		}
	}

	private void Start () {
	
	}

	private void Update () {
		// speed / radius turns linear speed into radians per second: speed 20 on radius 100 adds
		// 0.2 rad each second.
		angle += speed * Time.deltaTime / radius;
		
		float x = radius * Mathf.Sin(angle);
		float z = radius * Mathf.Cos(angle);
		
		if (gliding) {
			height -= Time.deltaTime * decayVel;
			if (height < minHeight) {
				height = minHeight;
				gliding = false;
				ChangeAnimation(ANIMATION_FLYING);
			}
		} else {
			height += Time.deltaTime * riseVel;
			if (height > maxHeight) {
				height = maxHeight;
				gliding = true;
				ChangeAnimation(ANIMATION_GLIDING);
			}
		}
		
		transform.localPosition = new Vector3(x, height, z);
		transform.eulerAngles = new Vector3(0, Mathf.Atan2(z, -x) * RAD_TO_DEG, 0);
	}
}
