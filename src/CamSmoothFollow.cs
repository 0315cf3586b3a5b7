/*
 * Places and aims a chase camera behind a rigidbody's transform on each physics step. The heading
 * comes from the target's rotation or from its smoothed horizontal velocity. Yaw and height are
 * lerped toward it, and the camera is set distance behind the target. It then looks above the
 * target by a smoothed G offset plus gyroAngle. reset seeds the stored state once, bypass skips
 * the step, and isFixedToPos only aims the camera.
 */
using UnityEngine;

public class CamSmoothFollow : MonoBehaviour
{
	public float surfaceMult=1.0f;
	public float airBrakeMult=1.0f;
	public Rigidbody targetRigid;
	private Transform target;
	
	public float distance = 10f;
	public float height = 5f;
	public float heightDefault=5f;
	public float heightDamping = 2f;
	public float rotationDamping = 3f;

	public float airBrakeDistOffset=0.0f;

	public bool followVelocity=true;
	public float velocityDamping=5f;
	public Vector3 angleOffset = Vector3.zero;
	public Vector3 angleOffsetDefault = Vector3.zero;
	public Vector3 gyroAngle = Vector3.zero;

	[HideInInspector]
	public bool reset = true;

	public float G;
	private float lerpG;
	public float targetHeightRatio;

	public bool isFixedToPos;
	private Vector3 lastPos = Vector3.zero;
	private Vector3 currentVelocity = Vector3.zero;
	private Vector3 wantedRotationAngle = Vector3.zero;
	public bool bypass;

	[HideInInspector]
	public float velocity;
	[HideInInspector]
	public float alpha;

	public bool noShake=true;

	void FixedPosition()
	{
		Vector3 lookVector= target.position - transform.position;
		// Turns 8% of the remaining angle toward the target per call.
		transform.rotation= Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(lookVector), 0.08f);
    }

	void Start(){
		target = targetRigid.transform;
	}
	
	private Transform localTransform;
	void FixedUpdate()
	{
		if (bypass) 
			return;
		target =targetRigid.transform;
	 	
		localTransform = transform;
        float altitude = 0;
		float clampedAlt = Mathf.Clamp(altitude * 2f, 0f, 3f);
		if (!target) 
			return;

		// Calculate the current rotation angles
		if (reset) {
			lastPos=target.position;
			wantedRotationAngle = target.eulerAngles + angleOffset;
			// A nonzero seed gives LookRotation a direction before the target first passes the
			// speed threshold.
			currentVelocity = target.forward*2;
			reset=false;
		}

		if (isFixedToPos) {
			localTransform.LookAt(target.position);
			return;
		}

		if(noShake)
		{
			airBrakeDistOffset=0f;
			airBrakeMult=1f;
		}
		else 
		{
			airBrakeDistOffset = Mathf.Lerp(airBrakeDistOffset, clampedAlt,0.025f);
			airBrakeMult = 1f + altitude*1f;
		}



		// Moving 0.5 units in a 0.02 s step gives 25, which is over the threshold of 10, so the
		// heading moves 5 × 0.02 = 10% toward it; slower targets keep the old heading.
		Vector3 velVector=(target.position-lastPos)/Time.deltaTime;
		velVector.y=0;

		alpha = 0;
		if(velVector.magnitude>10f)
			currentVelocity=Vector3.Lerp(currentVelocity,velVector,velocityDamping*Time.deltaTime);
	

		lastPos = target.position;
		if(!followVelocity)
		wantedRotationAngle = target.eulerAngles + angleOffset;
		else
		wantedRotationAngle = Quaternion.LookRotation(currentVelocity).eulerAngles + angleOffset;

		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target

		float wantedHeight = target.position.y + height- 0.2f*clampedAlt;

		Vector3 currentRotation=localTransform.eulerAngles;
		currentRotation.x = 0;

		float currentHeight = localTransform.position.y;
 		//LERPING
		currentRotation.y = Mathf.LerpAngle(currentRotation.y, wantedRotationAngle.y, rotationDamping * Time.deltaTime);
		
		currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping * Time.deltaTime);
		
		Quaternion lookRotation= Quaternion.Euler(currentRotation);
		localTransform.position = target.position;
		// With distance 10 and no offset, the camera sits 10 units behind the target along the
		// lerped yaw.
		localTransform.position -= lookRotation* Vector3.forward * (distance-airBrakeDistOffset);
		
		// Set the height of the camera
		Vector3 position= localTransform.position;
		// Height is then overwritten with its own lerp, so vertical and horizontal motion smooth
		// separately.
		position.y = currentHeight;
		localTransform.position = position;


		// lerpG moves 5% toward G per step; with height 5, targetHeightRatio 0.5 and lerpG 10, the
		// aim point is 5 × (0.5 − 0.2) = 1.5 units above the target.
		lerpG=Mathf.Lerp(lerpG,G,0.05f);
		// Always look at the target
		localTransform.LookAt (target.position+Vector3.up*height*(targetHeightRatio-0.02f*lerpG));
		localTransform.rotation = Quaternion.Euler(gyroAngle+localTransform.rotation.eulerAngles);


		Vector3 shake=Vector3.zero;
		if (!noShake)
		{
			shake.x = Mathf.Lerp(shake.x, 0.0002f * Random.Range(-velocity, velocity), 0.8f);
			shake.y = Mathf.Lerp(shake.y, surfaceMult * 0.0001f * Random.Range(-velocity, velocity), 0.8f);
			shake.z = Mathf.Lerp(shake.z, 0.0002f * Random.Range(-velocity, velocity), 0.8f);

		}
		transform.position=localTransform.position+airBrakeMult*shake;

		transform.rotation=localTransform.rotation;

	}
}
