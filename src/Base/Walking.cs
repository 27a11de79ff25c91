/*
 * Drives the controlled player object's movement every frame. It reads stick input, scales the
 * walk speed by slow-walk, charging, space-float and tube modifiers, and applies boosts from
 * fast-walk zones and a stamina-based run multiplier. Velocity and animation name are written to
 * the rigidbody and the controllable only while this object is controlled and the player is in
 * WALK state. Stamina drains while running under a charging limit and refills when Run is
 * released. Holding Run too long under a stamina limit triggers a one-shot huff with sound and
 * particles. Walk-track particles are played or paused to match movement on grid floors.
 */
using UnityEngine;
using NaughtyAttributes;
using System.Collections.Generic;

namespace Melnelin
{
    public class Walking : MonoBehaviour
    {
        [SerializeField]
        private GameObject HuffParticlesPrefab;

        public float m_WalkSpeed = 4f;
        public ParticleSystem m_WalkTracks;

        Rigidbody2D m_RigidBody;
        IControllable controllable;
        CircleCollider2D walkCollider;

        /// <summary>
        /// Fixed buffer of 50 slots reused by every collision query, so the fast-walk lookup
        /// allocates nothing per frame.
        /// </summary>
        UtilCollision.Record<FastWalk>[] _fastwalkHitCache = new UtilCollision.Record<FastWalk>[50];

        /// <summary>
        /// Seconds of continuous actual running; reset to zero on any frame without running.
        /// </summary>
        float _runTimer = 0;
        /// <summary>
        /// Seconds Run has been held while moving above the deadzone, counted whether or not
        /// running was allowed.
        /// </summary>
        float _holdRunTimer;
        /// <summary>
        /// Huff flag from the previous frame, compared with the current one so the huff effect
        /// fires only on its first frame.
        /// </summary>
        bool _staminaHuff = false;

        readonly string TokenWalkSlow = "walkSlow";
        /// <summary>
        /// Only half of this value (2.5 s) is used, as the threshold for the stamina drop to 75.
        /// </summary>
        readonly float MaxRunDuration = 5f;
        readonly float StaminaHuffSpeed = 0.5f;

        void Awake()
        {
            m_RigidBody = GetComponent<Rigidbody2D>();
            controllable = GetComponentInParent<IControllable>();
            walkCollider = GetComponent<CircleCollider2D>();
        }

