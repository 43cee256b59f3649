/*
 * Drives the player character of a side-scrolling runner. The input methods (jump, glide, hit and
 * the charging callbacks) pick a PlayerState, and the per-state enter, exit and update handlers
 * apply velocities, animator parameters, sounds and particle effects. FixedUpdate samples ground
 * contact before handing over to the state machine base class. On most physics steps the running
 * speed is rebuilt from a damped ground slope plus a decaying bunny-hop bonus, and
 * getTargetSpeedXCapped keeps forward speed from being pulled down. Contacts reported by body
 * parts are routed to obstacle, enemy, acid and collectable handlers, which hurt enemies, collect
 * items or switch to LostLife and report to the LevelController. Landings feed a combo counter
 * that pays a bonus on super ground, and Start must run before the physics callbacks because it
 * fills the animator, the static layer indices, the animator hashes and the score GUI they use.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;
using SBS;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Common;

/// <summary>
/// The static instance points at the character whose Start ran most recently and is cleared again
/// by OnLevelWasLoaded.
/// </summary>
public class CharacterBehaviour : StateMachineBehaviourEx {

    public static CharacterBehaviour instance;

    /// <summary>
    /// BackflipKick is the airborne backflip. BackflipKickGrounded, SwordSwing and HairAttack form
    /// the grounded chain picked by attackCombo 0, 1 and 2. AirKick is the kick that glide() starts
    /// while the character is off the ground.
    /// </summary>
    public enum AttackType { BackflipKick, BackflipKickGrounded, AirKick, SwordSwing, HairAttack }

	[HideInInspector]
	public NinjaScoreGUI ninjaScoreGUI;
	/// <summary>
	/// Jumping, Running, Attacking and Gliding are the states in which collisions with obstacles,
	/// enemies and collectables are processed. Idle, LostLife and Dead skip speed updates and most
	/// input.
	/// </summary>
	public enum PlayerState {Loading, Idle, Running, Gliding, Jumping, Attacking, LostLife, Dead	}
	public PlayerState currentStateMirror;
    public AttackType currentAttackMirror;
    /// <summary>
    /// The attack now in progress, read by Attacking_FixedUpdate to decide when the attack ends.
    /// Attacking_EnterState sets it from backflipKickInAir and attackCombo, while glide() sets
    /// AirKick directly. If attackCombo is outside 0 to 2 on a grounded entry, it keeps its
    /// previous value.
    /// </summary>
    public AttackType currentAttackType;

	/// <summary>
	/// Passed to pushBackwards, which pushes left by the full value and up by half of it; for
	/// example 5000 gives the force (-5000, 2500).
	/// </summary>
	public float pushedByEnemyForce = 5000;
	/// <summary>
	/// Only the standstill check in checkIfIsStuck uses this value; obstacle and acid contacts call
	/// pushBackwards with no force argument.
	/// </summary>
	public float pushedByObstacleForce = 5000;

	/// <summary>
	/// jump() ignores input once the transform's world y is above this value.
	/// </summary>
	public float maxHeightForJump = 20f;

	/// <summary>
	/// With fast run off, runSpeed is the flat-ground target and maxRunSpeed is the target on a
	/// 45-degree downhill. targetRunSpeed is recomputed by handleSpeedChanges and is the lowest
	/// horizontal velocity that getTargetSpeedXCapped allows.
	/// </summary>
	public float maxRunSpeed = 20;
	public float runSpeed = 15;
    float targetRunSpeed = 15;
    public float minRunSpeed = 10;

	/// <summary>
	/// The material helpers swap normalMat and glidingMat onto every collider in bodyColliders.
	/// setPlayerInPassiveState disables the same colliders.
	/// </summary>
	public PhysicsMaterial2D normalMat;
	public PhysicsMaterial2D glidingMat;
    public Collider2D[] bodyColliders;

    public GameObject fastJumpEffectGameObject;
	public ParticleSystem jumpEffectPS;
    public GameObject jumpEffectPSGameObject;
	public ParticleSystem runEffectPS;
	public ParticleSystem glideEffectPS;

    public Powerup activePowerup;

    float centerOfCameraPX;

	[HideInInspector]
	public Animator anim;

	[Range(0f,10f)]
	public float runSpeedCatchTargetValue;

	float dampToTargetTimeElapsed;

	public bool infiniteLives;

	[HideInInspector]
	public bool grounded;

	public GroundCheck groundCheckLeft;
	public GroundCheck groundCheckCenter;
    public GroundCheck groundCheckRight;

	/// <summary>
	/// Gives isInLandingRange, which lets jump() buffer a jump at the jump limit and lets a held
	/// jump relaunch on landing.
	/// </summary>
	public GroundCheck groundLandingCheck;

	/// <summary>
	/// whatIsGround, or superGroundLayerMask while the level is boosting, decides grounded and is
	/// used by the slope raycasts. whatIsSimpleGround is used only to detect combos.
	/// </summary>
	public LayerMask whatIsGround;
    public LayerMask whatIsSimpleGround;

    /// <summary>
    /// jumpCount counts jumps since the last landing; jump() refuses once it reaches maxJumps.
    /// </summary>
    public int maxJumps = 2;

    /// <summary>
    /// jumpingGroundedTimer is the grace period after a jump during which a landing is not
    /// accepted. runningTimer is the time since the last run start or first jump, used for the
    /// bunny-hop window. lastTimePushedBack limits pushBackwards to one push per second.
    /// </summary>
    float jumpingGroundedTimer;
    float runningTimer;
    float lastTimePushedBack;

	public int jumpCount;

	/// <summary>
	/// Seconds since the last Jumping entry, compared with the first and second hold times.
	/// </summary>
	public float jumpingTimer;

    /// <summary>
    /// Mirrors the jump input as reported to chargingJumpChanged, and holdingGlideCharging does the
    /// same for chargingGlideChanged. hasReleasedSecondHold ends the second-jump hold boost for the
    /// rest of that jump.
    /// </summary>
    public bool holdingJumpCharging;
	[HideInInspector]
	public bool holdingGlideCharging;

	[HideInInspector]
	public bool hasReleasedSecondHold;

    public float airKickFallSpeed = -30;


    /// <summary>
    /// A shield lets collisions with obstacles carrying the matching tag, or with the acid layer,
    /// be ignored. damageShieldOn makes enemy contact hurt the enemy as if the character were
    /// attacking.
    /// </summary>
    public bool fireShieldOn;
    public bool acidShieldOn;
    public bool lightningShieldOn;
    public bool damageShieldOn;

    public bool iceAuraOn;
    public float iceAuraRadius = 20;
    public bool infJumpsOn;

    /// <summary>
    /// With fastRunOn, handleSpeedChanges uses fastRunSpeed on flat ground and interpolates toward
    /// fastRunSpeedMax on a 45-degree downhill.
    /// </summary>
    public bool fastRunOn;
	public float fastRunSpeed = 25;
	public float fastRunSpeedMax = 30;
	public float fastRunSpeedMin = 20;

	/// <summary>
	/// While throwingStarsOn, each Attacking entry spawns one star per element of starVelocities,
	/// using that element as the star's velocity.
	/// </summary>
	public bool throwingStarsOn;
    public GameObject throwingStarPrefab;
	public Vector2[] starVelocities;


    /// <summary>
    /// Radius of the circle searched on each Update while itemMagnetOn.
    /// </summary>
    public bool itemMagnetOn;
    public float itemMagnetRadius = 10;
    public Vector3 itemMagnetVelocity = Vector3.zero;
    public float itemMagnetSmoothTime = 0.4f;
    


    /// <summary>
    /// The isActive flag of each ability gates one move: glide, the three attacks, the double jump,
    /// the two hold boosts, the quick jump and the ninja bonus.
    /// </summary>
    [HideInInspector]
    public Ability abilityGlide;
    [HideInInspector]
    public Ability abilityAttackBackflipKick;
    [HideInInspector]
    public Ability abilitySingleJumpHold;
    [HideInInspector]
    public Ability abilityAttackSword;
    [HideInInspector]
    public Ability abilityDoubleJump;
    [HideInInspector]
    public Ability abilityAttackHairWhip;
    [HideInInspector]
    public Ability abilityDoubleJumpHold;
    [HideInInspector]
    public Ability abilityJumpAttack;
    [HideInInspector]
    public Ability abilityQuickJump;
    [HideInInspector]
    public Ability abilityNinjaBonus;

    /// <summary>
    /// Time that must pass in Jumping before the first-jump hold boost can begin.
    /// </summary>
    [Range(0, 1)]
    public float minTimeInJumpStateToHold;

    /// <summary>
    /// SetVelocity overwrites vertical velocity with the jump force. AddVelocity calls AddForce
    /// once with the jump force times the cart multiplier.
    /// </summary>
    public enum JumpMode { SetVelocity, AddVelocity }
    public JumpMode firstJumpMode;

    /// <summary>
    /// During the first firstJumpHoldTime seconds of a jump, holding the button adds
    /// firstJumpPowerPerTimestep to vertical velocity on each physics step.
    /// </summary>
    [Range(0, 3)]
    public float firstJumpHoldTime;
    public float firstJumpCartMultiplier = 500;

    [Range(0, 10)]
    public float firstJumpPowerPerTimestep;
    public float firstJumpForce = 15000;

    public JumpMode secondJumpMode;

    [Range(0, 3)]
    public float secondJumpHoldTime;
    public float secondJumpCartMultiplier = 500;

    [Range(0, 10)]
    public float secondJumpPowerPerTimestep;
    public float secondJumpForce = 15000;

    /// <summary>
    /// A second jump within quickJumpTimePermitted seconds of the first counts as a quick double
    /// jump and sets vertical velocity to quickJumpVelocityAmount.
    /// </summary>
    [Range(0, 1)]
    public float quickJumpTimePermitted;
    public float quickJumpVelocityAmount;

    /// <summary>
    /// Bunny-hop bonus added to targetRunSpeed. Each first jump adds bunnyJumpVelocityIncrease, up
    /// to bunnyJumpMaxSpeedIncrease. The bonus drains at decreaseBunnySpeedScalar per second,
    /// except during a first jump or within timeForBunnyJump seconds of starting to run.
    /// </summary>
    [Range(0, 1)]
    public float timeForBunnyJump;

    [Range(0, 1)]
    public float bunnyJumpVelocityIncrease;

    [Range(0, 10)]
    public float bunnyJumpMaxSpeedIncrease;
    float bunnyJumpSpeed;

    [Range(0, 5)]
    public float decreaseBunnySpeedScalar;

    /// <summary>
    /// When false, a quick double jump marks the second hold as already released, so no hold boost
    /// follows it.
    /// </summary>
    public bool canHoldAfterQuickDoubleJump;

    public GameObject quickDoubleJumpEffect;

    /// <summary>
    /// Time.timeSinceLevelLoad at the most recent first jump, used as the start of the quick double
    /// jump window.
    /// </summary>
    [HideInInspector]
    public float quickJumpTimeElapsed;

	/// <summary>
	/// The anti-cheat ObscuredInt type keeps these counters encoded in memory. A ninja bonus pays
	/// combo times bonusBaseAmount.
	/// </summary>
	ObscuredInt bonusBaseAmount = 7;
	public ObscuredInt bonusCoinBaseAmount = 5;

    public ObscuredInt combo;
    public ObscuredInt ninjaBonusTotal;
    public ObscuredInt timeBonusTotal;

    /// <summary>
    /// Compared with collider tags on obstacles when the matching shield flag is on.
    /// </summary>
    public string TAG_FIRE = "Fire";
	public string TAG_LIGHTNING = "Lightning";
	public string TAG_ACID = "Acid";
	public string TAG_HOLE = "Hole";


	/// <summary>
	/// Layer indices resolved by name in Start and shared statically. Until Start has run they hold
	/// 0, which is itself a valid layer index.
	/// </summary>
	public static int ObstacleLayer;
	public static int CollectableFloatingLayer;
	public static int CollectableRigidLayer;
	public static int AcidLayer;
	public static int EnemyLayer ;
	public static int CheckpointLayer;
	public static int CharacterLayer;
	public static int SprintCharacterLayer;
	
	public LevelController levelController;

    [HideInInspector]
    public int JumpAttackState;

    /// <summary>
    /// Lets rigid collectables be taken by collision outside the active states, and even while dead
    /// or losing a life.
    /// </summary>
    [HideInInspector]
	public bool isAbleToTakeCollectablesEvenIfIdle;

    [HideInInspector]
    public AnimatorStateInfo currentBaseState;

    /// <summary>
    /// Lags the Attacking state. It is set on entry and cleared by disableIsAttacking 0.2 s after
    /// an attack ends, but only if no new attack has begun by then. Enemy contact checks this flag,
    /// so enemies can still be hit for that short tail.
    /// </summary>
    bool isAttacking;

    /// <summary>
    /// Follow-up attack pressed during a chain step, consumed by kickAttackAlmostDone and the two
    /// animation-end handlers.
    /// </summary>
    bool hasClickedAttackWhileKicking;

    LayerMask maskToUse;

    bool isInLandingRange;

    public LayerMask superGroundLayerMask;

    [HideInInspector]
    public int superGroundLayer;

    /// <summary>
    /// Position in the grounded attack chain: 0 for the backflip, 1 for the sword, 2 for the hair
    /// whip. It is reset when entering Jumping, Running or Gliding, and after landing from an air
    /// attack.
    /// </summary>
    int attackCombo;

    /// <summary>
    /// backflipGrounded holds the grounded value from the previous Attacking step, so
    /// Attacking_FixedUpdate can see takeoffs and landings. backflipKickInAir chooses the airborne
    /// backflip on the next Attacking entry.
    /// </summary>
    bool backflipGrounded;
    public bool backflipKickInAir;

    public LayerMask CollectableAllLayers;

    public Transform playerCenterTransform;

    /// <summary>
    /// Clears the static reference when a scene loads; it stays null until a Start sets it again.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        instance = null;
    }

    /// <summary>
    /// Caches animator hashes, body parts and layer indices, finds the score GUI and starts in
    /// Idle. GameObject.Find returns null if no active object named NinjaScoreWindow exists, and
    /// the GetComponent call then throws.
    /// </summary>
    void Start () {
        instance = this;
        nameHashBackflipGrounded = Animator.StringToHash("Actions.KickAttackGrounded");
        nameHashSwordAttack = Animator.StringToHash("Actions.SwordAttack");
        nameHashHairAttack = Animator.StringToHash("Actions.HairAttack");
	
        // Passing true includes inactive children, so setBodypartsActive can switch hidden parts
        // back on.
        parts = GetComponentsInChildren<Bodypart>(true);


        superGroundLayer = LayerMask.NameToLayer(GlobalStates.SuperGroundString);


        ninjaScoreGUI = GameObject.Find("NinjaScoreWindow").GetComponent<NinjaScoreGUI>();

        JumpAttackState = Animator.StringToHash("Base Layer.JumpAttack");
        ObstacleLayer = LayerMask.NameToLayer("Obstacle");
        CollectableFloatingLayer = LayerMask.NameToLayer("CollectableFloating");
        CollectableRigidLayer = LayerMask.NameToLayer("CollectableRigid");
        AcidLayer = LayerMask.NameToLayer("Acid");
        EnemyLayer = LayerMask.NameToLayer("Enemy");
		CheckpointLayer = LayerMask.NameToLayer("Checkpoint");
        CharacterLayer = LayerMask.NameToLayer(GlobalStates.CharacterLayerString);
        SprintCharacterLayer = LayerMask.NameToLayer(GlobalStates.SprintCharacterLayerString);


        anim = GetComponentInChildren<Animator>();
        currentState = PlayerState.Idle;
        InvokeRepeating("printStateInfo", 1, 1);
    }

	void Loading_EnterState()
    {

	}

	void Loading_ExitState()
    {

	}

    /// <summary>
    /// Zeroes the body's velocity. FixedUpdate skips handleSpeedChanges in Idle, so this class does
    /// not push the body forward until the state changes.
    /// </summary>
    void Idle_EnterState()
    {
        anim.SetBool(GlobalStates.setRunningString, false);
        rigidbody2D.velocity = new Vector2(0, 0);
	}

	void Idle_ExitState()
    {

    }

    /// <summary>
    /// Set just before switching to Jumping when the jump impulse has already been applied or the
    /// jump is only being resumed. Jumping_EnterState then clears the flag and does nothing else,
    /// so jumpCount is not raised twice.
    /// </summary>
    bool switchToJumpingSkipLogic;

    void Jumping_EnterState()
    {
		if (switchToJumpingSkipLogic)
        {
            switchToJumpingSkipLogic = false;
            return;
        }

        switchToJumpingSkipLogic = false;

        anim.SetBool(GlobalStates.setRunningString, true);

		enableJumpFXEmission();

        hasClickedAttackWhileKicking = false;
        attackCombo = 0;

        // jumpCount becomes 1 for the ground jump and 2 for the air jump; jump() has already
        // refused anything past maxJumps.
        jumpCount++;
        anim.SetTrigger(GlobalStates.triggerJumpString);
        anim.SetFloat(GlobalStates.jumpCountFloatString, jumpCount);

        jumpingTimer = 0;
        MasterAudio.PlaySoundAndForget(GlobalStates.sound_normalJump, 1, null, 0, null);
        
        if (jumpCount == 1)
        {
            // The first jump either sets vertical velocity directly or applies one AddForce,
            // depending on firstJumpMode.
            if (firstJumpMode.Equals(JumpMode.SetVelocity))
            {
                rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, firstJumpForce);
                anim.SetFloat(GlobalStates.velocityYString, firstJumpForce);
            }
            else if (firstJumpMode.Equals(JumpMode.AddVelocity))
            {

                rigidbody2D.AddForce(new Vector2(0, firstJumpForce * firstJumpCartMultiplier));
            }

            // Stamps the first jump's time, which opens the quick double jump window.
            quickJumpTimeElapsed = Time.timeSinceLevelLoad;
            
            // Restarting runningTimer and raising the bonus here is what makes repeated first
            // jumps stack speed. For example, with an increase of 0.5 and a maximum of 2, four
            // quick hops reach the cap.
            runningTimer = 0;

            bunnyJumpSpeed += bunnyJumpVelocityIncrease;
            if(bunnyJumpSpeed >= bunnyJumpMaxSpeedIncrease)
            {
                bunnyJumpSpeed = bunnyJumpMaxSpeedIncrease;
            }


            anim.SetBool(GlobalStates.groundedString, false);
        }
        else if (jumpCount >= 2)
        {
            // Quick window test. With quickJumpTimePermitted 0.2 and a first jump at 10.0 s, a
            // second jump at 10.15 s passes (10.0 > 9.95), but one at 10.25 s fails (10.0 > 10.05
            // is false) and takes the normal second jump branch.
            if (abilityQuickJump.isActive && quickJumpTimeElapsed > (Time.timeSinceLevelLoad - quickJumpTimePermitted))
            {
                MasterAudio.PlaySoundAndForget(GlobalStates.sound_quickdoublejump, 1, null, 0, null);
                rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, quickJumpVelocityAmount);
                anim.SetFloat(GlobalStates.velocityYString, quickJumpVelocityAmount);

                // Switching the object off and on restarts its particle effect for this jump.
                // checkIfShouldDisableQuickJumpFX turns emission off again after 0.65 s.
                fastJumpEffectGameObject.GetComponent<ParticleSystem>().enableEmission = true;
                fastJumpEffectGameObject.SetActive(false);
                fastJumpEffectGameObject.SetActive(true);
                Invoke(GlobalStates.methodName_checkIfShouldDisableQuickJumpFX, 0.65f);
                
                
                hasReleasedSecondHold = !canHoldAfterQuickDoubleJump;

            }
            else
            {
                if (secondJumpMode.Equals(JumpMode.SetVelocity))
                {
                    rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, secondJumpForce);
                    anim.SetFloat(GlobalStates.velocityYString, secondJumpForce);
                }
                else if (secondJumpMode.Equals(JumpMode.AddVelocity))
                {
                    rigidbody2D.AddForce(new Vector2(0, secondJumpForce * secondJumpCartMultiplier));
                }

                // A normal second jump re-enables the hold boost until the button is released.
                hasReleasedSecondHold = false;
            }
        }

        // Starts the 0.2 s window in which Jumping_FixedUpdate ignores ground contact, so checks
        // still touching the ground at takeoff do not count as a landing.
        resetJumpingCooldown();
    }

    void checkIfShouldDisableQuickJumpFX()
    {
        fastJumpEffectGameObject.GetComponent<ParticleSystem>().enableEmission = false;
    }


	/// <summary>
	/// Inside a FixedUpdate call Time.deltaTime returns the fixed step, so both timers advance in
	/// physics time.
	/// </summary>
	void Jumping_FixedUpdate()
    {
        jumpingGroundedTimer -= Time.deltaTime;
                    
        jumpingTimer += Time.deltaTime;
        
        // Landing outcomes in priority order: a jump buffered just before landing from a double
        // jump, a pending glide request, a held glide, a held jump that can relaunch, and
        // otherwise Running.
        if ((jumpingGroundedTimer < 0.0f) && grounded)
        {
            // The count is cleared before the state changes so that a relaunch starts again from a
            // first jump.
            int jumpCountBeforeItsReset = jumpCount;
            jumpCount = 0;
            
            anim.SetBool(GlobalStates.groundedString, grounded);

            if ((jumpCountBeforeItsReset == 2) && jumpAgainOnLanding)
            {
                currentState = PlayerState.Jumping;
            }
            else if (hasClickedGlideWhileOtherState)
            {
                currentState = PlayerState.Gliding;
            }
            else if (holdingGlideCharging)
            {
                currentState = PlayerState.Gliding;
            }
            else if (holdingJumpCharging && !levelController.noInput && !levelController.noInputButStillShowControls && isInLandingRange && hasReleasedJumpButton)
            {
                jump();
            }
            else
            {
                currentState = PlayerState.Running;
            }

            // Cleared at every landing, so a new release must happen during the next first jump.
            hasReleasedJumpButton = false;
        }

        // First-jump hold boost. With a power of 0.5, a 0.02 s step and a hold time of 0.3 s,
        // holding adds at most about 15 × 0.5 = 7.5 to vertical speed, and less if
        // minTimeInJumpStateToHold delays the start.
        if (abilitySingleJumpHold.isActive && (jumpCount == 1) && ((holdingJumpCharging) && (jumpingTimer <= firstJumpHoldTime)) && (timeInCurrentState >= minTimeInJumpStateToHold))
        {
            rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y + firstJumpPowerPerTimestep);
        }
        else if (abilityDoubleJumpHold.isActive && (jumpCount >= 2) && (holdingJumpCharging) && !hasReleasedSecondHold && (jumpingTimer <= secondJumpHoldTime))
        {
            rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y + secondJumpPowerPerTimestep);
        }
        else
        {
            // FixedUpdate skips handleSpeedChanges while Jumping, so the horizontal target stays
            // at whatever the last non-jumping step computed.
            rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y);
        }

	}

	/// <summary>
	/// Expiring the grace timer lets FixedUpdate write grounded to the animator again right away.
	/// The jump trail fades out instead of stopping at once.
	/// </summary>
	void Jumping_ExitState()
    {
		disableJumpFXEmission();
        jumpingGroundedTimer = -1.0f;
    }

	void Running_EnterState()
    {
		runEffectPS.enableEmission = true;
		// The run animation stays off while the character is in a cart.
		anim.SetBool(GlobalStates.setRunningString, !isInCart);

		MasterAudio.PlaySoundAndForget(GlobalStates.sound_andningSpring, 1f);

        runningTimer = 0;

		// Computes a fresh targetRunSpeed so the animator speed set below matches it.
		handleSpeedChanges();

        // Animation speed scales with the target. At targetRunSpeed 15 and runSpeed 15 it is 1. A
        // target of 20 gives 1 - 1.5 × (1 - 1.333) = 1.5, and a target of 10 gives 0.5. A runSpeed
        // of 0 would divide by zero.
        anim.speed = 1f - (1.5f * (1f - (targetRunSpeed / runSpeed)));


        hasClickedAttackWhileKicking = false;
        attackCombo = 0;
    }

    /// <summary>
    /// Fires the idle trigger on two consecutive frames.
    /// </summary>
    IEnumerator enforceIdle()
    {
        anim.SetTrigger(GlobalStates.triggerIdleString);
        yield return null;
        anim.SetTrigger(GlobalStates.triggerIdleString);
    }

    void Running_Update()
    {

        anim.speed = 1f - (1.5f * (1f - (targetRunSpeed / runSpeed)));

        runningTimer += Time.deltaTime;
    }

    /// <summary>
    /// Holding the glide input on the ground turns a run into a glide without a new press.
    /// </summary>
    void Running_FixedUpdate()
    {
        if (grounded && holdingGlideCharging)
        {
			currentState = PlayerState.Gliding;
        }
    }

    /// <summary>
    /// Animator speed returns to 1 so that non-running animations play at their normal rate.
    /// </summary>
    void Running_ExitState()
    {
	    runEffectPS.enableEmission = false;
		
		MasterAudio.StopAllOfSound(GlobalStates.sound_andningSpring);

		anim.speed = 1;
    }

    void Gliding_EnterState()
    {
        glideEffectPS.enableEmission = true;
        anim.SetBool(GlobalStates.isGlidingString, true);


        MasterAudio.PlaySoundAndForget(GlobalStates.sound_dropkickAttack, 1f);

        hasClickedAttackWhileKicking = false;
        attackCombo = 0;
	}

    /// <summary>
    /// Passes the time spent gliding to the animator on each physics step.
    /// </summary>
    void Gliding_FixedUpdate()
    {
        anim.SetFloat(GlobalStates.timeInCurrentStateString, timeInCurrentState);
    }

    /// <summary>
    /// Restores the normal collider material and upright rotation however the glide ended.
    /// </summary>
    void Gliding_ExitState()
    {
        GlidingStopFrameFor2DMat();
        transform.rotation = Quaternion.identity;

        glideEffectPS.enableEmission = false;
        anim.SetBool(GlobalStates.isGlidingString, false);
    }

    /// <summary>
    /// Raised by GlidingStartFrameFor2DMat and lowered by GlidingStopFrameFor2DMat.
    /// </summary>
    [HideInInspector]
    public bool changeAngleForGliding;

    float angleTurnVelocity;
    public float angleTurnSmooth;

    public bool isInGlidingMat;

    float timeLeftForGliding;

    /// <summary>
    /// A glide requested while jumping, attacking or already gliding. Landing code checks it to go
    /// straight into Gliding, and disableGlideStateIfNotLanded clears it after the delay given to
    /// setGlideStateIfLandingSoon.
    /// </summary>
    bool hasClickedGlideWhileOtherState;

    /// <summary>
    /// Runs on each FixedUpdate, so the gliding material stays on only while GlidingFrameFor2DMat
    /// keeps renewing its 0.5 s window. With a 0.02 s step, 25 steps without a renewal revert to
    /// normalMat.
    /// </summary>
    void checkIfShouldDisableGlidingMat()
    {
        timeLeftForGliding -= Time.fixedDeltaTime;

        if (isInGlidingMat && timeLeftForGliding <= 0)
        {
            changeToNormalMaterial();
        }
    }

    /// <summary>
    /// The isInGlidingMat guard runs the collider loop only on a real change. sharedMaterial
    /// assigns the same material asset to every body collider.
    /// </summary>
    public void changeToGlidingMaterial()
    {
        if (!isInGlidingMat)
        {
            foreach (var bc in bodyColliders)
            {
                bc.sharedMaterial = glidingMat;
            }

            isInGlidingMat = true;
        }
    }

    public void changeToNormalMaterial()
    {
        if (isInGlidingMat)
        {
            foreach (var bc in bodyColliders)
            {
                bc.sharedMaterial = normalMat;
            }

            isInGlidingMat = false;
        }
    }

    public void GlidingFrameFor2DMat()
    {
        // Renews the window that checkIfShouldDisableGlidingMat counts down.
        timeLeftForGliding = 0.5f;
        changeToGlidingMaterial();
    }

    /// <summary>
    /// Sets no timer. Unless the window from GlidingFrameFor2DMat is still open, the next physics
    /// step reverts the material.
    /// </summary>
    public void GlidingStartFrameFor2DMat()
    {
        changeAngleForGliding = true;

        changeToGlidingMaterial();
    }

    public void GlidingStopFrameFor2DMat()
    {
        changeAngleForGliding = false;
        changeToNormalMaterial();
    }

    /// <summary>
    /// Does nothing outside Gliding. A pending glide request reassigns Gliding; otherwise the glide
    /// ends in Running.
    /// </summary>
    public void GlideExitAnimationLastFrame()
    {
        if (currentState.Equals(PlayerState.Gliding) && hasClickedGlideWhileOtherState)
        {
            currentState = PlayerState.Gliding;
        }
        else if (currentState.Equals(PlayerState.Gliding))
        {
            currentState = PlayerState.Running;
        }
    }

    /// <summary>
    /// Shows the glide pose and records a glide request, then checks after inTime seconds. If the
    /// character has not started gliding by then, both are withdrawn.
    /// </summary>
    public void setGlideStateIfLandingSoon(float inTime = 0.3f)
    {
        anim.SetBool(GlobalStates.isGlidingString, true);
        hasClickedGlideWhileOtherState = true;

        Invoke(GlobalStates.methodName_disableGlideStateIfNotLanded, inTime);
    }

    /// <summary>
    /// Clears the request in both branches. The animator's glide flag is cleared only if the glide
    /// did not start, so an actual glide keeps its pose.
    /// </summary>
    public void disableGlideStateIfNotLanded()
    {

        if (!currentState.Equals(PlayerState.Gliding))
        {
            anim.SetBool(GlobalStates.isGlidingString, false);
            hasClickedGlideWhileOtherState = false;
        }
        else
        {
            hasClickedGlideWhileOtherState = false;
        }
    }

    /// <summary>
    /// isAttacking is raised before the attack type is chosen, so enemy contacts this frame already
    /// count as hits.
    /// </summary>
    void Attacking_EnterState()
    {
        isAttacking = true;
        anim.SetBool(GlobalStates.backflipKickInAirString, backflipKickInAir);
        anim.SetBool(GlobalStates.isInAttackStateString, true);
        anim.SetInteger(GlobalStates.attackComboString, attackCombo);


        if (throwingStarsOn)
        {
            // One star per element of starVelocities, spawned at the player centre, spun with a
            // torque of 50 and parented under the level's spawned-objects holder.
            for (int i = 0; i < starVelocities.Length; i++)
            {
                Quaternion starRot = Random.rotation;
                starRot.x = 0;
                starRot.y = 0;
                GameObject throwingStar = (GameObject)Instantiate(throwingStarPrefab, playerCenterTransform.position, starRot);

                throwingStar.rigidbody2D.velocity = starVelocities[i];
                throwingStar.rigidbody2D.AddTorque(50);
                throwingStar.transform.parent = levelController.spawnedObjects.transform;
            }
        }

        // Records ground contact at attack start so Attacking_FixedUpdate can detect the first
        // landing or takeoff.
        backflipGrounded = grounded;

        // An airborne backflip takes priority; otherwise attackCombo selects the grounded chain
        // step.
        if (backflipKickInAir)
        {
            currentAttackType = AttackType.BackflipKick;

            MasterAudio.PlaySoundAndForget(GlobalStates.sound_backflipkickAttack, 1f);
        }

        else if (attackCombo == 0)
        {
            currentAttackType = AttackType.BackflipKickGrounded;
            MasterAudio.PlaySoundAndForget(GlobalStates.sound_backflipkickAttack, 1f);
        }
        else if (attackCombo == 1)
        {
            currentAttackType = AttackType.SwordSwing;
            MasterAudio.PlaySoundAndForget(GlobalStates.sound_swordAttack, 1f);
        }
        else if (attackCombo == 2)
        {
            currentAttackType = AttackType.HairAttack;
            MasterAudio.PlaySoundAndForget(GlobalStates.sound_hairAttack, 1f);
        }
    }



    void Attacking_FixedUpdate()
    {
        // Grounded-chain attacks keep forward speed and end early on a change of ground contact.
        if (currentAttackType.Equals(AttackType.BackflipKickGrounded) || currentAttackType.Equals(AttackType.SwordSwing) || currentAttackType.Equals(AttackType.HairAttack))
        {
            rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y);
            
            // A chain attack started in the air ends on touchdown and clears jumpCount for the
            // next jump.
            if ((!backflipGrounded) && grounded)
            {
                if (grounded)
                {
                    jumpCount = 0;
                }
                anim.SetFloat(GlobalStates.jumpCountFloatString, jumpCount);
                
                Invoke(GlobalStates.disableIsAttackingString, 0.2f);
                anim.SetBool(GlobalStates.isInAttackStateString, false);
                currentState = PlayerState.Running;
            }
            else if ((backflipGrounded && !grounded) && (currentAttackType.Equals(AttackType.SwordSwing) || currentAttackType.Equals(AttackType.HairAttack)))
            {
                Invoke(GlobalStates.disableIsAttackingString, 0.2f);
                anim.SetBool(GlobalStates.isInAttackStateString, false);
                currentState = PlayerState.Running;
            }
            else if ((!grounded) && (currentAttackType.Equals(AttackType.SwordSwing) || currentAttackType.Equals(AttackType.HairAttack)))
            {
                Invoke(GlobalStates.disableIsAttackingString, 0.2f);
                anim.SetBool(GlobalStates.isInAttackStateString, false);
                currentState = PlayerState.Running;


            }

            // Updated after the checks, so the next step compares against this step's contact.
            backflipGrounded = grounded;
        }
        else if (!grounded)
        {
            rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y);
        }
        else if (currentAttackType.Equals(AttackType.AirKick) || currentAttackType.Equals(AttackType.BackflipKick))
        {
            rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y);

            attackCombo = 0;
            backflipKickInAir = false;
            anim.SetInteger(GlobalStates.attackComboString, attackCombo);

            jumpCount = 0;
            anim.SetBool(GlobalStates.backflipKickInAirString, false);
            anim.SetBool(GlobalStates.isInAttackStateString, false);
            anim.SetBool(GlobalStates.groundedString, grounded);

            if (hasClickedGlideWhileOtherState)
            {
                currentState = PlayerState.Gliding;
            }
            else
            {
                currentState = PlayerState.Running;
            }
        }
        else
        {
            rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y);
        }
    }

	/// <summary>
	/// Every way out of Attacking schedules the delayed isAttacking clear and drops the animator
	/// attack flag.
	/// </summary>
	void Attacking_ExitState()
    {
        Invoke(GlobalStates.disableIsAttackingString, 0.2f);
        anim.SetBool(GlobalStates.isInAttackStateString, false);
    }

	void Dead_EnterState()
    {
        
    }

	/// <summary>
	/// Clearing jumpCount on leaving Dead or LostLife lets the next jump start as a first jump.
	/// </summary>
	void Dead_ExitState()
    {
        jumpCount = 0;
    }

	void LostLife_EnterState()
    {
		anim.SetTrigger(GlobalStates.isKnockedOutString);
    }

	void LostLife_ExitState()
    {
        anim.SetTrigger(GlobalStates.goToEmptyTopLayerString);
        jumpCount = 0;
    }

	/// <summary>
	/// Stores the hold state that the hold boosts and landing relaunch read.
	/// </summary>
	public void chargingJumpChanged(bool charging)
    {
		holdingJumpCharging = charging;
        
        // Logic for doing small jumps
        if (!charging && (currentState.Equals(PlayerState.Jumping)) && (jumpCount == 2))
        {
            hasReleasedSecondHold = true;
        }

        // Logic for double jumping with jump hold (fast double jump)
        if (!charging && (currentState.Equals(PlayerState.Jumping)) && (jumpCount == 1))
        {
            hasReleasedJumpButton = true;
        }
	}

	/// <summary>
	/// Also tells the animator whether the down input is held.
	/// </summary>
	public void chargingGlideChanged(bool charging)
    {
		holdingGlideCharging = charging;

        anim.SetBool(GlobalStates.playerIsHoldingDownArrow, charging);
	}

    bool hasReleasedJumpButton;

	/// <summary>
	/// In the air with the jump attack ability this starts an air kick; on the ground with the
	/// glide ability it starts a glide unless the slope rises too steeply.
	/// </summary>
	public void glide()
    {
		if (currentState.Equals(PlayerState.Dead) || currentState.Equals(PlayerState.LostLife) || currentState.Equals(PlayerState.Idle))
        {
			return;
		}

		// Glide on hold?
        if (currentState.Equals(PlayerState.Jumping) || currentState.Equals(PlayerState.Gliding) || currentState.Equals(PlayerState.Attacking))
        {
            setGlideStateIfLandingSoon(0.5f);
        }

        if (!grounded && abilityJumpAttack.isActive)
        {
            backflipKickInAir = false;
            currentState = PlayerState.Attacking;
            currentAttackType = AttackType.AirKick;
        }
        else if (grounded && abilityGlide.isActive)
        {
            {
                RaycastHit2D potentialAngleHit =
                    Physics2D.Raycast(
                        groundCheckCenter.transform.position,
                        -Vector2.up,
                        Vector2.Distance(groundCheckCenter.transform.position, groundCheckCenter.lineEnding.position),
                        whatIsGround
                        );

                // Calculate the angle (relative to the ground)
                float angleGround = Vector2.Angle(potentialAngleHit.normal, Vector2.up);
                // The 2D cross product of the normal with up reduces to normal.x. A normal leaning
                // toward +x, meaning ground that falls away in the running direction, gives a
                // positive angle.
                float dirGround = potentialAngleHit.normal.x * Vector2.up.y - Vector2.up.x * potentialAngleHit.normal.y;
                if (dirGround < 0)
                {
                    angleGround *= -1;
                }

                angleGround = Mathf.Clamp(angleGround, -45, 45);

                // Blocks gliding uphill. For example, 10 degrees uphill gives -10 and no glide,
                // while flat ground or any downhill gives a glide.
                if (angleGround > -5)
                {
                    currentState = PlayerState.Gliding;
                }
            }
        }
	}

    /// <summary>
    /// Set for 0.2 s by a jump pressed at the jump limit near the ground. Jumping_FixedUpdate
    /// relaunches if landing from a double jump happens while it is set.
    /// </summary>
    bool jumpAgainOnLanding;

    void activateJumpAgainOnLanding()
    {
        jumpAgainOnLanding = true;
        Invoke(GlobalStates.methodName_disableJumpOnLanding, 0.2f);
    }

    void disableJumpOnLanding()
    {
        jumpAgainOnLanding = false;
    }

    /// <summary>
    /// Performs a quick double jump directly: it sets jumpCount to 2, applies the quick velocity
    /// and effects, then switches to Jumping with the skip flag set so the enter handler adds no
    /// second impulse or count.
    /// </summary>
    public void forceQuickJump()
    {
        jumpCount = 2;

        enableJumpFXEmission();
        anim.SetTrigger(GlobalStates.triggerJumpString);
        anim.SetFloat(GlobalStates.jumpCountFloatString, jumpCount);


        MasterAudio.PlaySoundAndForget(GlobalStates.sound_quickdoublejump, 1, null, 0, null);
        
        rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, quickJumpVelocityAmount);
        anim.SetFloat(GlobalStates.velocityYString, quickJumpVelocityAmount);

        
        fastJumpEffectGameObject.GetComponent<ParticleSystem>().enableEmission = true;
		fastJumpEffectGameObject.SetActive(false);
		fastJumpEffectGameObject.SetActive(true);
        Invoke(GlobalStates.methodName_checkIfShouldDisableQuickJumpFX, 0.65f);

		hasReleasedSecondHold = !canHoldAfterQuickDoubleJump;

		switchToJumpingSkipLogic = true;
        currentState = PlayerState.Jumping;
    }

	/// <summary>
	/// Checks the jump limits and abilities, then sets Jumping; the actual impulse is applied by
	/// Jumping_EnterState.
	/// </summary>
	public void jump()
    {
		if (currentState.Equals(PlayerState.Dead) || currentState.Equals(PlayerState.LostLife) || (transform.position.y > maxHeightForJump))
        {
			return;
		}

        // At the jump limit but close to the ground, the press is buffered as a jump on landing
        // instead of being dropped.
        if (isInLandingRange && (jumpCount == maxJumps))
        {
            activateJumpAgainOnLanding();
            return;
        }
        else if (jumpCount >= maxJumps)
        {
            return;
        }

        // Same window test as in Jumping_EnterState. A quick double jump is allowed even without
        // the double-jump ability.
        bool quickDJPermitted = (abilityQuickJump.isActive && quickJumpTimeElapsed > (Time.timeSinceLevelLoad - quickJumpTimePermitted));

        // This refusal applies only when maxJumps is exactly 2; other limits allow the second jump
        // without the ability.
        if (jumpCount == 1 && !abilityDoubleJump.isActive && !quickDJPermitted && maxJumps == 2)
        {
            return;
        }

        currentState = PlayerState.Jumping;
	}

    int nameHashBackflipGrounded;
    int nameHashSwordAttack;
    int nameHashHairAttack;

    /// <summary>
    /// Pressing again during an attack queues the next chain step, and pressing outside an attack
    /// starts a backflip. The chain continues when kickAttackAlmostDone reassigns Attacking and
    /// Attacking_EnterState maps attackCombo to the next attack type.
    /// </summary>
    public void hit()
    {
        if (currentState.Equals(PlayerState.Attacking) && currentAttackType.Equals(AttackType.BackflipKickGrounded) && abilityAttackSword.isActive)
        {
            hasClickedAttackWhileKicking = true;

            // The combo advances only while the animator's base layer is in the grounded kick
            // state. A press during the transition sets the queue flag but leaves attackCombo
            // unchanged.
            if (anim.GetCurrentAnimatorStateInfo(0).nameHash == nameHashBackflipGrounded)
            {
                attackCombo = 1;
                anim.SetInteger(GlobalStates.attackComboString, attackCombo);
            }
        }
        else if (currentState.Equals(PlayerState.Attacking) && currentAttackType.Equals(AttackType.SwordSwing) && abilityAttackHairWhip.isActive)
        {
            hasClickedAttackWhileKicking = true;

            if (anim.GetCurrentAnimatorStateInfo(0).nameHash == nameHashSwordAttack)
            {
                attackCombo = 2;
                anim.SetInteger(GlobalStates.attackComboString, attackCombo);
            }
        }

        // Presses during an attack never start a new attack from here.
        if (currentState.Equals(PlayerState.Attacking))
        {
            return;
        }

        if (abilityAttackBackflipKick.isActive)
        {
            // A jumpCount above zero counts as airborne even if the checks already report ground,
            // for example during the landing grace period.
            if (!grounded || (jumpCount > 0))
            {
                backflipKickInAir = true;
                currentState = PlayerState.Attacking;
                return;
            }

            
        }

        if (abilityAttackBackflipKick.isActive && grounded)
        {
            backflipKickInAir = false;
            currentState = PlayerState.Attacking;
        }
    }

    /// <summary>
    /// A shield whose tag matches the collider ignores the hazard. Otherwise the character loses a
    /// life and the level controller is told which object caused it.
    /// </summary>
    void handleCollisionWithObstacleCollider(Collider2D collider)
    {
        if (!currentState.Equals(PlayerState.Dead) && !currentState.Equals(PlayerState.LostLife))
        {
            if ((fireShieldOn && collider.gameObject.tag == TAG_FIRE) ||
                (lightningShieldOn && collider.gameObject.tag == TAG_LIGHTNING) ||
                (acidShieldOn && collider.gameObject.tag == TAG_ACID))
            {
                // Ignore dangers that are not fatal to player
            }
            else
            {
                currentState = PlayerState.LostLife;
                pushBackwards();

                levelController.lostALife(collider.gameObject);
            }
        }
    }

    void handleCollisionWithObstacle(Collision2D collision)
    {
        handleCollisionWithObstacleCollider(collision.collider);
    }

    float lastTimeGotCombo;

    /// <summary>
    /// World x where the last ninja bonus was paid. No combo or bonus is granted until the
    /// character is past it.
    /// </summary>
    [HideInInspector]
    public float gainedComboX;

    GameObject lastGameObjectGottenComboFrom;
    float passedStuckTime;
    float lastSqrMagForStuckSample;
    public float stuckSampleTime = 0.2f;
    public float stuckErrorMargin = 0.05f;

    /// <summary>
    /// checkIfIsStuck fills lastVelocitiesX newest-first and stores their mean in velocityXAverage.
    /// dampXSmoothTime and dampXSpeedVelocity drive the SmoothDamp of the slope angle.
    /// </summary>
    public float velocityXAverage;
    public float velocityXDeathLimit;
    public float[] lastVelocitiesX;
    public float dampXSmoothTime;
    public float dampXSpeedVelocity = 5;

    /// <summary>
    /// Kills a character that has stopped making forward progress, judged by the mean of recent
    /// horizontal velocities. Carts and passive states are exempt.
    /// </summary>
    void checkIfIsStuck()
    {
        if (isInCart ||
            currentState.Equals(PlayerState.Idle) ||
            currentState.Equals(PlayerState.Dead) ||
            currentState.Equals(PlayerState.LostLife) ||
            currentState.Equals(PlayerState.Loading))
        {
            return;
        }

        // A missing buffer, or one shorter than five, is replaced with ten samples of 20 so a
        // fresh start does not read as stopped.
        if (lastVelocitiesX == null || lastVelocitiesX.Length < 5)
        {
            lastVelocitiesX = new float[] { 20, 20, 20, 20, 20, 20, 20, 20, 20, 20 };
        }

        // Shifts the samples one slot toward the end, dropping the oldest, to free slot 0.
        System.Array.Copy(lastVelocitiesX, 0, lastVelocitiesX, 1, lastVelocitiesX.Length - 1);

        // Backward motion counts as 0.
        float clampedVelocityX = Mathf.Clamp(rigidbody2D.velocity.x, 0, 3000); 

        lastVelocitiesX[0] = clampedVelocityX;
        
        float sum = 0;
        for (int i = 0; i < lastVelocitiesX.Length; i++)
        {
            sum += lastVelocitiesX[i];
        }
        // Starting from ten samples of 20, seven zero samples give a mean of 60 / 10 = 6.
        velocityXAverage = sum / lastVelocitiesX.Length;

        // The player loses a life when the average of the recent samples falls below
        // velocityXDeathLimit. With one sample taken per FixedUpdate, about ten physics steps of
        // near-zero speed are enough to trigger it.
        if (velocityXAverage < velocityXDeathLimit)
        {
            Debug.LogWarning("Player was killed because she was standing still!");
            // Push her back
            currentState = PlayerState.LostLife;
            pushBackwards(pushedByObstacleForce);
            
            // Reports the last body-part collision as the cause, or whatever lastCollidedWith
            // holds if none has happened yet.
            levelController.lostALife(lastCollidedWith);

            return;
        }
    }

    void FixedUpdate()
    {
        checkIfIsStuck();
        checkIfShouldDisableGlidingMat();
        // Captured before grounded is recomputed, so landing and takeoff edges can be detected
        // below.
        bool wasGroundedWhenStartFixedUpdate = grounded;

        anim.SetFloat(GlobalStates.velocityYString,  transform.rigidbody2D.velocity.y);
        anim.SetFloat(GlobalStates.velocityXString, transform.rigidbody2D.velocity.x);


        if (levelController.isBoosting)
        {
            maskToUse = superGroundLayerMask;
        }
        else
        {
            maskToUse = whatIsGround;
        }
            
        // Any one of the three foot checks is enough to count as grounded.
        grounded =
			groundCheckLeft.isTouchingGround(maskToUse) ||
			groundCheckCenter.isTouchingGround(maskToUse) ||
            groundCheckRight.isTouchingGround(maskToUse);

        isInLandingRange = groundLandingCheck.isTouchingGround(maskToUse);


        anim.SetBool(GlobalStates.isInLandingRangeString, isInLandingRange);

        // During the jump grace period the animator keeps its previous grounded value.
        if (jumpingGroundedTimer < 0.0f)
        {
            anim.SetBool(GlobalStates.groundedString, grounded);
        }

		if (wasGroundedWhenStartFixedUpdate != grounded && grounded)
        {
            // Just landed on the ground

			MasterAudio.PlaySoundAndForget(GlobalStates.sound_LandingFeet, 1);

			// Combo and bonus logic runs only on the step where the character lands.
			checkForNinjaBonus();
        }

		if (wasGroundedWhenStartFixedUpdate != grounded && !grounded)
        {
            // Just went off the ground

            checkIfGlidingInAir();
        }



        handleBunnySpeedDecrease();

        // Idle, LostLife, Dead and Jumping skip the speed update.
        if (!currentState.Equals(PlayerState.Idle) && 
            !currentState.Equals(PlayerState.LostLife) &&
            !currentState.Equals(PlayerState.Dead) &&
            !currentState.Equals(PlayerState.Jumping))
        {
            handleSpeedChanges();
        }

        // The state machine's update runs after grounded and speed have been refreshed for this
        // step.
        base.FixedUpdate();
    }

    /// <summary>
    /// Leaving the ground while gliding ends the glide and its pending request.
    /// </summary>
    void checkIfGlidingInAir()
    {
        

        if (currentState.Equals(PlayerState.Gliding))
        {
			anim.SetBool(GlobalStates.isGlidingString, false);
			hasClickedGlideWhileOtherState = false;
            currentState = PlayerState.Running;
        }
    }

    void enableJumpFXEmission()
    {
        jumpEffectPSGameObject.SetActive(true);
            jumpEffectPS.enableEmission = true;
            jumpEffectPS.emissionRate = 15;
    }

    void disableJumpFXEmission()
    {
        StartCoroutine(deactivateJumpTrail());
    }

    /// <summary>
    /// Fades emission linearly from 15 to 0 over 0.5 s; at 0.25 s the rate is 7.5.
    /// </summary>
    IEnumerator deactivateJumpTrail()
    {
        float elapsed = 0;
        float totalTimeToTake = 0.5f;
        float startRate = 15;

        while (elapsed < totalTimeToTake)
        {
            elapsed += Time.deltaTime;
            jumpEffectPS.emissionRate = Mathf.Clamp((startRate - (elapsed / totalTimeToTake * startRate)), 0, 25);
            yield return null;
            // Checked after the yield, so a jump started during the fade stops it and restores
            // full emission.
            if (currentState.Equals(PlayerState.Jumping))
            {
                break;
            }
        }

        if (currentState.Equals(PlayerState.Jumping))
        {
            jumpEffectPS.enableEmission = true;
            jumpEffectPS.emissionRate = startRate;
        }
        else
        {
            jumpEffectPS.enableEmission = false;
            jumpEffectPS.emissionRate = 0;
        }
    }

    /// <summary>
    /// Runs on landing. Landing on super ground cashes in a combo; landing on ordinary ground
    /// extends or starts one.
    /// </summary>
    void checkForNinjaBonus()
    {
        if(!abilityNinjaBonus.isActive ||
            currentState.Equals(PlayerState.Idle) ||
            currentState.Equals(PlayerState.LostLife) ||
            currentState.Equals(PlayerState.Dead))
        {
            return;
        }

        // With a combo of 0 on super ground, this branch is skipped and the ordinary ground check
        // below can still start a combo.
        if (isAnyGroundCheckTouchingSuperGround() && (combo > 0))
        {
            if (gainedComboX < transform.position.x)
            {
				if (combo > 1)
                {
                    // For example, a combo of 4 gives 4 × 7 = 28 points, and the message intensity
                    // is clamped to 0.4.
                    int pointsToGive = combo * bonusBaseAmount;
                    ninjaScoreGUI.pointsGained(bonusBaseAmount);
                    ninjaBonusTotal = ninjaBonusTotal + pointsToGive;

                    levelController.addFloatingMessage(GlobalStates.PlusString + pointsToGive + GlobalStates.NinjaBonusString, FloatingMessageManager.FloatingMessageType.Bonus, Mathf.Clamp01(combo / 10f));
                    
                    gainedComboX = transform.position.x;
                }

                // Any super-ground landing past gainedComboX ends the combo, including one at 1,
                // which pays nothing.
                combo = 0;
	            ninjaScoreGUI.comboLost();
                return;
	        }
		}

        if (isAnyGroundCheckTouchingGround())
        {
            if (gainedComboX < transform.position.x)
            {
                GameObject touchingThis = getGroundWeAreTouching();

                // During a combo, a landing counts only on a different ground object and more than
                // 0.2 s after the last gain.
                if (combo > 0)
                {
                    // When we have been in combo, check to see if we could give another combo
                    if (touchingThis != lastGameObjectGottenComboFrom && Time.timeSinceLevelLoad - lastTimeGotCombo > 0.2f)
                    {
                        increaseCombo(touchingThis);
                    }
                    else
                    {
                        // Already got one on this one
                    }
                }
                else
                {
                    // dont require any time space when we first get combo
                    increaseCombo(touchingThis);
                }
            }
        }
    }
    
    /// <summary>
    /// Also called for air-kick enemy kills with the enemy as the key. The next landing's ground
    /// object therefore counts as a new source.
    /// </summary>
    void increaseCombo(GameObject touchingThis)
    {
        lastGameObjectGottenComboFrom = touchingThis;
        lastTimeGotCombo = Time.timeSinceLevelLoad;

        combo++;
        // Feedback starts at a combo of 2; a single landing counts silently.
        if (combo > 1)
        {
            ninjaScoreGUI.comboIncreased();

            levelController.addFloatingMessage(GlobalStates.NinjaComboXString + combo, FloatingMessageManager.FloatingMessageType.Combo, Mathf.Clamp01(combo / 10f));
        }
    }

    /// <summary>
    /// Returns the larger of the current horizontal velocity and targetRunSpeed, so writing it back
    /// never slows the body. For example, at a velocity of 25 and a target of 17.5 it returns 25.
    /// </summary>
    float getTargetSpeedXCapped()
    {
        float ret = 0;
        if (rigidbody2D.velocity.x > targetRunSpeed)
        {
            ret = rigidbody2D.velocity.x;
        }
        else
        {
            ret = targetRunSpeed;
        }

        return ret;
    }

    bool isAnyGroundCheckTouchingSuperGround()
    {
		return groundCheckLeft.isTouchingGround(superGroundLayerMask) || groundCheckCenter.isTouchingGround(superGroundLayerMask) || groundCheckRight.isTouchingGround(superGroundLayerMask);
    }

	bool isAnyGroundCheckTouchingGround()
    {
		return groundCheckLeft.isTouchingGround(whatIsSimpleGround) || groundCheckCenter.isTouchingGround(whatIsSimpleGround) || groundCheckRight.isTouchingGround(whatIsSimpleGround);
    }

	/// <summary>
	/// Prefers the centre check, then the left one, then the right one. It is called only after one
	/// of them reported ground.
	/// </summary>
	GameObject getGroundWeAreTouching()
    {
		GroundCheck touchingThis = null;

        if (groundCheckCenter.isTouchingGround(whatIsSimpleGround))
        {
			touchingThis = groundCheckCenter;
		}
        else if (groundCheckLeft.isTouchingGround(whatIsSimpleGround))
        {
			touchingThis = groundCheckLeft;
		}
        else
        {
			touchingThis = groundCheckRight;
		}

		return touchingThis.getWhatIAmTouching(whatIsSimpleGround);
    }

    /// <summary>
    /// Outside the hop windows the bonus drains in physics time. With a scalar of 1 and a 0.02 s
    /// step it falls by 0.02 per step, so a bonus of 2 is gone in 2 s, and it never goes below 0.
    /// </summary>
    void handleBunnySpeedDecrease()
    {
        // Bunny hop
        if (!(currentState.Equals(PlayerState.Jumping) && (jumpCount == 1)) && 
            !(currentState.Equals(PlayerState.Running) && (runningTimer <= timeForBunnyJump)))
        {
            bunnyJumpSpeed -= Time.deltaTime * decreaseBunnySpeedScalar;
        }


        if (bunnyJumpSpeed < 0)
        {
            bunnyJumpSpeed = 0;
        }
    }

    void handleGlideChanges()
    {
        RaycastHit2D potentialAngleHit =
                    Physics2D.Raycast(
                        groundCheckCenter.transform.position,
                        -Vector2.up,
                        Vector2.Distance(groundCheckCenter.transform.position, groundCheckCenter.lineEnding.position),
                        whatIsGround
                        );

        // Calculate the angle (relative to the ground)
        float angleGround = Vector2.Angle(potentialAngleHit.normal, Vector2.up);
        float dirGround = potentialAngleHit.normal.x * Vector2.up.y - Vector2.up.x * potentialAngleHit.normal.y;
        if (dirGround < 0)
        {
            angleGround *= -1;
        }


        if ((angleGround < -45) || (angleGround > 45))
        {
            angleGround = 0;
        }

        if (dirGround < 0)
        {
            angleGround = 360 + angleGround;
        }
    }

    /// <summary>
    /// Damped slope angle in degrees, positive downhill, used to scale the run target.
    /// </summary>
    float lastUsedAngle;

    float currentVelocity;
    public float smooth = 50.001f;
    public float distance = 5f;

    /// <summary>
    /// Set by every body-part collision and reported as the cause when the standstill check kills
    /// the character.
    /// </summary>
    public GameObject lastCollidedWith;



    /// <summary>
    /// Measures the slope under the centre check, damps it, derives targetRunSpeed from it and the
    /// bunny bonus, and applies that target to horizontal velocity. It does nothing while the
    /// component is disabled.
    /// </summary>
    void handleSpeedChanges()
    {
        if (!enabled)
        {
            return;
        }

        RaycastHit2D potentialAngleHit = 
            Physics2D.Raycast(
                groundCheckCenter.transform.position,
                -Vector2.up,
                Vector2.Distance(groundCheckCenter.transform.position, groundCheckCenter.lineEnding.position),
                whatIsGround
                );

        // Calculate the angle (relative to the ground)
        float angleGround = Vector2.Angle(potentialAngleHit.normal, Vector2.up);
        float dirGround = potentialAngleHit.normal.x * Vector2.up.y - Vector2.up.x * potentialAngleHit.normal.y;
        if (dirGround < 0)
        {
            angleGround *= -1;
        }

        calculateAngleWithDamp(angleGround);

        // Slopes within 3 degrees or beyond 45 use the flat target. For example, a damped angle of
        // 22.5 with runSpeed 15 and maxRunSpeed 20 gives 15 + 5 × 0.5 = 17.5, and -22.5 gives
        // 12.5.
        if (Mathf.Abs(lastUsedAngle) > 3 && Mathf.Abs(lastUsedAngle) <= 45)
        {
            if (fastRunOn)
            {
                targetRunSpeed = fastRunSpeed + (fastRunSpeedMax - fastRunSpeed) * (lastUsedAngle / 45.0f);
            }
            else
            {
                targetRunSpeed = runSpeed + (maxRunSpeed - runSpeed) * (lastUsedAngle / 45.0f);
            }
        }
        else if (fastRunOn)
        {
            targetRunSpeed = fastRunSpeed;
        }
        else
        {
            targetRunSpeed = runSpeed;
        }
        
        
        
        // The bunny-hop bonus is added on top of the slope target.
        targetRunSpeed += bunnyJumpSpeed;

        rigidbody2D.velocity = new Vector2(getTargetSpeedXCapped(), rigidbody2D.velocity.y);
		
    }

    /// <summary>
    /// Drops a reading of exactly 90 degrees and one equal to the current damped angle. SmoothDamp
    /// keeps its rate in dampXSpeedVelocity between calls, so lastUsedAngle moves only part of the
    /// way on each call.
    /// </summary>
    void calculateAngleWithDamp(float angle)
    {
        if (angle == 90 || angle == lastUsedAngle)
        {
            return;
        }

        lastUsedAngle = Mathf.SmoothDamp(lastUsedAngle, angle, ref dampXSpeedVelocity, dampXSmoothTime);        
    }

    void Update()
    {
        base.Update();


        if (iceAuraOn)
        {
            Collider2D[] enemyColliders = Physics2D.OverlapCircleAll(playerCenterTransform.position, iceAuraRadius, EnemyLayer);
            for (int i = 0; i < enemyColliders.Length; i++)
            {
            }
        }

        if (itemMagnetOn)
        {
            Collider2D[] collectablesColliders = Physics2D.OverlapCircleAll(
                playerCenterTransform.position,
                itemMagnetRadius,
                CollectableAllLayers);

            for (int i = 0; i < collectablesColliders.Length; i++)
            {
                Transform collectableTrans = collectablesColliders[i].transform;

                // For floating collectables without a coin component, the collider is taken to sit
                // on a child, so the parent is the object pulled in.
                if (collectableTrans.gameObject.layer == CollectableFloatingLayer && collectableTrans.GetComponent<NinjaCoinBehaviour>() == null)
                {
                    collectableTrans = collectableTrans.parent;
                }


                Debug.DrawLine(collectableTrans.position, playerCenterTransform.position, Color.red);

                CollectableBehaviour cb = collectableTrans.GetComponent<CollectableBehaviour>();

                // Keys are never pulled in by the magnet, and items already moving to the player
                // aren't started again. A collider whose object has no collectable behaviour is skipped.
                if (cb != null && !cb.isGettingSuckedByPlayer && cb.GetType() != typeof(SilverKeyBehaviour) && cb.GetType() != typeof(ChestKeyBehaviour))
                {
                    cb.suckToPlayer(playerCenterTransform, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Called 0.2 s after an attack ends. A new attack begun in the meantime keeps the flag up.
    /// </summary>
    public void disableIsAttacking()
    {
        if (!currentState.Equals(PlayerState.Attacking))
        {
            isAttacking = false;
        }
    }

    /// <summary>
    /// Enemy triggers only hurt the enemy during an attack; they never cost the player a life.
    /// </summary>
    void handleTriggerCollisionWithEnemy(GameObject collidedWithGameObject)
    {
        if (isAttacking)
        {
            EnemyBehaviour eb = collidedWithGameObject.GetComponent<EnemyBehaviour>();
            
            eb.gotHitAndMaybeDied(rigidbody2D.velocity.normalized, 0.8f);
        }
    }

    /// <summary>
    /// An enemy killed by an air kick resets the jump count, giving back the air jumps, and counts
    /// toward the combo.
    /// </summary>
    void enemyKillDropKickJumpReset(GameObject collidedWithGameObject)
    {
        if (currentState.Equals(PlayerState.Attacking) && currentAttackType.Equals(AttackType.AirKick))
        {
            jumpCount = 0;
            increaseCombo(collidedWithGameObject);
        }
    }

    /// <summary>
    /// Attacking, or the damage shield, turns enemy contact into a hit on the enemy. Otherwise the
    /// character loses a life, is pushed back and the enemy is told, if it has an EnemyBehaviour.
    /// </summary>
    void handleCollisionWithEnemy(GameObject collidedWithGameObject)
    {
        if (!currentState.Equals(PlayerState.Dead) && !currentState.Equals(PlayerState.LostLife))
        {
            if (isAttacking || damageShieldOn)
            {
                EnemyBehaviour eb = collidedWithGameObject.GetComponent<EnemyBehaviour>();
                eb.gotHitAndMaybeDied(rigidbody2D.velocity.normalized, 0.8f);

                enemyKillDropKickJumpReset(collidedWithGameObject);

            }
            else
            {
                currentState = PlayerState.LostLife;
                pushBackwards(pushedByEnemyForce);

                levelController.lostALife(collidedWithGameObject);
                EnemyBehaviour eb = collidedWithGameObject.GetComponent<EnemyBehaviour>();
                if (eb != null)
                {
                    eb.playerDied();
                }
            }
        }
    }

    /// <summary>
    /// Records the collided object first, then dispatches by layer only in the active states.
    /// </summary>
    public void CollisionEnter2DInBodypart(Collision2D collision)
    {
        lastCollidedWith = collision.gameObject;
        
        if (currentState.Equals(PlayerState.Jumping) ||
            currentState.Equals(PlayerState.Running) ||
            currentState.Equals(PlayerState.Attacking) ||
            currentState.Equals(PlayerState.Gliding))
        {
            if (collision.collider.gameObject.layer == ObstacleLayer)
            {
                handleCollisionWithObstacle(collision);
            }
            else if (collision.collider.gameObject.layer == EnemyLayer)
            {
                handleCollisionWithEnemy(collision.collider.gameObject);
            }
            else if (collision.collider.gameObject.layer == CollectableFloatingLayer || collision.collider.gameObject.layer == CollectableRigidLayer)
            {
                handleCollisionWithCollectable(collision.collider);
            }
        }

        // This path also runs in Idle, Dead and LostLife when the flag is set.
        if (isAbleToTakeCollectablesEvenIfIdle && collision.collider.gameObject.layer == CollectableRigidLayer)
        {
            handleCollisionWithCollectable(collision.collider);
        }

        
    }

    /// <summary>
    /// Looks for the collectable on the collider and then on its parent. Anything without one is
    /// ignored; otherwise the item is told it was touched and the level controller records it.
    /// </summary>
    void handleCollisionWithCollectable(Collider2D collider)
    {
        if (isDeadOrLostLife() && !isAbleToTakeCollectablesEvenIfIdle)
        {
            return;
        }

        CollectableBehaviour cb = collider.GetComponent<CollectableBehaviour>();

        if (cb == null)
        {
            // The collision happened with the collider that are on every item but the character on
            cb = collider.transform.parent.GetComponent<CollectableBehaviour>();
        }
        if (cb == null)
        {
            return;
        }

        cb.playerTouched();

        levelController.gotCollectable(cb);
    }

    public void TriggerExit2DInBodypart(Collider2D collider)
    {
    }

    /// <summary>
    /// Switches back only if the sprint layer is current, so calls in other layers have no effect.
    /// </summary>
    public void changeLayerToNormalCharIfNeeded()
    {
        if (gameObject.layer == SprintCharacterLayer)
        {
            changeLayerToNormalChar();
        }
    }

    void changeLayerToSprintChar()
    {
        levelController.SetLayerRecursively(gameObject, CharacterBehaviour.SprintCharacterLayer);
    }

    void changeLayerToNormalChar()
    {
        levelController.SetLayerRecursively(gameObject, CharacterBehaviour.CharacterLayer);
    }


    /// <summary>
    /// Only the most recently entered hole can restore the normal layer. After entering A, entering
    /// B and then leaving A, the sprint layer stays until B is left.
    /// </summary>
    int lastIDOfHole;
    public void enteredHole(int idOfHole)
    {
        lastIDOfHole = idOfHole;

        changeLayerToSprintChar();
    }

    public void exitedHole(int idOfHole)
    {
        if(lastIDOfHole == idOfHole)
        {
            changeLayerToNormalChar();
        }
    }

    /// <summary>
    /// Collectables are handled in any state, acid costs a life unless the acid shield is on, and
    /// obstacle triggers count only in the active states.
    /// </summary>
    public void TriggerEnter2DInBodypart(Collider2D collider)
    {
        if (collider.gameObject.layer == CollectableFloatingLayer || collider.gameObject.layer == CollectableRigidLayer)
        {
            handleCollisionWithCollectable(collider);
        }
        else if (collider.gameObject.layer == AcidLayer && !currentState.Equals(PlayerState.Dead) && !currentState.Equals(PlayerState.LostLife))
        {
            if (acidShieldOn)
            {
                return;
            }

            currentState = PlayerState.LostLife;
            pushBackwards();
            levelController.lostALife(collider.gameObject);
        }
        else if (collider.gameObject.layer == EnemyLayer)
        {
            handleTriggerCollisionWithEnemy(collider.gameObject);
        }

        if (currentState.Equals(PlayerState.Jumping) ||
            currentState.Equals(PlayerState.Running) ||
            currentState.Equals(PlayerState.Attacking) ||
            currentState.Equals(PlayerState.Gliding))
        {
            if (collider.gameObject.layer == ObstacleLayer)
            {
                handleCollisionWithObstacleCollider(collider);
            }
        }
    }

    /// <summary>
    /// Triggers on the root object go through the same handler as those reported by body parts.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collider) {
		TriggerEnter2DInBodypart(collider);
    }

    void resetJumpingCooldown()
    {
        jumpingGroundedTimer = 0.2f;
    }

    public void printStateInfo()
    {
    }

    bool collidedWithObstacle(Collision2D collision)
    {
        return collision.collider.gameObject.layer == ObstacleLayer;
    }


    /// <summary>
    /// Starts the queued chain step, but only on the ground.
    /// </summary>
    public void kickAttackAlmostDone()
    {
        if (hasClickedAttackWhileKicking && grounded)
            
        {
            currentState = PlayerState.Attacking;
            hasClickedAttackWhileKicking = false;
        }
    }

    /// <summary>
    /// Ends a kick. On the ground it returns to Running; in the air it resumes Jumping with the
    /// skip flag, so no new jump is counted.
    /// </summary>
    public void kickAttackAnimationLastFrame()
    {
        hasClickedAttackWhileKicking = false;
        Invoke(GlobalStates.disableIsAttackingString, 0.2f);
        anim.SetBool(GlobalStates.isInAttackStateString, false);

        if (currentState.Equals(PlayerState.Dead) || currentState.Equals(PlayerState.LostLife))
        {
            return;
        }

        if (grounded)
        {
            currentState = PlayerState.Running;
        }
        else
        {
            switchToJumpingSkipLogic = true;
            currentState = PlayerState.Jumping;
            switchToJumpingSkipLogic = false;
        }
    }

    /// <summary>
    /// If another attack was queued the state is left alone so the chain can continue; the queue
    /// flag is cleared either way.
    /// </summary>
    public void attackAnimationLastFrame()
    {
        if (!hasClickedAttackWhileKicking)
        {
            if (currentState.Equals(PlayerState.Dead) || currentState.Equals(PlayerState.LostLife))
            {
                return;
            }

            currentState = PlayerState.Running;
        }

        hasClickedAttackWhileKicking = false;
    }

    /// <summary>
    /// At most one push per second. A call with the default force of 0 applies no force but still
    /// starts the one-second window.
    /// </summary>
    void pushBackwards(float force = 0)
    {
        if (Mathf.Abs(lastTimePushedBack - Time.timeSinceLevelLoad) < 1)
        {
            return;
        }
        lastTimePushedBack = Time.timeSinceLevelLoad;

        Vector2 forceMultiplier = new Vector2(1, 0.5f);
        rigidbody2D.AddForce(new Vector2(force * -1f * forceMultiplier.x, force * forceMultiplier.y));
        
    }


	/// <summary>
	/// Hits the enemy when the state is Attacking; unlike the contact handlers it does not use
	/// isAttacking.
	/// </summary>
	public void detectedEnemy(GameObject enemy)
    {
		if (currentState.Equals(PlayerState.Attacking))
        {
			EnemyBehaviour eb = enemy.GetComponent<EnemyBehaviour>();
            eb.gotHitAndMaybeDied(rigidbody2D.velocity.normalized, 0.8f);
		}
    }

    public bool isTouchingSuperGround()
    {
        return isAnyGroundCheckTouchingSuperGround();
    }

    /// <summary>
    /// Both coroutines wait for the active powerup's cancelActions to finish and differ only in the
    /// second flag they pass.
    /// </summary>
    public IEnumerator cancelActivePowerupAndDestroy()
    {
        if (activePowerup != null)
        {
            yield return StartCoroutine(activePowerup.cancelActions(false, true));
        }
    }
    public IEnumerator cancelActivePowerup()
    {
        if (activePowerup != null)
        {
            yield return StartCoroutine(activePowerup.cancelActions(false, false));
        }
    }

    public bool isDeadOrLostLife()
    {
        return currentState.Equals(PlayerState.Dead) || currentState.Equals(PlayerState.LostLife);
    }

    [HideInInspector]
    public bool isInCart;

    public CartBehaviour lastCart;
    
    /// <summary>
    /// The run animation is switched off while in the cart, and Running_EnterState keeps it off.
    /// </summary>
    public void enteredCart()
    {
        isInCart = true;
        anim.SetBool(GlobalStates.setRunningString, false);
    }

    /// <summary>
    /// The null check covers a call made before Start has found the animator.
    /// </summary>
    public void exitedCart()
    {
        isInCart = false;
        if (anim != null)
        {
            anim.SetBool(GlobalStates.setRunningString, true);
        }
    }

    Bodypart[] parts;

    /// <summary>
    /// Switches the body parts, inactive ones included, together with the effects object.
    /// </summary>
    public void setBodypartsActive(bool setTo)
    {
        for (int i = 0; i < parts.Length; i++)
        {
            parts[i].gameObject.SetActive(setTo);
        }

        effects.SetActive(setTo);
    }

    public GameObject effects;

    /// <summary>
    /// Disabling the body colliders and making the body kinematic stops both collision callbacks
    /// and physics movement.
    /// </summary>
    public void setPlayerInPassiveState()
    {
        foreach (var col in bodyColliders)
        {
            col.enabled = false;
        }

        rigidbody2D.isKinematic = true;
    }
}
