/*
 * Moves a physics shell: while force is nonzero, each FixedUpdate adds it to the Rigidbody, keeps
 * a separate follower object on the shell's position and, when lookAtFactor is set, aims the
 * follower along the velocity scaled by that factor. Entering a trigger tagged Island raises the
 * AttackDefend event.
 */
using UnityEngine;
using System.Collections;

public class Shell : MonoBehaviour {
	
	public Vector3 force;
	
	private BoxCollider mCollider;
	private Rigidbody mRigidbody;
	private Autorotation mAutorotation;
	private Vector3 mLookAtFactor;
	private Transform mFollower;
	
	void Awake () {
		
		mCollider = gameObject.GetComponent<BoxCollider>();
		mRigidbody = GetComponent<Rigidbody>();
		mAutorotation = GetComponent<Autorotation>();
	}
	
	void OnTriggerEnter(Collider other) {
		if(other.CompareTag("Island")) {
			EventCenter.Invoke("AttackDefend", null);
		}
	}
	
	void FixedUpdate () {
		// A zero force also stops the follower from tracking.
		if (force != Vector3.zero) {
			mRigidbody.AddForce (force);
			follower.position = transform.position;
			if (mLookAtFactor != Vector3.zero) {
				follower.LookAt (transform.position + Vector3.Scale (mRigidbody.velocity, mLookAtFactor));
			}
			if (transform.position.y <= Global.seaPlaneY) {

			}
		}
	}
	
	void PlaySplash () {

		Global.assets.splash.SetActive(true);
		Global.assets.splash.position = new Vector3(transform.position.x, Global.seaPlaneY, transform.position.z);
	}
	
	public void Reset () {
        if (mFollower != null) {
			Destroy(mFollower.gameObject);
		}
		mLookAtFactor = Vector3.zero;
		colliderEnabled = false;
		velocity = Vector3.zero;
		eulerAnglesVelocity = Vector3.zero;
		force = Vector3.zero;
	}
	
	public Vector3 lookAtFactor {
		set {
			if (mLookAtFactor == value) {
				return;
			}
			mLookAtFactor = value;
			// Aims at once instead of waiting for the next physics step.
			follower.LookAt(transform.position + Vector3.Scale(mRigidbody.velocity, mLookAtFactor));
		}
	}
	
	public Transform follower {
		get {
			// Created on first use as a root object; Reset destroys it, and the next access makes
			// a new one.
			if (mFollower == null) {
				GameObject shellFollower = new GameObject ("ShellFollower");
				mFollower = shellFollower.transform;
			}
			return mFollower;
		}
	}
	
	public Vector3 velocity {
		get {
			return mRigidbody.velocity;
		}
		set {
			mRigidbody.velocity = value;
		}
	}

	public Vector3 pushBackleForce {
		set {
			// Cuts speed to 20% and pushes with 15 times the value for 0.13 s, after which
			// PushBackTimer replaces the force with a constant downward 9.81.
			velocity *= 0.2f;
			force = value * 15;
			StartCoroutine(PushBackTimer());
		}
	}

	IEnumerator PushBackTimer() {
		yield return new WaitForSeconds(0.13f);
		force = Vector3.down * 9.81f;
	}
	
	public Vector3 eulerAnglesVelocity {
		get {
			return mAutorotation.eulerAnglesVelocity;
		}
		set {
			mAutorotation.eulerAnglesVelocity = value;
		}
	}
	
	public bool colliderEnabled {
		get {
			return mCollider.enabled;
		}
		set {
			mCollider.enabled = value;
		}
	}
}
