/*
 * Physics wrapper for a guide shell: the public force is applied every physics step while it is
 * nonzero. The pushBackleForce setter briefly replaces that force with a strong push, then
 * switches to a steady downward pull.
 */
using System.Collections;
using UnityEngine;

public class NewbieGuideShell : MonoBehaviour
{
	public Vector3 force;

	private BoxCollider mCollider;

	private Rigidbody mRigidbody;

	private void Awake()
	{
		this.mCollider = base.gameObject.GetComponent<BoxCollider>();
		this.mRigidbody = base.GetComponent<Rigidbody>();
	}

	private void OnTriggerEnter(Collider other)
	{
	}

	private void FixedUpdate()
	{
		if (this.force != Vector3.zero)
		{
			this.mRigidbody.AddForce(this.force);
		}
	}

	private void PlaySplash()
	{
		Global.assets.splash.SetActive(true);
		// The splash is placed on the sea plane directly under the shell.
		Global.assets.splash.position = new Vector3(base.transform.position.x, Global.seaPlaneY, base.transform.position.z);
	}

	public void Reset()
	{
		this.colliderEnabled = false;
		this.velocity = Vector3.zero;
		this.force = Vector3.zero;
	}

	public Vector3 velocity
	{
		get
		{
			return this.mRigidbody.velocity;
		}
		set
		{
			this.mRigidbody.velocity = value;
		}
	}

	public Vector3 pushBackleForce
	{
		set
		{
			// Velocity is cut to 20 percent and the push is scaled by 15. For example, (1,0,0)
			// becomes (15,0,0) for 0.13 s, after which the force becomes (0,-9.81,0).
			this.velocity *= 0.2f;
			this.force = value * 15f;
			base.StartCoroutine(this.PushBackTimer());
		}
	}

	private IEnumerator PushBackTimer()
	{
		yield return new WaitForSeconds(0.13f);
		this.force = Vector3.down * 9.81f;
		yield break;
	}

	public bool colliderEnabled
	{
		get
		{
			return this.mCollider.enabled;
		}
		set
		{
			this.mCollider.enabled = value;
		}
	}
}
