/*
 * A launched ball confined to horizontal or vertical motion. Shoot runs Init and applies an
 * impulse. FixedUpdate then snaps velocity to its dominant axis, keeping its speed, and turns the
 * skin to face motion. Update ends the ball after MaxLife seconds, when it stalls below MinSpeed
 * after a 1 s grace, or after MaxTouches collisions. Ending means deactivating it and spawning an
 * effect. Trigger contacts break any Wreckable found in the collider's parents.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Melnelin
{
	public class Wrecking : MonoBehaviour
	{
		[SerializeField]
		private float Speed = 5f;
		[SerializeField]
		private float MaxLife = 10f;
		[SerializeField]
		private int MaxTouches = 10;
		[SerializeField]
		private float MinSpeed = 0.1f;


		[SerializeField]
		private GameObject CrashPrefab;
		[SerializeField]
		private GameObject BallDestroyedPrefab;
		[SerializeField]
		private GameObject BumpPrefab;
		[SerializeField]
		private GameObject Skin;

		public Vector2 StartDirection;

		Rigidbody2D _rigidBody;

		bool _shot = false;
		float _shotTime;

		int _touches = 0;

		/// <summary>
		/// Collisions between the ball's collider and each Wreckable collider in the same Location
		/// are ignored, so those objects do not bounce the ball or count as touches.
		/// </summary>
		void Init()
        {
			this._rigidBody = GetComponent<Rigidbody2D>();
			Collider2D collider = GetComponent<Collider2D>();

			Location location = GetComponentInParent<Location>();
			var wreckables = location.GetComponentsInChildren<Wreckable>();
			foreach(Wreckable wreckable in wreckables)
			{
				Physics2D.IgnoreCollision(wreckable.GetComponent<Collider2D>(), collider);
			}
		}

		private void FixedUpdate()
		{
			if (this._rigidBody != null)
			{
				// The speed is kept and moved onto the dominant axis: (3, -4) has magnitude 5 and
				// |y| wins, giving (0, -5). Ties go to y.
				float curr = _rigidBody.velocity.magnitude;
				if (Mathf.Abs(_rigidBody.velocity.x) > Mathf.Abs(_rigidBody.velocity.y))
                {
					_rigidBody.velocity = Mathf.Sign(_rigidBody.velocity.x)*Vector2.right*curr;
				}
				else
                {
					_rigidBody.velocity = Mathf.Sign(_rigidBody.velocity.y)*Vector2.up*curr;
				}

				// Below 0.1 the direction is too small to give a steady angle, so the skin keeps
				// its last rotation.
				if (_rigidBody.velocity.magnitude > 0.1f)
				{
					var rot = Utils.Vector2Angle(_rigidBody.velocity);
					Skin.transform.eulerAngles = -Vector3.forward * rot;
				}
			}
		}

		public void Shoot()
		{
			this.Init();
			this._rigidBody.AddForce(this.StartDirection * Speed, ForceMode2D.Impulse);
			this._shot = true;
			this._shotTime = Time.time;
		}

		/// <summary>
		/// Hides the ball and leaves an effect for 3 s; the ball object itself is not destroyed
		/// here. Destroy(crash, 3) calls Unity's two-argument overload, not this method.
		/// </summary>
		public void Destroy()
        {
			this.gameObject.SetActive(false);

			var crash = Utils.duplicate(BallDestroyedPrefab, Game.CurrentRoom.transform, false);
			crash.transform.position = this.transform.position;
			Destroy(crash, 3);
		}

        private void Update()
        {
			if (_shot)
            {
				// Checks run in order: lifetime, then stall, then touch count. Each ends the ball
				// and stops further checks that frame.
				if(Time.time - _shotTime > MaxLife)
                {
					Debug.Log("Ball time elapsed! " + (Time.time - _shotTime));
					Destroy();
					return;
				}
				
				// The first second is skipped so the speed check does not end the ball before the
				// impulse has taken effect.
				if(Time.time - _shotTime > 1f)
                {
					if(this._rigidBody.velocity.magnitude < MinSpeed)
                    {
						Debug.Log("Ball stopped! " + this._rigidBody.velocity.magnitude);
						Destroy();
						return;
					}
                }
                if (_touches >= MaxTouches)
                {
					Debug.Log("Ball touches! " + _touches);
					Destroy();
					return;
				}
			}
        }
        private void ShowBump(Vector2 position)
        {
			var bump = Utils.duplicate(BumpPrefab, Game.CurrentRoom.transform, false);
			bump.transform.position = position;
			Destroy(bump, 3);
		}

        private void OnCollisionEnter2D(Collision2D col)
        {
			// Only bounces after Shoot count; the bump effect appears at the first contact point.
			if (_shot)
            {
				Game.Audio.PlaySound("scenes/Junkyard/ball_bounce");
				this._touches++;
				ShowBump(col.contacts[0].point);
			}
		}

        private void OnTriggerEnter2D(Collider2D collider)
		{
			var wreckable = collider.GetComponentInParent<Wreckable>();
			if(wreckable)
            {
				wreckable.Hit();
				var crash = Utils.duplicate(CrashPrefab, Game.CurrentRoom.transform, false);
				// The crash position is read after Hit; the object's destruction is deferred, so
				// its transform is still valid.
				crash.transform.position = wreckable.transform.position;
				Destroy(crash, 3);
			}
		}
	}
}
