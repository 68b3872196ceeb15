/*
 * Drives one jump attempt of a jointed hero model as a state machine keyed on the jumpState
 * string. The first doJump enters "prepare", or "prepareRotate" on a horizontal bar, and
 * LateUpdate times the crouch and the wind-up rotation. The second doJump enters "standUpToJump";
 * LateUpdate then switches to "jump", applies the takeoff impulse and schedules "jumpFull" 0.3
 * seconds later. While airborne, setFlipState starts, queues or ends flips by setting the
 * rigidbody's angular velocity, and Update counts rotations and turns twists in half-turn steps.
 * The attempt ends in successLanding, which checks the foot and body angle and reports to the
 * level manager, or in ragdollOn, which hands the motion to separate ragdoll parts and enters
 * "fall"; setup must run first, since it stores the pivot, side and facing that later steps read.
 */
using UnityEngine;
using System;

public class flipController : MonoBehaviour
{
    /// <summary>
    /// Base angular speed for each flip number, indexed by the value passed to doFlip; every number
    /// sent through setFlipState or queued before takeoff must be a valid index here.
    /// </summary>
    public float[] speedFlip;
    public Animator heroAnimator;
    public  Rigidbody rigidbodyTaz;
    /// <summary>
    /// Ground height used to place the landing foot's pin and to compute the drop height reported
    /// on landing.
    /// </summary>
    [HideInInspector]
    public float targetOnGandY;
    /// <summary>
    /// Counts accepted doJump calls in the current attempt: 1 starts the crouch or wind-up, 2
    /// starts the stand-up, and higher values match no case; only resetJump sets it back to 0.
    /// </summary>
    int currentJumpTouch;
    [HideInInspector]
    public int currentFlip = 50;
    /// <summary>
    /// Phase of the attempt: empty before the first touch, then "prepare", "prepareRotate",
    /// "standUpToJump", "jump", "jumpFull", and finally "success" or "fall"; Update, FixedUpdate
    /// and LateUpdate all switch on it.
    /// </summary>
    string jumpState = String.Empty;
    /// <summary>
    /// World point the foot is held to; each pinning step shifts transformPart[1] by how far part 9
    /// (or part 5 after a left-foot landing) has drifted from it in x and y.
    /// </summary>
    Vector3 pinnedFootPoint;
    /// <summary>
    /// Flip pressed while a twist was running, started when the twist reaches its next half turn;
    /// 50 means none is waiting.
    /// </summary>
    int currentFlipAfterTwist = 50;
    /// <summary>
    /// ragdollOn makes the first 11 of these dynamic and gives them the last recorded hero
    /// velocity.
    /// </summary>
    public Rigidbody[] rigidbodyPartRagdoll = new Rigidbody[11];
    /// <summary>
    /// ragdollOn copies the positions and rotations of the first 21 parts into transformPartRagdoll
    /// index by index, so both arrays must list matching parts in the same order.
    /// </summary>
    public Transform[] transformPart = new Transform[21];
    public Transform[] transformPartRagdoll = new Transform[23];
    [HideInInspector]
    public byte numberTouch;
    [HideInInspector]
    public Quaternion basicQuartion;
    /// <summary>
    /// Multiplier on every flip's angular speed; Start adds a stat-based bonus to the Inspector
    /// value.
    /// </summary>
    public float flipSpeed;
    /// <summary>
    /// Takeoff velocity change along the body's down axis for a standing start, set once in Start.
    /// </summary>
    float jumpPower;

    /// <summary>
    /// Seconds spent in the current timed phase; "prepare" ends once it reaches 0.65.
    /// </summary>
    float timer;
    /// <summary>
    /// Wind-up rotation speed in degrees per second; it starts at 1 and grows by 100 each second
    /// during "prepareRotate".
    /// </summary>
    float prepareRotateSpeed;
    /// <summary>
    /// Copied from the rigidbody velocity on every LateUpdate while an attempt is running, so
    /// ragdollOn can pass the body's last motion on to the ragdoll.
    /// </summary>
    [HideInInspector]
    public Vector3 forceVector;

