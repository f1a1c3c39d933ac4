/*
 * Runs a timer-driven state machine for a creature that sleeps, wakes when the player gets close,
 * turns to face the player, and bites or spits. Update counts down the shared delay, measures the
 * distance, and passes control to one handler per state. Each handler waits for delay to expire
 * before setting an animator trigger and the next delay. Health comes from the plugin update and
 * starts the dying sequence; bullet hits, animation events and collisions supply hurt reactions,
 * sounds, splashes, spit and bite damage.
 */
using UnityEngine;

public class Zeedog : Animal
{
    public Transform Head;
    public AudioSource audioSource;

    private static int WakeUp = Animator.StringToHash( "WakeUp" );
    private static int Sleep = Animator.StringToHash( "Sleep" );
    private static int Attack = Animator.StringToHash( "Attack" );
    private static int Spit = Animator.StringToHash( "Spit" );
    private static int Impact = Animator.StringToHash( "Impact" );

    private enum State
    {
        STOP,
        SLEEP,
        ATTACK,
        SPIT_ATTACK,
        PAUSE_AFTER_ATTACK,
        DOWN_DIE,
        DOWN_SLEEP,
        UP,
        DEAD,
        HURT,
        DYING
    }

    /// <summary>
    /// Waking below 17 and sleeping only above 20 gives a 3-unit band where the current state
    /// holds. For example, at a distance of 18 a sleeping creature stays asleep and an awake one
    /// stays awake.
    /// </summary>
    public float WAKEUP_DISTANCE = 17f;
    public float SLEEP_DISTANCE = 20f;
    public float ATTACK_SPIT_DISTANCE = 14f;
    public float ATTACK_DISTANCE = 9f;

    public float delayAfterWakeup = 6;
    public float delayAfterAttack = 4;
    public float delayAfterSleep = 3;

    public float delayBetweenSpit = 8;

    public float ImpactSpeed = 2f;
    public float ReleaseSpeed = 0.5f;

    public float rotationSpeed = 180f;

    private State state = State.SLEEP;

    private Transform enemy;

    private Transform IKTarget;
    private Animator animator;

    private float targetDist;

    private float delay;
    private const float ImpactDist = 1f;

    private int health = 1;

    private float lastSpitTime;

    private float targetSpeed;
    private float targetWeight;
    private float targetCurVeloc;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void Start()
    {
        if (health <= 0)
        {
            enabled = false;
            return;
        }

        if (ObjectInstance != null)
        {
            ObjectInstance.updateTransformEnabled = false;
        }

        // Starts the spit cooldown at load, so the first spit can come no sooner than
        // delayBetweenSpit seconds later.
        lastSpitTime = Time.time;
    }

    private void Update()
    {
        if (state == State.DEAD)
        {
            enabled = false;
            return;
        }

        if (Actor.Cutter == null)
            return;

        // Falling health takes priority over every state, but an animation already dying or dead
        // is not restarted.
        if (health <= 0 && state != State.DEAD && state != State.DYING)
        {
            animator.SetTrigger(Sleep);
            delay = 1.5f;
            state = State.DYING;
            return;
        }

        // The delay keeps counting down in every state, so it may be far below zero; each
        // transition writes a fresh value.
        delay -= Time.deltaTime;

        enemy = Actor.Cutter.transform;

        // While a hologram exists the distance is forced past every threshold, so the creature
        // goes back to sleep and ignores the player.
        if (CutterHologram.Instance)
            targetDist = 10000;
        else
            targetDist = Vector3.Distance(transform.position, enemy.position);

        switch (state)
        {
            case State.SLEEP:
                SleepState();
                break;
            case State.DYING:
                DyingState();
                break;
            case State.HURT:
                HurtState();
                break;
            case State.STOP:
                StopState();
                break;
            case State.ATTACK:
                AttackState();
                break;
            case State.SPIT_ATTACK:
                SpitAttackState();
                break;
        }
    }

    private void DyingState()
    {
        if (delay <= 0)
        {
            CapsuleCollider[] capsules = GetComponentsInChildren<CapsuleCollider>();

            // The loop stops one short, so the last collider returned keeps its collision.
            for (int i = 0; i < capsules.Length - 1; ++i)
            {
                capsules[i].enabled = false;
            }

            enabled = false;
            state = State.DEAD;
        }
    }

    private void HurtState()
    {
        if (delay <= 0)
        {
            state = State.STOP;
        }
    }

    private void SleepState()
    {
        if (health <= 0)
        {
            enabled = false;
            return;
        }

        if (targetDist < WAKEUP_DISTANCE)
        {
            animator.SetTrigger(WakeUp);
            delay = delayAfterWakeup;
            state = State.STOP;
        }
    }

