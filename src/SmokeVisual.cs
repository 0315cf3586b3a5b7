/*
 * Widens two trail renderers with the squared speed of this object's rigidbody, which is sampled
 * each physics step and applied each frame.
 */
using UnityEngine;

public class SmokeVisual : MonoBehaviour {

    public TrailRenderer sp_L1_trail;
    public TrailRenderer sp_R1_trail;

    private Rigidbody CoM;

    private float V2body;


    // Use this for initialization
    void Start () {
	    CoM = gameObject.rigidbody;
        sp_L1_trail.enabled = true;
        sp_R1_trail.enabled = true;
    }
	
    void FixedUpdate()
    {
        V2body = CoM.velocity.sqrMagnitude;
    }
       

    void randomGener()
    {



    }

	void Update () {
        // At speed 30, sqrMagnitude 900 gives width 0.09, and the end width varies randomly
        // between 0.009 and 0.27.
        float width = 0.0001f * V2body;
        sp_L1_trail.startWidth = width;
        sp_L1_trail.endWidth = width * Random.Range(0.1f, 3);

        sp_R1_trail.startWidth = width;
        sp_R1_trail.endWidth = width * Random.Range(0.1f, 3);

    }






}