    /// <summary>
    /// Pivot for the wind-up rotation and origin for the landing distances passed to heroLanding;
    /// set from setup's startPoint.
    /// </summary>
    Vector3 rotatePoint;
    ParticleSystem bloodEffect;
    [HideInInspector]
    public Vector3 collisionPoint;
    ParticleSystem landingEffect;
    /// <summary>
    /// Compared only with "left"; every other value takes the opposite-facing branches.
    /// </summary>
    [HideInInspector]
    public string startDirection;
    /// <summary>
    /// Sign of the flip, which scales flip speed and takeoff torque; paired with startDirection it
    /// also picks between mirrored animations.
    /// </summary>
    [HideInInspector]
    public float flipDirection;
    /// <summary>
    /// Axis for the wind-up rotation around rotatePoint; its sign follows the starting side and is
    /// reversed for the horizontal bar.
    /// </summary>
    Vector3 sidDownRotateDirection;
    /// <summary>
    /// Side string given to setup, kept so that swapStance and the bar takeoff in addForce can
    /// reuse it.
    /// </summary>
    string startColliderSide;
    /// <summary>
    /// Colliders that become solid only when "jumpFull" is reached, 0.3 seconds after takeoff.
    /// </summary>
    public BoxCollider[] successColliders = new BoxCollider[2];
    [HideInInspector]
    public bool isHandStay;
    public bool isHorizontalbar;
    public bool dontRotate;
    /// <summary>
    /// Set when setup changes stance while the object is inactive, so that Start plays the matching
    /// stay animation instead.
    /// </summary>
    bool resetStayAnim;
    float prevFlipSpeed;
    float currentStartFlipSpeed;
    /// <summary>
    /// Flip number pressed before the body was airborne; doFlipAfterJumpFull marks it as waiting,
    /// and addForce schedules it 0.2 seconds after takeoff.
    /// </summary>
    int numberFlipAfterJumpFull;
    bool doFlipAfterJumpFull;
    /// <summary>
    /// Rotations counted in Update; flipCalc blocks a second count until the body has turned past
    /// 25 degrees with part 1 above part 9.
    /// </summary>
    int flipCount;
    bool flipCalc;
    /// <summary>
    /// When true, a crash plays no blood effect; successLanding sets it before every crash it
    /// triggers.
    /// </summary>
    public bool bloodEffectOff;
    /// <summary>
    /// When true, doJump ignores all input.
    /// </summary>
    [HideInInspector]
    public bool finalLanding;
    /// <summary>
    /// When true, an otherwise good landing goes to fallOn instead of being reported to
    /// heroLanding.
    /// </summary>
    [HideInInspector]
    public bool groundLanding;
    /// <summary>
    /// True while a twist (flip 5) turns the body about its own Y axis; currentTwistAngle counts
    /// the degrees turned in the current half turn, from 0 to 180.
    /// </summary>
    bool inTwist;
    float currentTwistAngle;
    /// <summary>
    /// Compared with "rightFoot" in successLanding to choose which foot is checked and pinned; any
    /// other value uses the left-foot parts.
    /// </summary>
    public string nameFoot;
    bool rightFoot;
    /// <summary>
    /// Seconds the standing or hand-stand wind-up lasts before doJump is called automatically;
    /// LateUpdate sets it from direction and stance.
    /// </summary>
    float prepareRotateRange;
    float prepareRotateTimer;


    /// <summary>
    /// Reads the stats only here, so later stat changes do not alter this hero's flip speed or jump
    /// power. Example: a jumpPower stat of 4 gives 55 + 4 * 4 * 0.5 = 63, and a flipSpeed stat of
    /// 10 adds 0.55.
    /// </summary>
    void Start()
    {
        prepareRotateSpeed = 1;
        // Detaches the ragdoll root from its parent so it is positioned in world space, apart from
        // the animated hero.
        transformPartRagdoll[0].parent = null;
        bloodEffect = GameObject.Find("bloodEffect").GetComponent<ParticleSystem>();
        landingEffect = GameObject.Find("landingEffect").GetComponent<ParticleSystem>();
        // Unity clamps the angular velocity magnitude to this value, so a flip speed computed
        // above 10 radians per second in doFlip is cut back to 10.
        rigidbodyTaz.maxAngularVelocity = 10;

        if (resetStayAnim)
        {
            resetStayAnim = false;
            if (isHandStay)
            {
                heroAnimator.Play("handStay");
            }
            else
            {
                heroAnimator.Play("stay");
            }
        }
        if (isHorizontalbar)
            heroAnimator.Play("horizontalBarStay");
        // In jump-help mode the player's stats are ignored and fixed values are used.
        if (!levelManager.currentLevelManager.inJumpHelp)
        {
            flipSpeed += globalManager.pkGameData.stats.flipSpeed * 0.055f;
            jumpPower = 55f;
            jumpPower += globalManager.pkGameData.stats.jumpPower * globalManager.pkGameData.stats.jumpPower * 0.5f;
        }
        else
        {
            flipSpeed += 0.055f;
            jumpPower = 55f;
        }
    }