        // Update is called once per frame
        void Update()
        {
            bool movementSfx = false;
            float speed = m_WalkSpeed;
            bool slowWalk = Game.State.HasToken(TokenWalkSlow);

            // Tube dresses double the speed, block running, mute movement volume and exclude the
            // player from space floating.
            bool inTube = Game.Player.GetDressName()=="dreamspace" || Game.Player.GetDressName()=="datavix";

            if (slowWalk)
            {
                // Modifiers multiply together: with m_WalkSpeed 4, slow walk and charging give 4 *
                // 0.9 * 0.7 = 2.52.
                speed *= 0.9f;
            }

            if (Game.Player.StaminaLimitCharging)
            {
                speed *= 0.7f;
            }

            // Floating needs a space room and no floor under the player; it cuts speed to a tenth
            // and uses the float animation.
            bool spaceFloat = Game.CurrentRoom.Space && Game.Player.CurrentFloor == null && !inTube;

            Vector2 vel = Vector2.zero;
            string anim = "idle";
            float volume = 0;

            bool running = false;

            if (spaceFloat)
            {
                speed *= 0.1f;
                anim = "float";
            }

            if (inTube)
            {
                speed *= 2f;
            }

            bool staminaHuff = false;
            float runDeadzone = 0.1f;

            if (Game.Player.ControlsMovementEnabled
            && Game.Player.Controlled == this.gameObject
            && Game.Player.CurrentState == Player.State.WALK)
            {
                // With a stamina limit and no charge in progress, holding Run beyond 4 s turns the
                // huff on. Past 5 s the timer is reset to 0 while the huff stays set for that
                // frame, so a continuous hold huffs again about every 5 s.
                if (Game.Player.StaminaLimit && !Game.Player.StaminaLimitCharging)
                {
                    float maxDuration = 4f;
                    float addedDuration = 1f;
                    if (_holdRunTimer > maxDuration)
                    {
                        staminaHuff = true;
                    }

                    if(_holdRunTimer > maxDuration + addedDuration)
                    {
                        _holdRunTimer = 0;
                    }
                }

                vel = GameInput.GetMovement();
                


                // This threshold (0.05) is below the run deadzone (0.1), so a slight tilt turns
                // the player without moving them.
                if (vel.magnitude > 0.05f)
                {
                    
                    float curRot = Game.Player.RotationPivot.eulerAngles.z;

                    // Atan2 gives the angle from the x axis; subtracting 90 makes the pivot's
                    // local up axis point along the input.
                    float targetRot = (Mathf.Atan2(vel.y, vel.x) * Mathf.Rad2Deg) - 90;

                    // Turn rate grows with input strength: 360 * (0.5 + magnitude) degrees per
                    // second, so full input turns 540°/s.
                    curRot = Mathf.MoveTowardsAngle(curRot, targetRot, Time.deltaTime * 360f * (0.5f + vel.magnitude));
                    
                    Game.Player.RotationPivot.eulerAngles = new Vector3(0, 0, curRot);
                }

                if (vel.magnitude > runDeadzone)
                {
                    // Input is clamped to unit length, and volume maps magnitude 0..1 onto 0.5..1
                    // before speed is applied.
                    if (vel.magnitude > 1f) vel.Normalize();
                    volume = Mathf.Lerp(0.5f, 1f, vel.magnitude);
                    vel *= speed;

                    FastWalk fastwalk = UtilCollision.GetFirstColliding<FastWalk>(this.walkCollider, this._fastwalkHitCache);
                    if (fastwalk != null)
                    {
                        // Each axis is multiplied by the zone's boost, so a zero component blocks
                        // movement on that axis.
                        vel.x *= fastwalk.BoostDirections.x;
                        vel.y *= fastwalk.BoostDirections.y;

                        fastwalk.SetRunDirection(vel);
                    }

                    bool canRun = !inTube && !slowWalk && !staminaHuff && Game.Player.Stamina > 0;
                    if (GameInput.GetButton("Run") && canRun)
                    {
                        running = true;

                        // The run multiplier is stamina / 50. At 100 stamina speed doubles, at 50
                        // it matches walking, and below 50 running is slower than walking.
                        float multiplier = Mathf.Lerp(0f, 2f, Game.Player.Stamina / 100f);
                        vel *= multiplier;
                        volume *= multiplier;
                    }

                    bool noFloat = true;

                    if (!spaceFloat && noFloat)
                    {
                        if (noFloat)
                        {
                            movementSfx = true;
                            anim = "walk";
                            if (running)
                            {

                                anim = "run";
                            }
                        }
                        else
                        {
                            vel = Vector2.zero;
                        }

                    }
                }
                else
                {
                    vel = Vector2.zero;
                }

                if (Game.Camera)
                {
                    // The camera receives the final velocity, including zero when input is under
                    // the deadzone.
                    Game.Camera.movementVelocity = vel;
                }
            }

            if (running)
            {
                _runTimer += Time.deltaTime;
                // Drain (25 per second toward 0) applies only while a stamina charge is in
                // progress.
                if(Game.Player.StaminaLimitCharging && Game.Player.Stamina < 100)
                {
                    Game.Player.Stamina = Mathf.MoveTowards(Game.Player.Stamina, 0, Time.deltaTime * 25f);
                }
            }
            else
            {
                _runTimer = 0;
                // Refill is 30 per second, and only while Run is released, so holding Run without
                // running does not recover stamina.
                if(Game.Player.Stamina < 100 && !GameInput.GetButton("Run")) Game.Player.Stamina = Mathf.MoveTowards(Game.Player.Stamina, 100, Time.deltaTime * 30f);
            }

            // Outside player control vel stays zero here, so the hold timer resets.
            if (GameInput.GetButton("Run") && vel.magnitude > runDeadzone)
            {
                _holdRunTimer += Time.deltaTime;
            }
            else
            {
                _holdRunTimer = 0;
            }

            // After 2.5 s of running during a charge with stamina at exactly 100, stamina drops to
            // 75 so the drain has room to act.
            if(Game.Player.StaminaLimitCharging && _runTimer > MaxRunDuration*0.5f && Game.Player.Stamina == 100)
            {
                Game.Player.Stamina = 75;
            }

            if (spaceFloat | inTube)
            {
                volume = 0;
            }

            // Fires once on the huff's rising edge. Pitch is 0 for He, 1 for She and 0.5 for any
            // other pronoun setting.
            if (!_staminaHuff && staminaHuff)
            {
                float whistlePitch = 0.5f;
                switch (Game.Settings.Pronoun)
                {
                    case Settings.PronounEnum.He: whistlePitch = 0; break;
                    case Settings.PronounEnum.She: whistlePitch = 1; break;
                }
                Game.Audio.PlaySound("player/huffpuff", new Dictionary<string, float> { { "Pitch", whistlePitch } });
                // The particle clone is parented to this object and removed after 2 seconds.
                Destroy(Utils.duplicate(HuffParticlesPrefab, this.transform, true), 2f);
            }
            

            _staminaHuff = staminaHuff;

            // Outside WALK state or when another object is controlled, the rigidbody velocity is
            // left untouched. When only movement controls are off, vel is zero and the body is
            // stopped.
            if (Game.Player.Controlled == this.gameObject && Game.Player.CurrentState == Player.State.WALK)
            {
                controllable.AnimationName = anim;
                m_RigidBody.velocity = vel;
            }


            bool showTracks = movementSfx && Game.Player.CurrentFloor == null && !Game.CurrentRoom.Space && Game.CurrentRoom.Grid;

            // The particles are touched only when their paused state disagrees with showTracks:
            // paused but needed means Play, running but unwanted means Pause.
            if (m_WalkTracks.isPaused == showTracks)
            {
                if (showTracks)
                {
                    m_WalkTracks.Play();
                }
                else
                {
                    m_WalkTracks.Pause();
                }
            }
        }
    }
}
