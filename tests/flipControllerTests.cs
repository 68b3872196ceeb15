/*
 * Drives the example host's one shared scene through whole levels and checks the hero from
 * outside. Each test starts a level, feeds touches and flip presses as the typed commands would,
 * steps frames, and then reads the rig, the pelvis body, the animator's kept state, the recorder
 * and the printed log. sceneTest captures console output and resets the upgrade levels. Its
 * helpers build on each other: fly calls takeOff, and both wait through waitUntil, which fails
 * after 1000 frames. Parallel runs are off because every test shares the host's static scene,
 * clock and singletons.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// The scene, the frame loop and the game's singletons are static, as in the engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Builds the example's scene and runs its frame loop, driving the hero as the commands do.
/// </summary>
public abstract class sceneTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own writer. Tests search it
    /// for the level's log lines and the devices' printouts.
    /// </summary>
    protected readonly StringWriter output = new StringWriter();
    protected static flipController hero => exampleHost.hero;
    protected static Transform pelvis => hero.transformPart[1];
    protected static Vector3 spin => hero.rigidbodyTaz.angularVelocity;
    protected static flipRecorder recorder => flipRecorder.instance;
    /// <summary>
    /// The hero counts as fallen once its body object, the animator's, is switched off.
    /// </summary>
    protected static bool fell => !hero.heroAnimator.gameObject.activeSelf;

    protected sceneTest()
    {
        Console.SetOut(output);
        // The upgrade levels are static and outlive a test, so each test starts from level 0.
        globalManager.pkGameData.stats = new gameStats();
    }

    /// <summary>
    /// Feet on the left side, facing right, flip direction -1: the setup most tests share.
    /// </summary>
    protected static void start(string side = "leftSide", string facing = "right", string stance = "foot", float direction = -1)
    {
        exampleHost.start(side, facing, stance, direction);
    }

    protected static void waitUntil(Func<bool> condition)
    {
        // The condition is checked before each frame, so one that already holds runs no frame.
        for (int frame = 0; !condition(); frame++)
        {
            Assert.True(frame < 1000, "still waiting after 1000 frames");
            exampleHost.frame();
        }
    }

    /// <summary>
    /// Two touches: the hero stands up at once and takes off.
    /// </summary>
    protected static void takeOff()
    {
        // The first touch starts the crouch and the second stands the hero up at once. The wait
        // ends on the frame that frees the pelvis body.
        hero.setJump();
        hero.setJump();
        waitUntil(() => !hero.rigidbodyTaz.isKinematic);
    }

    /// <summary>
    /// Takes off and waits until the landing colliders are solid.
    /// </summary>
    protected static void fly()
    {
        takeOff();
        // Per the jump test, the landing boxes stop being triggers between 0.25 and 0.32 s after
        // take-off.
        waitUntil(() => !hero.successColliders[0].isTrigger);
    }

    /// <summary>
    /// The right foot meets the ground with the body at angle z (facing right) and the foot tilted.
    /// </summary>
    protected static void landAt(float z, float footTilt = 0)
    {
        // Sets the world rotations directly and calls the landing as collide would, without
        // physics. Foot 8 is the right foot, and 90 degrees is its rest tilt in the rig.
        pelvis.rotation = Quaternion.Euler(0, 0, z);
        hero.transformPart[8].rotation = Quaternion.Euler(0, 0, 90 + footTilt);
        hero.nameFoot = "rightFoot";
        hero.targetOnGandY = 0;
        hero.successLanding();
    }

    protected static void near(Vector3 expected, Vector3 actual)
    {
        // Compares by the distance between the vectors, within 0.001.
        Assert.True((expected - actual).magnitude < 0.001f, expected + " is not " + actual);
    }
}

public class startTests : sceneTest
{
    /// <summary>
    /// With levels 2 and 4 outside jump help, the flip speed rises from 1 to 1.11 and the take-off
    /// speed from 55 to 63. In jump help the speed is 1.055 and take-off stays at 55.
    /// </summary>
    [Theory]
    [InlineData(false, 1.11f, 63f)]
    [InlineData(true, 1.055f, 55f)]
    public void startAddsTheUpgradesOutsideJumpHelp(bool jumpHelp, float flipSpeed, float jumpPower)
    {
        globalManager.pkGameData.stats.flipSpeed = 2;
        globalManager.pkGameData.stats.jumpPower = 4;
        exampleHost.start("leftSide", "right", "foot", -1, jumpHelp);
        Assert.Equal(flipSpeed, hero.flipSpeed, 0.0001);
        takeOff();
        near(new Vector3(0, jumpPower, 0), hero.rigidbodyTaz.velocity);
    }

    [Theory]
    [InlineData("hand", "handStay")]
    [InlineData("bar", "horizontalBarStay")]
    public void startPlaysTheStanceAnimation(string stance, string state)
    {
        start(stance: stance);
        Assert.Equal(state, hero.heroAnimator.playedState);
    }

    /// <summary>
    /// Columns: where the hero stands, its yaw and roll, the base rotation's x, and the sign of the
    /// pelvis's first x move in the wind-up. The hand start is 1.156 lower than the foot start:
    /// 12.20075 - 1.156 = 11.04475.
    /// </summary>
    [Theory]
    [InlineData("leftSide", "right", "foot", -0.1099f, 12.20075f, 90, 0, 0, -1)]
    [InlineData("rightSide", "right", "hand", -0.1981f, 11.04475f, 270, 180, 0, 1)]
    [InlineData("leftSide", "left", "foot", 0.1581f, 12.20075f, 270, 0, 1, -1)]
    [InlineData("rightSide", "left", "bar", 0, 8.89502f, 270, 0, 1, 1)]
    public void setupPlacesTheHeroAndItsWindUpBySideFacingAndStance(string side, string facing, string stance, float x, float y, float yaw, float roll, float basicX, int windUp)
    {
        start(side, facing, stance);
        near(new Vector3(x, y, 0), hero.transform.position);
        Assert.Equal(yaw, hero.transform.localEulerAngles.y, 0.01);
        Assert.Equal(roll, hero.transform.localEulerAngles.z, 0.01);
        Assert.Equal(basicX, hero.basicQuartion.x);
        // The capsule on part 14 is solid only on feet.
        Assert.Equal(stance != "foot", hero.transformPart[14].GetComponent<CapsuleCollider>().isTrigger);
        hero.setJump();
        // The pelvis starts at the hero's own position, so its first move away from that x shows
        // the wind-up's side.
        waitUntil(() => Mathf.Abs(pelvis.position.x - x) > 0.01f);
        Assert.Equal(windUp, Math.Sign(pelvis.position.x - x));
    }

    [Fact]
    public void swapStanceMovesBetweenFeetAndHandsAtTheSameStartAndARepeatedStanceChangesNothing()
    {
        start();
        Vector3 feet = hero.transform.position;
        hero.swapStance(false);
        // Swapping to the stance already held plays nothing.
        Assert.Equal("", hero.heroAnimator.playedState);
        hero.swapStance(true);
        near(feet - new Vector3(0, 1.156f, 0), hero.transform.position);
        Assert.Equal(180, hero.transform.localEulerAngles.z, 0.01);
        Assert.Equal("handStay", hero.heroAnimator.playedState);
        Assert.True(hero.transformPart[17].GetComponent<CapsuleCollider>().isTrigger);
        hero.swapStance(false);
        near(feet, hero.transform.position);
        Assert.Equal(0, hero.transform.localEulerAngles.z, 0.01);
        Assert.Equal("stay", hero.heroAnimator.playedState);
        Assert.False(hero.transformPart[17].GetComponent<CapsuleCollider>().isTrigger);
    }
}

public class jumpTests : sceneTest
{
    [Fact]
    public void theJumpCrouchesWindsUpAroundTheStartStandsUpAndTakesOffAlongTheBody()
    {
        start();
        Vector3 startPoint = new Vector3(0, 10, 0);
        // The wind-up must turn the pelvis about the start point, keeping this radius.
        float radius = (pelvis.position - startPoint).magnitude;
        hero.setJump();
        Assert.True(hero.heroAnimator.GetBool("sidDownFront"));
        waitUntil(() => hero.heroAnimator.GetBool("jump"));
        // The crouch and the wind-up together take more than 1.7 s.
        Assert.True(Time.time > 1.7f, "stood up before the crouch and the wind-up ended");
        Assert.Equal(radius, (pelvis.position - startPoint).magnitude, 0.001);
        Assert.True(pelvis.eulerAngles.z > 240);
        // The voice's clip 8 at volume 0.05 is recorded in the frame that set jump, before the
        // recorder stored that frame, so it carries the last frame's index.
        Assert.Equal((recorder.frames.Count - 1, 8, 0.05f, 0), recorder.audioEffects[0]);
        Assert.Contains("voice plays clip8 at volume 0.05", output.ToString());
        waitUntil(() => !hero.rigidbodyTaz.isKinematic);
        // The pelvis's up points down the body, so -up*55 pushes out along it at the plain
        // take-off speed; the spin starts at -5.
        near(-pelvis.up * 55, hero.rigidbodyTaz.velocity);
        Assert.Equal(-5, spin.z, 0.001);
        Assert.False(levelManager.currentLevelManager.jumpButton.activeSelf);
        // 15 frames after take-off the boxes are still triggers; 4 frames later they are solid.
        exampleHost.wait(0.25f);
        Assert.True(hero.successColliders[1].isTrigger);
        exampleHost.wait(0.07f);
        Assert.False(hero.successColliders[1].isTrigger);
    }

    [Fact]
    public void aSecondTouchStandsUpAtOnceAndAThirdChangesNothing()
    {
        start();
        hero.setJump();
        // The second touch ends the crouch at once, and the single sound recorded shows the third
        // touch added nothing.
        hero.setJump();
        Assert.True(hero.heroAnimator.GetBool("jump"));
        Assert.False(hero.heroAnimator.GetBool("sidDownFront"));
        hero.setJump();
        Assert.Single(recorder.audioEffects);
        waitUntil(() => !hero.rigidbodyTaz.isKinematic);
        // The leg had bent 55 to 58 degrees, 22 to 23 frames at 2.5 degrees a frame, when the body
        // took off straight up.
        Assert.InRange(hero.transformPart[6].localEulerAngles.x, 55, 58);
        near(new Vector3(0, 55, 0), hero.rigidbodyTaz.velocity);
    }

    [Theory]
    [InlineData("leftSide", "right", "hand", -1, 30, -5)]
    [InlineData("rightSide", "left", "bar", 1, 60, 2)]
    [InlineData("leftSide", "left", "bar", -1, -60, -10)]
    public void takeOffPushesAlongTheBodyFromHandsAndSidewaysFromTheBar(string side, string facing, string stance, float direction, float push, float spinZ)
    {
        start(side, facing, stance, direction);
        takeOff();
        // Hands push 30 along the body. The bar pushes 60 or -60 along the pelvis's right, and the
        // spin differs for each start.
        near((stance == "hand" ? pelvis.up : pelvis.right) * push, hero.rigidbodyTaz.velocity);
        Assert.Equal(spinZ, spin.z, 0.001);
    }
}

public class flightTests : sceneTest
{
    [Fact]
    public void aFlipSpinsWhileHeldAndKeeps35PercentWhenItsOwnButtonIsReleased()
    {
        start();
        fly();
        // Button 2 spins at -7. Releasing another button, 3, leaves the spin as it is; releasing
        // button 2 itself keeps 35 percent, -2.45.
        hero.setFlipState(false, 2);
        Assert.Equal(-7, spin.z, 0.001);
        Assert.True(hero.heroAnimator.GetBool("flip"));
        hero.setFlipState(true, 3);
        Assert.Equal(-7, spin.z, 0.001);
        hero.setFlipState(true, 2);
        Assert.Equal(-7 * 0.35f, spin.z, 0.001);
        Assert.True(hero.heroAnimator.GetBool("out"));
    }

    [Theory]
    [InlineData(false, false, -7)]
    [InlineData(true, false, -5)]
    [InlineData(false, true, -5)]
    public void aFlipPressedBeforeTakeOffFires02SecondsAfterItUnlessReleasedFirst(bool releaseBeforeTakeOff, bool releaseAfterTakeOff, float spinZ)
    {
        start();
        hero.setJump();
        // A press during the crouch waits for take-off. At 0.1 s the spin is still the take-off
        // -5, and by 0.25 s the flip's -7 has come in, unless the button was released first.
        hero.setFlipState(false, 2);
        if (releaseBeforeTakeOff)
            hero.setFlipState(true, 2);
        takeOff();
        exampleHost.wait(0.1f);
        Assert.Equal(-5, spin.z, 0.1);
        if (releaseAfterTakeOff)
            hero.setFlipState(true, 2);
        exampleHost.wait(0.15f);
        Assert.Equal(spinZ, spin.z, 0.1);
    }

    [Theory]
    [InlineData("right", -3)]
    [InlineData("left", -4)]
    public void aTwistSpinsAt75PercentAgainstTheFacingAndEndsItsHalfTurnOn180WithTheBaseRotationSwapped(string facing, float spinZ)
    {
        start(facing: facing);
        fly();
        // At 50 frames a second the half-turn's last step is cut short to land on 180.
        Time.deltaTime = 0.02f;
        float basicX = hero.basicQuartion.x;
        // Button 5 twists at -3 facing right and -4 facing left.
        hero.setFlipState(false, 5);
        Assert.Equal(spinZ, spin.z, 0.001);
        hero.setFlipState(true, 5);
        // After 10 frames of 0.02 s the half-turn is still under way. After 15 more the pelvis's
        // right lies flat again, the base rotation's x has swapped between 0 and 1, and the spin
        // has dropped to 55 percent.
        exampleHost.wait(0.2f);
        Assert.True(Mathf.Abs(pelvis.right.z) > 0.5f);
        exampleHost.wait(0.3f);
        Assert.Equal(0, pelvis.right.z, 0.001);
        Assert.Equal(1 - basicX, hero.basicQuartion.x);
        Assert.Equal(spinZ * 0.55f, spin.z, 0.05);
    }

    [Fact]
    public void aHeldTwistRepeatsAndAFlipPressedMidTwistStartsWhenTheHalfTurnEnds()
    {
        start();
        fly();
        float basicX = hero.basicQuartion.x;
        hero.setFlipState(false, 5);
        // Held for 0.5 s, the twist finishes one half-turn and starts the next. A flip pressed
        // then waits, keeping -3 until that half-turn ends and the base rotation is back.
        exampleHost.wait(0.5f);
        Assert.Equal(1 - basicX, hero.basicQuartion.x);
        Assert.True(Mathf.Abs(pelvis.right.z) > 0.1f);
        hero.setFlipState(true, 5);
        hero.setFlipState(false, 2);
        Assert.Equal(-3, spin.z, 0.1);
        exampleHost.wait(0.45f);
        Assert.Equal(basicX, hero.basicQuartion.x);
        Assert.Equal(-7, spin.z, 0.05);
    }

    [Fact]
    public void eachPassOfTheBodyThrough0To25DegreesCountsOneFlip()
    {
        start();
        fly();
        // The spin is zeroed so the physics step does not turn the body between the angles set one
        // per frame.
        hero.rigidbodyTaz.angularVelocity = Vector3.zero;
        foreach (float z in new float[] { 10, 20, 60, 10, 180, 10, 180, 10 })
        {
            pelvis.rotation = Quaternion.Euler(0, 0, z);
            exampleHost.frame();
        }
        // Landing upright at 180 prints the flip count to the log.
        landAt(180);
        Assert.Contains(": 3 flips", output.ToString());
    }
}

public class landingTests : sceneTest
{
    [Fact]
    public void aHeldFlipLandsOnAFlatFootAndReportsItsFlipsAndDistances()
    {
        start();
        hero.setJump();
        // 2.2 s of crouch, wind-up and stand-up puts the hero in the air, and holding button 3 for
        // 1.6 s flips it round to land on its feet.
        exampleHost.wait(2.2f);
        hero.setFlipState(false, 3);
        exampleHost.wait(1.6f);
        hero.setFlipState(true, 3);
        waitUntil(() => hero.rigidbodyTaz.isKinematic);
        Transform toe = hero.transformPart[9];
        // The landed toe stands at 0.02. Length is the toe's x distance from the start at x 0, and
        // height is the drop from the start block at y 10.
        Assert.Equal(0.02f, toe.position.y, 0.0001);
        Assert.Contains($": 2 flips, length {Mathf.Abs(toe.position.x):F2}, height 10.00", output.ToString());
        near(toe.position, recorder.smokeEffects[0].point);
        Assert.Contains("landingEffect plays", output.ToString());
        Assert.False(levelManager.currentLevelManager.flipButtons[0].activeSelf);
        // Three seconds later it still stands, upright at 180.
        exampleHost.wait(3);
        Assert.Equal(0.02f, toe.position.y, 0.001);
        Assert.Equal(180, pelvis.eulerAngles.z, 0.5);
    }

    /// <summary>
    /// Columns: body angle, foot tilt, button held (50 holds none) and whether it lands. At 120 the
    /// hero falls with nothing held but lands with flip 4 held. At 220, with the foot tilted 50, or
    /// with a twist held, it falls. A fall leaves no smoke.
    /// </summary>
    [Theory]
    [InlineData(120, 0, 50, false)]
    [InlineData(120, 0, 4, true)]
    [InlineData(220, 0, 50, false)]
    [InlineData(180, 50, 50, false)]
    [InlineData(180, 0, 5, false)]
    public void aLandingNeedsAFlatFootAnUprightBodyAndNoTwistElseItFallsWithoutBlood(float z, float footTilt, int heldFlip, bool lands)
    {
        start();
        fly();
        if (heldFlip != 50)
            hero.setFlipState(false, heldFlip);
        landAt(z, footTilt);
        Assert.Equal(lands, !fell);
        Assert.Equal(lands ? 1 : 0, recorder.smokeEffects.Count);
    }

    [Fact]
    public void aGroundLandingFailsTheLevel()
    {
        start();
        fly();
        // With groundLanding set, even an upright landing freezes the body and fails the level.
        hero.groundLanding = true;
        landAt(180);
        Assert.True(hero.rigidbodyTaz.isKinematic);
        Assert.Contains("Level failed", output.ToString());
        Assert.DoesNotContain("Level landed", output.ToString());
    }

    [Fact]
    public void aHandStandReportsOneFlipLessForItsTakeOffPass()
    {
        // The hand start's take-off pass is not counted as a flip.
        start(stance: "hand", direction: 1);
        fly();
        landAt(180);
        Assert.Contains(": 0 flips", output.ToString());
    }
}

public class fallTests : sceneTest
{
    [Fact]
    public void aFallHandsTheBodyToTheRagdollAndFailsTheLevel()
    {
        start();
        hero.setJump();
        // Holding button 1 from 2.2 s on, without release, ends in a fall.
        exampleHost.wait(2.2f);
        hero.setFlipState(false, 1);
        waitUntil(() => fell);
        Assert.True(hero.transformPartRagdoll[0].gameObject.activeSelf);
        // The ragdoll takes over at the pelvis; its body 10 keeps the hero's x velocity and heads
        // down.
        near(pelvis.position, hero.transformPartRagdoll[1].position);
        Assert.Equal(hero.rigidbodyTaz.velocity.x, hero.rigidbodyPartRagdoll[10].velocity.x, 0.001);
        Assert.True(hero.rigidbodyPartRagdoll[10].velocity.y < 0);
        // A voice clip from 1 to 4 and the effects clip 5 sound, blood smoke marks the collision
        // point, and the camera follows the ragdoll's first body.
        Assert.Contains(recorder.audioEffects, effect => effect.clip >= 1 && effect.clip <= 4 && effect.source == 0);
        Assert.Contains(recorder.audioEffects, effect => effect.clip == 5 && effect.source == 1);
        Assert.Contains("effects plays clip5", output.ToString());
        near(hero.collisionPoint, recorder.smokeEffects[0].point);
        Assert.Contains("bloodEffect plays", output.ToString());
        Assert.Same(hero.rigidbodyPartRagdoll[0].transform, cameraController.activeCamera.target);
        Assert.False(levelManager.currentLevelManager.flipButtons[5].activeSelf);
        Assert.Contains("Level failed", output.ToString());
        // After one more frame the recorder stores the ragdoll's 23 transforms, and the camera
        // sits over its root body at z -10.
        exampleHost.frame();
        Assert.Equal(hero.transformPartRagdoll[22].position, recorder.frames[^1][22].position);
        Vector3 ragdoll = hero.transformPartRagdoll[1].position;
        near(new Vector3(ragdoll.x, ragdoll.y, -10), cameraController.activeCamera.transform.position);
    }

    [Fact]
    public void aFallInFlightNeverHandsTheRagdollAnUpwardVelocity()
    {
        start();
        fly();
        // Just after the boxes turn solid the hero is still rising, and the ragdoll gets that
        // vertical speed turned downward.
        float rising = hero.forceVector.y;
        Assert.True(rising > 0);
        hero.ragdollOn();
        Assert.Equal(-rising, hero.rigidbodyPartRagdoll[0].velocity.y, 0.001);
    }

    [Theory]
    [InlineData("foot", false)]
    [InlineData("bar", true)]
    public void aFallIsTakenOnTheBarSwingButNotBeforeFlight(string stance, bool falls)
    {
        start(stance: stance);
        hero.setJump();
        // 0.5 s after the touch the feet are still on the block, so the fall is refused; on the
        // bar it is taken.
        exampleHost.wait(0.5f);
        hero.ragdollOn();
        Assert.Equal(falls, fell);
    }
}

public class controlTests : sceneTest
{
    [Fact]
    public void dragSlowsTheBodyFreezeStopsItAndResetJumpReturnsToIdle()
    {
        start();
        takeOff();
        // Drag cuts the speed by more than 10 percent in one frame. Freeze makes the body
        // kinematic, so frames stop moving it.
        hero.rbDragIncrement();
        float speed = hero.rigidbodyTaz.velocity.magnitude;
        exampleHost.frame();
        Assert.True(hero.rigidbodyTaz.velocity.magnitude < speed * 0.9f);
        hero.stopRigidbodySimulation();
        Vector3 frozen = pelvis.position;
        exampleHost.wait(0.5f);
        Assert.Equal(frozen, pelvis.position);
        Assert.True(hero.rigidbodyTaz.isKinematic);
        // resetJump clears the drag and the jump, and the next touch crouches again.
        hero.resetJump();
        Assert.Equal(0, hero.rigidbodyTaz.drag);
        Assert.False(hero.heroAnimator.GetBool("jump"));
        hero.setJump();
        Assert.True(hero.heroAnimator.GetBool("sidDownFront"));
    }

    [Theory]
    [InlineData("foot")]
    [InlineData("bar")]
    public void afterALandingOrAFallTouchesAndFlipPressesAreIgnored(string stance)
    {
        start(stance: stance);
        if (stance == "foot")
        {
            fly();
            landAt(180);
        }
        else
        {
            hero.setJump();
            hero.ragdollOn();
        }
        // After a landing or a fall, nothing more sounds and no touch or press sets an animator
        // bool.
        int sounds = recorder.audioEffects.Count;
        hero.setJump();
        hero.setFlipState(false, 2);
        exampleHost.frame();
        Assert.Equal(sounds, recorder.audioEffects.Count);
        Assert.False(hero.heroAnimator.GetBool("sidDownFront") || hero.heroAnimator.GetBool("jump") || hero.heroAnimator.GetBool("flip"));
    }
}