    /// <summary>
    /// Places and orients the hero at startPoint. Standing and hand-stand offsets depend on
    /// colliderSide and startDirection, while the bar hangs the body straight below startPoint.
    /// Stance changes act only when handStay differs from isHandStay, so repeating a call with the
    /// same stance only repositions the hero.
    /// </summary>
    public void setup(Vector3 startPoint, string colliderSide, bool handStay)
    {
        startColliderSide = colliderSide;
        if (!isHorizontalbar)
        {
            if (colliderSide == "leftSide")
            {
                Vector3 newPos = new Vector3(startPoint.x - 0.1099f, startPoint.y + 2.20075f, transform.position.z);
                // A hand-stand start is placed 1.156 lower than a standing one.
                if (handStay)
                {
                    newPos = new Vector3(newPos.x, newPos.y - 1.156f, transform.position.z);
                }
                transform.position = newPos;
                sidDownRotateDirection = new Vector3(0, 0, 1);
            }
            if (colliderSide == "rightSide")
            {
                Vector3 newPos = new Vector3(startPoint.x - 0.1581f, startPoint.y + 2.20075f, transform.position.z);
                if (handStay)
                {
                    newPos = new Vector3(newPos.x, newPos.y - 1.156f, transform.position.z);
                }
                transform.position = newPos;
                sidDownRotateDirection = new Vector3(0, 0, -1);
            }
            // Facing yaw is -90 or 90 by startDirection and reversed for a hand-stand start;
            // basicQuartion gets the upright landing rotation that matches it.
            if (startDirection == "left")
            {
                if (!handStay)
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, -90, transform.localEulerAngles.z);
                else
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 90, transform.localEulerAngles.z);
                transform.position = new Vector3(transform.position.x + 0.268f, transform.position.y, transform.position.z);
                basicQuartion = new Quaternion(1, 0, 0, 0);
            }
            else
            {
                if (!handStay)
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 90, transform.localEulerAngles.z);
                }
                else
                {
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, -90, transform.localEulerAngles.z);
                    if (colliderSide == "rightSide")
                    {
                        transform.position = new Vector3(transform.position.x - 0.04f, transform.position.y, transform.position.z);
                    }
                }
                basicQuartion = new Quaternion(0, 0, 1, 0);
            }
            rotatePoint = startPoint;
            // Entering a hand-stand turns parts 14 and 17 into triggers and rolls the body 180
            // degrees about Z, and leaving undoes both; the stay animation plays now only if the
            // object is active, and otherwise waits for Start through resetStayAnim.
            if (handStay)
            {
                if (!isHandStay)
                {
                    transformPart[14].GetComponent<CapsuleCollider>().isTrigger = true;
                    transformPart[17].GetComponent<CapsuleCollider>().isTrigger = true;
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 180);
                    if (gameObject.activeSelf)
                    {
                        heroAnimator.Play("handStay");
                    }
                    else
                    {
                        resetStayAnim = true;
                    }
                    isHandStay = handStay;
                }
            }
            else
            {
                if (isHandStay)
                {
                    transformPart[14].GetComponent<CapsuleCollider>().isTrigger = false;
                    transformPart[17].GetComponent<CapsuleCollider>().isTrigger = false;
                    transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0);
                    if (gameObject.activeSelf)
                    {
                        heroAnimator.Play("stay");
                    }
                    else
                    {
                        resetStayAnim = true;
                    }
                    isHandStay = handStay;
                }
            }

        }
        else
        {
            // On the bar, parts 14 and 17 start as triggers; setJumpFull makes them solid again
            // after takeoff.
            transformPart[14].GetComponent<CapsuleCollider>().isTrigger = true;
            transformPart[17].GetComponent<CapsuleCollider>().isTrigger = true;
            transform.position = new Vector3(startPoint.x, startPoint.y - 1.10498f, startPoint.z);
            if (startDirection == "left")
            {
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, -90, transform.localEulerAngles.z);
                basicQuartion = new Quaternion(1, 0, 0, 0);
            }
            else
            {
                transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, 90, transform.localEulerAngles.z);
                basicQuartion = new Quaternion(0, 0, 1, 0);
			}

			// For the same side, the wind-up axis here has the opposite sign to the standing case.
			if (colliderSide == "leftSide")
			{
				sidDownRotateDirection = new Vector3(0, 0, -1);
			}
			if (colliderSide == "rightSide")
			{
				sidDownRotateDirection = new Vector3(0, 0, 1);
			}

			rotatePoint = startPoint;
        }
    }

    /// <summary>
    /// Re-runs setup with the stored pivot and side, so it must follow an earlier setup call; the
    /// stance changes only when isHand differs from the current stance.
    /// </summary>
    public void swapStance(bool isHand)
    {
        setup(rotatePoint, startColliderSide, isHand);
    }

    /// <summary>
    /// Replaces any current spin with a pure Z spin of speedFlip[flipNumber] * flipDirection *
    /// flipSpeed, scaled by 0.75 for a twist (flip 5) in one direction relative to startDirection.
    /// Example: a left start with positive flipDirection, speedFlip value 8 and flipSpeed 1 gives a
    /// twist of 8 * 1 * 1 * 0.75 = 6 radians per second.
    /// </summary>
    void doFlip(int flipNumber)
    {
        heroAnimator.SetInteger("flipNumber", flipNumber);
        rigidbodyTaz.angularVelocity = Vector3.zero;
        prevFlipSpeed = flipSpeed;
        float flipMul = 1;
        if (currentFlip == 5)
        {
            if (startDirection == "left")
            {
                if (flipDirection > 0)
                    flipMul *= 0.75f;
            }
            else
            {
                if (flipDirection < 0)
                    flipMul *= 0.75f;
            }
        }
        // The starting speed is kept so that a release in setFlipState can slow the spin to a
        // fraction of it.
        currentStartFlipSpeed = speedFlip[flipNumber] * flipDirection * flipSpeed * flipMul;
        rigidbodyTaz.angularVelocity = new Vector3(0, 0, currentStartFlipSpeed);
        // Clears the waiting flag once a queued flip has started, so a later release goes through
        // the normal end-of-flip path instead of the cancel path.
        if (doFlipAfterJumpFull)
        {
            flipSpeed = prevFlipSpeed;
            doFlipAfterJumpFull = false;
        }
        // Clears both exit flags so the flip animation is not overridden by a previous release.
        heroAnimator.SetBool("out", false);
        heroAnimator.SetBool("outBack", false);
        heroAnimator.SetBool("flip", true);
    }

    /// <summary>
    /// Each accepted call advances the attempt by one touch; calls after "fall", after "success" or
    /// with finalLanding set do nothing.
    /// </summary>
    public void doJump()
    {
        if (jumpState != "fall" && !finalLanding && jumpState != "success")
        {
            timer = 0f;
            currentJumpTouch++;
            heroAnimator.SetBool("landing", false);
            switch (currentJumpTouch)
            {
                case 1:
                    if (!isHorizontalbar)
                    {
                        // The position of part 9 at this moment becomes the point the crouch holds
                        // fixed.
                        pinnedFootPoint = transformPart[9].position;

                        if (!isHandStay)
                        {
                            // "sidDown" plays when a left start has negative flipDirection or
                            // another start has positive flipDirection; the other two pairs play
                            // "sidDownFront".
                            if (startDirection == "left")
                            {
                                if (flipDirection < 0)
                                    heroAnimator.SetBool("sidDown", true);
                                else
                                    heroAnimator.SetBool("sidDownFront", true);
                            }
                            else
                            {
                                if (flipDirection < 0)
                                    heroAnimator.SetBool("sidDownFront", true);
                                else
                                    heroAnimator.SetBool("sidDown", true);
                            }
                        }
                        else
                        {
                            heroAnimator.SetBool("prepareJumpWithHand", true);
                        }
                        jumpState = "prepare";
                    }
                    else
                    {
                        heroAnimator.SetBool("legUp", true);
                        jumpState = "prepareRotate";
                    }
                    break;
                case 2:
                    if(isHorizontalbar || dontRotate)
                        flipRecorder.instance.resizeFrames = false;
                    jumpState = "standUpToJump";
                    // Re-pins at the current position of part 9, because the wind-up rotation has
                    // moved it away from the crouch pin.
                    pinnedFootPoint = transformPart[9].position;
                    // The animator was disabled at the end of "prepare" to freeze the crouch pose;
                    // it is turned back on for the jump animation.
                    heroAnimator.enabled = true;
                    heroAnimator.SetBool("jump", true);
                    heroAnimator.SetBool("sidDown", false);
                    heroAnimator.SetBool("sidDownFront", false);
                    levelManager.currentLevelManager.audioSources[0].playClip(8, 0.05f);
                    flipRecorder.instance.recordAudioEffect(8, 0.05f);
                    break;
            }

        }
    }

    /// <summary>
    /// touchUp false is a press and true is a release. A press while airborne starts the flip at
    /// once, or during a twist waits for the next half turn; a press before "jump" is queued for
    /// addForce. Nothing changes after "fall" or "success".
    /// </summary>
    public void setFlipState(bool touchUp, int numberFlip)
    {
        if (jumpState != "fall" && jumpState != "success")
        {
            if (!touchUp)
            {
                if (jumpState == "jump" || jumpState == "jumpFull")
                {
                    if (!inTwist)
                    {
                        if (numberFlip == 5)
                        {
                            inTwist = true;
                        }
                        currentFlip = numberFlip;
                        doFlip(numberFlip);
                    }
                    else
                    {
                        currentFlipAfterTwist = numberFlip;
                    }
                }
                else
                {
                    numberFlipAfterJumpFull = numberFlip;
                    doFlipAfterJumpFull = true;
                }
            }
            else
            {
                // A release ends only the flip whose number matches currentFlip; releasing any
                // other button changes nothing.
                if ((jumpState == "jump" || jumpState == "jumpFull") && !doFlipAfterJumpFull)
                {
                    if (!inTwist)
                    {
                        if (numberFlip == currentFlip)
                        {
                            heroAnimator.SetBool("flip", false);
                            // The exit animation uses the same mirrored pairing as the crouch: a
                            // left start with negative flipDirection, or another start with
                            // positive flipDirection, plays "outBack".
                            if (startDirection == "left")
                            {
                                if (flipDirection < 0)
                                    heroAnimator.SetBool("outBack", true);
                                else
                                    heroAnimator.SetBool("out", true);
                            }
                            else
                            {
                                if (flipDirection < 0)
                                    heroAnimator.SetBool("out", true);
                                else
                                    heroAnimator.SetBool("outBack", true);
                            }
                            // After a release the spin keeps 35 percent of its starting speed, or
                            // 55 percent when the number is 50, as when a twist ends with no
                            // button held. Example: a start of -9 radians per second slows to
                            // -3.15.
                            if (numberFlip != 50)
                                rigidbodyTaz.angularVelocity = new Vector3(0, 0, currentStartFlipSpeed * 0.35f);
                            else
                                rigidbodyTaz.angularVelocity = new Vector3(0, 0, currentStartFlipSpeed * 0.55f);
                            currentFlip = 50;
                            currentFlipAfterTwist = 50;
                        }
                    }
                    else
                    {
                        // A release during a twist only clears the flip numbers; Update sees that
                        // currentFlip is no longer 5 at the next half turn and ends the twist
                        // there.
                        currentFlip = 50;
                        currentFlipAfterTwist = 50;
                    }
                }
                else if (doFlipAfterJumpFull)
                {
                    // A release before takeoff drops the queued flip and cancels invokeFlipAfter
                    // if addForce has already scheduled it.
                    doFlipAfterJumpFull = false;
                    CancelInvoke("invokeFlipAfter");
                }
            }
        }
    }

    /// <summary>
    /// Passes jump input on only while the hero has not fallen; doJump repeats this check and adds
    /// its own.
    /// </summary>
    public void setJump()
    {
        if (jumpState != "fall")
        {
            doJump();
        }
    }

    void Update()
    {
        if ((jumpState == "jump" || jumpState == "jumpFull") )
        {
            // A rotation counts when transformPart[1]'s world Z angle enters the band above 0 and
            // below 25 degrees while flipCalc is clear. Example: angles 350, 12 and 30 with part 1
            // above part 9 count one flip at 12 and re-arm at 30.
            if (transformPart[1].eulerAngles.z > 0)
            {
                if (transformPart[1].eulerAngles.z < 25 && !flipCalc)
                {
                    flipCount++;
                    flipCalc = true;
                }
            }
            if (transformPart[1].eulerAngles.z > 25)
            {
                if (transformPart[1].position.y > transformPart[9].position.y && flipCalc)
                {
                    flipCalc = false;
                }
            }

            // The twist turns part 1 about its local Y axis at 400 degrees per second. At
            // 0.02-second frames that is 8 degrees, so from 176 the step is clipped to 4 to land
            // exactly on 180.
            if (inTwist)
            {
                float mulSpeed = 400 * Time.deltaTime;
                if (currentTwistAngle + mulSpeed > 180)
                {
                    mulSpeed = 180 - currentTwistAngle;
                    currentTwistAngle = 0;
                    // Each completed half turn swaps basicQuartion between the two upright landing
                    // rotations, keeping the landing target matched to the body's facing.
                    if (basicQuartion.x > 0.1f)
                    {
                        basicQuartion = new Quaternion(0, 0, 1, 0);
                    }
                    else
                    {
                        basicQuartion = new Quaternion(1, 0, 0, 0);
                    }
                    // While flip 5 is still held the twist runs on through further half turns.
                    // Once currentFlip changes, the clipped last step is applied here and
                    // setFlipState either ends the flip or starts the flip pressed during the
                    // twist.
                    if (currentFlip != 5)
                    {
                        inTwist = false;
                        transformPart[1].Rotate(new Vector3(0, 1, 0), mulSpeed);
                        if (currentFlipAfterTwist == 50)
                        {
                            setFlipState(true, currentFlip);
                        }
                        else
                        {
                            setFlipState(false, currentFlipAfterTwist);
                        }
                    }
                }
                else
                {
                    currentTwistAngle += mulSpeed;
                }
                // When the twist has just ended above, inTwist is false, so its final step is not
                // applied twice.
                if (inTwist)
                    transformPart[1].Rotate(new Vector3(0, 1, 0), mulSpeed);
            }
        }
        // The same foot pinning runs here, in FixedUpdate and in LateUpdate, so the foot is
        // corrected around both the animation and physics steps. Example: part 9 at (2.1, 0.9)
        // with the pin at (2.0, 1.0) moves part 1 by -0.1 in x and +0.1 in y; z never changes.
        if (jumpState == String.Empty) return;
        switch (jumpState)
        {
            case "prepare":
                if (timer < 0.65f && !isHandStay)
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                break;
            case "standUpToJump":
                transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                break;
            // In "success" the pinned part follows the landing foot: part 9 after a right-foot
            // landing, part 5 otherwise.
            case "success":
                if (rightFoot)
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                else
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[5].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[5].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                break;
        }


    }

    /// <summary>
    /// Repeats Update's pinning at the physics rate; "prepare" stops pinning once timer reaches
    /// 0.65, and a hand-stand crouch is never pinned.
    /// </summary>
    void FixedUpdate()
    {
        if (jumpState == String.Empty) return;
        switch (jumpState)
        {
            case "prepare":
                if (timer < 0.65f && !isHandStay)
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                break;
            case "standUpToJump":
                transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                break;
            case "success":
                if (rightFoot)
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                else
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[5].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[5].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                break;
        }
    }

    /// <summary>
    /// Advances the timed phases: it ends the crouch, runs the wind-up, detects the moment of
    /// takeoff and eases the landed body upright.
    /// </summary>
    void LateUpdate()
    {
        if (jumpState == String.Empty) return;

        forceVector = rigidbodyTaz.velocity;
        switch (jumpState)
        {
            case "prepare":
                if (timer < 0.65f)
                {
                    if (!isHandStay)
                    {
                        transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                    }
                    timer += Time.deltaTime;
                }
                else
                {
                    // At 0.65 seconds the animator is disabled to freeze the crouch pose, and the
                    // wind-up length is chosen: 1.3 or 1.1 seconds standing, 1.05 or 0.95 on
                    // hands, for a left or other start.
                    timer = 0;
                    heroAnimator.enabled = false;
                    if (startDirection == "left")
                    {
                        if (!isHandStay)
                            prepareRotateRange = 1.3f;
                        else
                            prepareRotateRange = 1.05f;
                    }
                    else
                    {
                        if (!isHandStay)
                            prepareRotateRange = 1.1f;
                        else
                            prepareRotateRange = 0.95f;
                    }
                    jumpState = "prepareRotate";
                }
                break;
            case "prepareRotate":
                // With dontRotate set nothing runs in this phase, so the next doJump has to come
                // from input.
                if(!dontRotate)
                {
                    if (!isHorizontalbar)
                    {
                        // The wind-up speeds up steadily: each frame adds 100 * dt to the speed
                        // and turns speed * dt * 1.3 degrees. At 0.02-second frames the first step
                        // is about 0.08 degrees, and after 1.3 seconds the speed is about 131, or
                        // about 3.4 degrees per frame.
                        if (prepareRotateTimer < prepareRotateRange)
                        {
                            prepareRotateTimer += Time.deltaTime;
                            prepareRotateSpeed += 100 * Time.deltaTime;
                            float movSpeed = prepareRotateSpeed * Time.deltaTime * 1.3f;
                            transformPart[1].RotateAround(rotatePoint, sidDownRotateDirection, movSpeed);
                        }
                        else
                        {
                            doJump();
                        }
                    }
                    else
                    {
                        // On the bar the body swings at 230 degrees per second until a second
                        // touch. legUp is set in the 130 to 140 degree window and cleared in the
                        // 270 to 280 window; a window is never skipped while a frame turns less
                        // than 10 degrees, which holds for frames under about 0.043 seconds.
                        transformPart[1].RotateAround(rotatePoint, sidDownRotateDirection, 230 * Time.deltaTime);
                        if (transformPart[1].localEulerAngles.z > 130 && transformPart[1].localEulerAngles.z < 140)
                        {
                            if (!heroAnimator.GetBool("legUp"))
                            {
                                heroAnimator.SetBool("legUp", true);
                            }
                        }
                        if (transformPart[1].localEulerAngles.z > 270 && transformPart[1].localEulerAngles.z < 280)
                        {
                            if (heroAnimator.GetBool("legUp"))
                            {
                                heroAnimator.SetBool("legUp", false);
                            }
                        }
                    }
                }
                break;
            case "standUpToJump":
                // Standing, takeoff waits until part 6's local X angle reaches 55 degrees as the
                // animation straightens; hand-stand and bar starts take off on the first frame of
                // this phase.
                if (!isHandStay && !isHorizontalbar)
                {
                    if (transformPart[6].localEulerAngles.x < 55)
                    {
                        transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                    }
                    else
                    {
                        transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                        // The state becomes "jump" before addForce, and "jumpFull" follows 0.3
                        // seconds later; until then successLanding ignores contacts and ragdollOn
                        // does nothing, since neither accepts "jump".
                        jumpState = "jump";
                        Invoke("setJumpFull", 0.3f);
                        addForce();
                    }



                }
                else
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                    jumpState = "jump";
                    Invoke("setJumpFull", 0.3f);
                    addForce();
                }

                break;
            case "success":
                // Eases toward basicQuartion by a factor of 2 * dt per frame, for example 4
                // percent of the remaining angle at 0.02-second frames, while the landing foot
                // stays pinned.
                transformPart[1].rotation = Quaternion.Lerp(transformPart[1].rotation, basicQuartion, 2 * Time.deltaTime);
                if (rightFoot)
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                else
                {
                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[5].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[5].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                }
                timer += Time.deltaTime;
                break;
        }

    }

    /// <summary>
    /// Marks the body as fully airborne, 0.3 seconds after takeoff, from which point successLanding
    /// and ragdollOn act on contacts; the success colliders become solid, and so do parts 14 and 17
    /// for hand-stand and bar starts.
    /// </summary>
    void setJumpFull()
    {
        jumpState = "jumpFull";
        successColliders[0].isTrigger = false;
        successColliders[1].isTrigger = false;
        if (isHandStay)
        {
            transformPart[14].GetComponent<CapsuleCollider>().isTrigger = false;
            transformPart[17].GetComponent<CapsuleCollider>().isTrigger = false;
        }
        if (isHorizontalbar)
        {
            transformPart[14].GetComponent<CapsuleCollider>().isTrigger = false;
            transformPart[17].GetComponent<CapsuleCollider>().isTrigger = false;
        }
    }

    /// <summary>
    /// Clears the touch count, timer and wind-up speed and removes drag, so the next attempt starts
    /// from its first touch; jumpState is left unchanged.
    /// </summary>
    public void resetJump()
    {
        timer = 0;
        currentJumpTouch = 0;
        prepareRotateSpeed = 1;
        rigidbodyTaz.drag = 0;
        rigidbodyTaz.angularDrag = 0;
        heroAnimator.SetBool("sidDown", false);
        heroAnimator.SetBool("jump", false);
        heroAnimator.SetBool("out", false);
        heroAnimator.SetBool("flip", false);
    }

    /// <summary>
    /// ForceMode.VelocityChange adds each vector straight to the velocity, ignoring mass. A
    /// standing start is pushed along part 1's down axis by jumpPower and spun by 5 * flipDirection
    /// about Z, a hand-stand start is pushed 30 along its up axis, and the bar gives a sideways
    /// push of 60.
    /// </summary>
    void addForce()
    {
        rigidbodyTaz.isKinematic = false;
        if (!isHorizontalbar)
        {
            if (!isHandStay)
                rigidbodyTaz.AddForce(-transformPart[1].up * jumpPower, ForceMode.VelocityChange);
            else
                rigidbodyTaz.AddForce(transformPart[1].up * 30, ForceMode.VelocityChange);
            rigidbodyTaz.AddTorque(new Vector3(0, 0, 5 * flipDirection), ForceMode.VelocityChange);
        }
        else
        {
            // The bar push direction depends on both side and startDirection: rightSide with a
            // left start, or leftSide with another start, pushes along part 1's right axis, and
            // the other two pairs push the opposite way.
            if (startColliderSide == "rightSide")
            {
                if (startDirection == "left")
                {
                    rigidbodyTaz.AddForce(transformPart[1].right * 60f, ForceMode.VelocityChange);
                }
                else
                {
                    rigidbodyTaz.AddForce(-transformPart[1].right * 60f, ForceMode.VelocityChange);
                }
            }
            else
            {
                if (startDirection == "left")
                {
                    rigidbodyTaz.AddForce(-transformPart[1].right * 60f, ForceMode.VelocityChange);
                }
                else
                {
                    rigidbodyTaz.AddForce(transformPart[1].right * 60f, ForceMode.VelocityChange);
                }
            }


            // The larger spin of 10 * flipDirection goes to the same pairs that pick "sidDown" in
            // doJump; the other pairs get 2 * flipDirection.
            if (startDirection == "left")
            {
                if (flipDirection < 0)
                    rigidbodyTaz.AddTorque(new Vector3(0, 0, 10 * flipDirection), ForceMode.VelocityChange);
                else
                    rigidbodyTaz.AddTorque(new Vector3(0, 0, 2 * flipDirection), ForceMode.VelocityChange);
            }
            else
            {
                if (flipDirection < 0)
                    rigidbodyTaz.AddTorque(new Vector3(0, 0, 2 * flipDirection), ForceMode.VelocityChange);
                else
                    rigidbodyTaz.AddTorque(new Vector3(0, 0, 10 * flipDirection), ForceMode.VelocityChange);
            }
        }
        // A flip pressed before takeoff starts 0.2 seconds after the impulse.
        if (doFlipAfterJumpFull)
        {
            Invoke("invokeFlipAfter", 0.2f);
        }
        levelManager.currentLevelManager.jumpButtonOff();
    }

    /// <summary>
    /// Runs the flip queued before takeoff; doFlip then clears the waiting flag, and a queued flip
    /// 5 starts a twist just as a press in the air would.
    /// </summary>
    void invokeFlipAfter()
    {
        currentFlip = numberFlipAfterJumpFull;
        if (currentFlip == 5)
        {
            inTwist = true;
        }
        doFlip(numberFlipAfterJumpFull);
    }

    /// <summary>
    /// Acts only in "jumpFull" or "prepareRotate" and then sets "fall", so any later call does
    /// nothing. It hides the animated hero, copies its pose onto the ragdoll and gives each ragdoll
    /// body the last recorded velocity.
    /// </summary>
    public void ragdollOn()
    {
        if (jumpState == "jumpFull" || jumpState == "prepareRotate")
        {
            if(jumpState != "success")
            {
                // A rising velocity is mirrored downward, so the ragdoll never keeps climbing: (3,
                // 5, 0) becomes (3, -5, 0).
                if (forceVector.y > 0)
                {
                    forceVector.y = -forceVector.y;
                }
                // Random.Range with int arguments excludes the upper bound, so the scream clip
                // index is 1 to 4.
                int scream = UnityEngine.Random.Range(1, 5);

                levelManager.currentLevelManager.audioSources[0].playClip(scream, 0.2f);

                levelManager.currentLevelManager.audioSources[1].playClip(5, 0.3f);

                flipRecorder.instance.recordAudioEffect(scream, 0.2f);
                flipRecorder.instance.recordAudioEffect(5, 0.3f, 1);

                currentFlip = 50;
                levelManager.currentLevelManager.flipButtonsOff();
                jumpState = "fall";
                heroAnimator.gameObject.SetActive(false);
                transformPartRagdoll[0].gameObject.SetActive(true);
                // The pose copy covers the first 21 entries of both arrays; transformPartRagdoll
                // holds 23, and its last two are left where they are.
                for (byte i = 0; i < 21; i++)
                {
                    transformPartRagdoll[i].position = transformPart[i].position;
                    transformPartRagdoll[i].rotation = transformPart[i].rotation;
                }

                for (byte i = 0; i < 11; i++)
                {
                    rigidbodyPartRagdoll[i].isKinematic = false;
                    rigidbodyPartRagdoll[i].velocity = forceVector;
                }
                forceVector = Vector3.zero;
                // The camera follows the ragdoll's first rigidbody from now on.
                cameraController.activeCamera.target = rigidbodyPartRagdoll[0].transform;
                // No blood plays when the effect reference is missing or destroyed, or when
                // bloodEffectOff is set.
                if (bloodEffect && !bloodEffectOff)
                {
                    bloodEffect.transform.position = collisionPoint;
                    bloodEffect.Play();

                    flipRecorder.instance.recordSmokeEffect(collisionPoint);
                }
                levelManager.currentLevelManager.fallOn();
                flipRecorder.instance.swapTransformPart(transformPartRagdoll);

            }
        }
    }

    /// <summary>
    /// Judges a touchdown in "jumpFull". A running twist always crashes. Otherwise the landing foot
    /// must be nearly flat and the body's world Z angle must lie strictly between minBodyAngle and
    /// 215 degrees; each failed check crashes through ragdollOn without blood.
    /// </summary>
    public void successLanding()
    {
        if (inTwist)
        {
            bloodEffectOff = true;
            ragdollOn();
        }
        else
        {
            if (jumpState == "jumpFull")
            {
                if (jumpState != "fall")
                {
                    // Two points are taken 0.4 apart along the landing foot's local Y axis, with
                    // the right foot's toe on the negative side and the left foot's toe on the
                    // positive side.
                    Vector3 toePoint;
                    Vector3 heelPoint;
                    if (nameFoot == "rightFoot")
                    {
                        rightFoot = true;
                        toePoint = transformPart[8].TransformPoint(new Vector3(0, -0.3f, 0));
                        heelPoint = transformPart[8].TransformPoint(new Vector3(0, 0.1f, 0));
                    }
                    else
                    {
                        toePoint = transformPart[4].TransformPoint(new Vector3(0, 0.3f, 0));
                        heelPoint = transformPart[4].TransformPoint(new Vector3(0, -0.1f, 0));
                    }

                    // Flatness is the difference of the two heights' absolute values, taking the
                    // higher point first. Example: toe 0.35 and heel 0.20 give 0.15, under the
                    // 0.28 limit; 0.60 and 0.20 give 0.40 and crash.
                    float dYAll = 0;
                    if (toePoint.y > heelPoint.y)
                    {
                        dYAll = Mathf.Abs(toePoint.y) - Mathf.Abs(heelPoint.y);
                    }
                    else
                    {
                        dYAll = Mathf.Abs(heelPoint.y) - Mathf.Abs(toePoint.y);
                    }
                    float flatFootLimit = 0.28f;
                    float minBodyAngle = 130;
                    // Flips 4 and 5 accept a body angle down to 110 degrees instead of 130; for
                    // example 170 passes for any flip, while 120 passes only after flip 4 or 5.
                    switch (currentFlip)
                    {
                        case 0:
                            flatFootLimit = 0.28f;
                            break;
                        case 4:
                            minBodyAngle = 110;
                            break;
                        case 5:
                            minBodyAngle = 110;
                            break;
                    }
                    if (dYAll < flatFootLimit)
                    {
                        if (transformPart[1].eulerAngles.z < 215)
                        {
                            if (transformPart[1].eulerAngles.z > minBodyAngle)
                            {
                                currentFlip = 50;
                                levelManager.currentLevelManager.flipButtonsOff();
                                jumpState = "success";
                                // Infinite drag plus kinematic mode freezes the body, so only the
                                // pinning and the easing in LateUpdate move it from here.
                                rigidbodyTaz.drag = Mathf.Infinity;
                                rigidbodyTaz.angularDrag = Mathf.Infinity;
                                rigidbodyTaz.isKinematic = true;
                                heroAnimator.SetBool("landing", true);
                                Vector3 landingPoint;
                                if (rightFoot)
                                {
                                    // The pin goes 0.02 above targetOnGandY under the foot's
                                    // pinned part, and part 1 is shifted at once so the foot rests
                                    // there before the next frame.
                                    pinnedFootPoint = new Vector3(transformPart[9].position.x, targetOnGandY + 0.02f, transformPart[9].position.z);
                                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[9].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[9].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                                    landingPoint = transformPart[8].position;
                                }
                                else
                                {
                                    pinnedFootPoint = new Vector3(transformPart[5].position.x, targetOnGandY + 0.02f, transformPart[5].position.z);
                                    transformPart[1].position = new Vector3(transformPart[1].position.x - (transformPart[5].position.x - pinnedFootPoint.x), transformPart[1].position.y - (transformPart[5].position.y - pinnedFootPoint.y), transformPart[1].position.z);
                                    landingPoint = transformPart[4].position;
                                }
                                // resetJump clears the touch count and animator flags but leaves
                                // "success", so doJump stays ignored.
                                resetJump();
                                if (!groundLanding)
                                {
                                    if (landingEffect)
                                    {
                                        landingEffect.Clear();
                                        landingEffect.transform.position = pinnedFootPoint;
                                        landingEffect.Play();

                                        flipRecorder.instance.recordSmokeEffect(pinnedFootPoint);
                                    }
                                    // Hand-stand starts report one rotation fewer.
                                    if(isHandStay)
                                    {
                                        flipCount--;
                                    }
                                    // Reports the pin, the foot position, the rotation count, the
                                    // horizontal distance of part 9 from rotatePoint and the drop
                                    // from rotatePoint to the ground. Example: rotatePoint (0, 5),
                                    // part 9 at x 3.2 and ground at 1 give 3.2 and 4.
                                    levelManager.currentLevelManager.heroLanding(pinnedFootPoint, landingPoint, flipCount, Mathf.Abs(rotatePoint.x - transformPart[9].position.x), Mathf.Abs(rotatePoint.y - targetOnGandY));
                                }
                                else
                                {
                                    levelManager.currentLevelManager.fallOn();
                                }
                            }
                            else
                            {
                                bloodEffectOff = true;
                                ragdollOn();
                            }
                        }
                        else
                        {
                            bloodEffectOff = true;
                            ragdollOn();
                        }
                    }
                    else
                    {
                        bloodEffectOff = true;
                        ragdollOn();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets both drags to 9, which slows the motion and spin without stopping the rigidbody.
    /// </summary>
    public void rbDragIncrement()
    {
        rigidbodyTaz.drag = 9f;
        rigidbodyTaz.angularDrag = 9f;
    }

    /// <summary>
    /// Freezes the hero rigidbody the same way a successful landing does, without changing
    /// jumpState.
    /// </summary>
    public void stopRigidbodySimulation()
    {
        rigidbodyTaz.drag = Mathf.Infinity;
        rigidbodyTaz.angularDrag = Mathf.Infinity;
        rigidbodyTaz.isKinematic = true;
    }
}