    private void StopState()
    {
        Vector3 direction = Vector3.ProjectOnPlane(enemy.position - transform.position, Vector3.up).normalized;
        Quaternion desiredRotation = Quaternion.LookRotation(direction, Vector3.up);
        // Turns toward the player on the horizontal plane at rotationSpeed degrees per second,
        // even while waiting out a delay.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, desiredRotation, Time.deltaTime * rotationSpeed);

        if (delay <= 0)
        {
            // Checks are ordered: sleep, then bite, then spit. A spit is chosen only between 9 and
            // 14 units, when more than delayBetweenSpit seconds have passed since the last one.
            // For example, at 12 units with the last spit 10 seconds ago it spits.
            if (targetDist > SLEEP_DISTANCE)
            {
                animator.SetTrigger(Sleep);
                delay = delayAfterSleep;
                state = State.SLEEP;
            }
            else if (targetDist < ATTACK_DISTANCE)
            {
                animator.SetTrigger(Attack);
                delay = 1.8f;
                state = State.ATTACK;
            }
            else if (targetDist < ATTACK_SPIT_DISTANCE && Time.time - lastSpitTime > delayBetweenSpit)
            {
                animator.SetTrigger(Spit);
                delay = 1.0f;
                lastSpitTime = Time.time;
                state = State.SPIT_ATTACK;
            }
        }
    }

    private void AttackState()
    {
        // After the 1.8-second bite the creature waits delayAfterAttack seconds in STOP before
        // choosing again.
        if (delay < 0)
        {
            state = State.STOP;
            delay = delayAfterAttack;
        }
    }

    private void SpitAttackState()
    {
        if (delay < 0)
        {
            state = State.STOP;
            delay = delayAfterAttack;
        }
    }

    private void ImpulseIK(Vector3 targetPos, float time)
    {
    }

    private void OnAnimEvent(AnimationEvent param)
    {
        AudioClip clip = param.objectReferenceParameter as AudioClip;

        if (clip)
        {
            // Event int values 1 to 3 mark looping clips, and these restart only when the clip
            // changes; any other value plays the clip once.
            if (param.intParameter >= 1 && param.intParameter <= 3)
            {
                if (clip != audioSource.clip)
                {
                    audioSource.loop = true;
                    audioSource.clip = clip;
                    audioSource.Play();
                }
            }
            else
            {
                audioSource.loop = false;
                audioSource.clip = clip;
                audioSource.Play();
            }
        }
    }

    private void OnSplashAnimEvent()
    {
        float waterAltitude = OutcastBridge.GetWaterAltitude( transform.position );

        // A water altitude of exactly zero is treated as no water here, so no splash is spawned.
        if (waterAltitude != 0.0f)
        {
            Vector3 pos = Head.position;
            pos.y = waterAltitude;

            Instantiate(EffectManager.Instance.SplashMudPrefab, pos, Quaternion.identity);
        }
    }

    private void OnAnimSpitEvent(AnimationEvent param)
    {
        Vector3 position = Head.position + Head.up * 0.5f;
        // Fired half a unit along the head's up axis and aimed 2.8 units above the player's
        // origin.
        Vector3 direction = (enemy.position + 2.8f * Vector3.up - position).normalized;

        OutcastBridge.TentacleSpit( ref position, ref direction );
    }

    public override void OnCollideWithBullet(CollidingBullets bullet, ref RaycastHit hit)
    {
        // Hits are ignored once dying begins; otherwise a hit interrupts any state with a 1-second
        // HURT that returns to STOP.
        if (state != State.DEAD && state != State.DYING)
        {
            base.OnCollideWithBullet(bullet, ref hit);

            SoundManager.Instance.PlayAndDestroy(SoundManager.Instance.TentacleHit, Head.position, 1f);
            delay = 1f;
            animator.SetTrigger(Impact);
            state = State.HURT;
        }
    }

    public override void OnUpdateFromPlugin(ref OutcastBridge.cmdAnimalUpdate update)
    {
        // Health is set only here, so the death check in Update depends on these plugin updates.
        health = update.health;

        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Damage applies only during the ATTACK window. The player is pushed along the negative
        // head-up axis, and 15 damage goes through the bridge only when the player has a non-null
        // native actor pointer.
        if (collision.gameObject == Actor.Cutter.gameObject && state == State.ATTACK)
        {
            Actor.Cutter.CutterReactionToImpact(-Head.up);

            if (Actor.Cutter.pOActor != System.IntPtr.Zero)
            {
                OutcastBridge.AddDamages(Actor.Cutter.pOActor, 15);
            }

            Actor.Cutter.PlaySound(SoundManager.Instance.CutterHurt);
        }
    }
}
