// The host example: it plays Unity's part for the game's scripts, and no more. Engine scenes are not
// written, so start() builds what stands for a level's scene (art and sounds are blank
// placeholders), frame() runs one frame as the engine would, and Main drives the hero on typed
// commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class exampleHost
{
    const string usage = "usage: stats FLIPSPEED JUMPPOWER | help | start leftSide|rightSide left|right foot|hand|bar DIRECTION | stance foot|hand | tap | press N | release N | drag | freeze | reset | wait SECONDS";
    /// <summary>
    /// The start block's top edge; the ground lies at y 0.
    /// </summary>
    static readonly Vector3 startPoint = new Vector3(0, 10, 0);
    /// <summary>
    /// Shared with collide: a toe or the pelvis at or below this height counts as touching the
    /// ground.
    /// </summary>
    const float groundY = 0;
    /// <summary>
    /// Only bodies that are not kinematic get it, in frame. At the 1/60 step it takes about 0.1635
    /// off the vertical speed each frame, before drag.
    /// </summary>
    static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
    /// <summary>
    /// Every node that start makes is kept here, so the next start can destroy the whole previous
    /// level.
    /// </summary>
    static readonly List<GameObject> scene = new List<GameObject>();
    /// <summary>
    /// Null until the first start; until then command turns down every command that needs the hero.
    /// </summary>
    public static flipController hero;

    /// <summary>
    /// The parent is set before the local pose because the stub's parent setter keeps the world
    /// pose and rewrites the local one. The two lines after it then make localPosition relative to
    /// the parent and the local rotation the identity.
    /// </summary>
    static GameObject node(string name, Transform parent, Vector3 localPosition)
    {
        GameObject gameObject = new GameObject(name);
        scene.Add(gameObject);
        gameObject.transform.parent = parent;
        gameObject.transform.localPosition = localPosition;
        gameObject.transform.localRotation = Quaternion.identity;
        return gameObject;
    }

    /// <summary>
    /// Loads the level: builds its scene, calls Awake, sets the hero up at the start point, shows it
    /// and calls Start.
    /// </summary>
    public static void start(string side, string facing, string stance, float direction, bool jumpHelp = false)
    {
        // Destroying takes each old node out of the stub's object list, along with its pending
        // Invokes, so FindObjectsOfType and RunDueInvokes no longer reach the previous level's
        // scripts.
        foreach (GameObject gameObject in scene)
        {
            Object.Destroy(gameObject);
        }
        scene.Clear();
        // Each level starts its clock at zero and steps 60 frames a second; wait and the physics
        // step in frame read this deltaTime.
        Time.time = 0;
        Time.deltaTime = 1 / 60f;

        levelManager level = node("levelManager", null, Vector3.zero).AddComponent<levelManager>();
        level.inJumpHelp = jumpHelp;
        // Nine blank clips, clip0 to clip8, shared by both players, so a played sound prints as
        // its index.
        AudioClip[] clips = Enumerable.Range(0, 9).Select(clip => new AudioClip { name = "clip" + clip }).ToArray();
        // The order sets the indices, 0 for the voice player and 1 for the effects player, and
        // each gets its own AudioSource for playClip.
        level.audioSources = new[] { "voice", "effects" }.Select(name =>
        {
            GameObject player = node(name, null, Vector3.zero);
            player.AddComponent<AudioSource>();
            audioController audio = player.AddComponent<audioController>();
            audio.clips = clips;
            return audio;
        }).ToArray();
        level.jumpButton = node("jumpButton", null, Vector3.zero);
        // Six flip buttons, one for each entry of speedFlip below.
        level.flipButtons = Enumerable.Range(0, 6).Select(flip => node("flipButton" + flip, null, Vector3.zero)).ToArray();
        node("bloodEffect", null, Vector3.zero).AddComponent<ParticleSystem>();
        node("landingEffect", null, Vector3.zero).AddComponent<ParticleSystem>();

        // The hero's rig. Its pelvis stands in the rest pose, turned 180 degrees about Z facing right,
        // so its up points down and the toes lie 2.20075 along it. Each foot bone's Y lies along the
        // foot.
        GameObject heroObject = node("hero", null, Vector3.zero);
        // The hero stays inactive through send("Awake"), which reaches only active objects, so its
        // scripts get setup and then Start but never Awake.
        heroObject.SetActive(false);
        hero = heroObject.AddComponent<flipController>();
        // One entry per flip button, indexed by the number that press and release take. flipSpeed
        // 1 is the base that the upgrade levels raise, as the start tests show.
        hero.speedFlip = new float[] { 5, 6, 7, 8, 9, 4 };
        hero.flipSpeed = 1;
        hero.startDirection = facing;
        hero.flipDirection = direction;
        hero.isHorizontalbar = stance == "bar";
        GameObject body = node("body", heroObject.transform, Vector3.zero);
        hero.heroAnimator = body.AddComponent<Animator>();
        // transformPart is the hero's own array, so the assignments below fill it in place; it
        // needs at least 21 slots.
        Transform[] parts = hero.transformPart;
        parts[0] = node("armature", body.transform, Vector3.zero).transform;
        parts[1] = node("pelvis", parts[0], Vector3.zero).transform;
        parts[1].localRotation = Quaternion.AngleAxis(-90, new Vector3(0, 1, 0)) * Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
        // Kinematic, so frame leaves the pelvis alone until take-off clears the flag.
        hero.rigidbodyTaz = parts[1].gameObject.AddComponent<Rigidbody>();
        hero.rigidbodyTaz.isKinematic = true;
        // Slots 0 and 1 are filled above; any index past this table gets the name "part" plus its
        // number.
        string[] names = { "", "", "part2", "part3", "leftFoot", "leftToe", "leg", "part7", "rightFoot", "rightToe" };
        for (int i = 2; i < 21; i++)
        {
            parts[i] = node(i < names.Length ? names[i] : "part" + i, parts[1], Vector3.zero).transform;
        }
        // Feet 4 and 8 sit 2.1 along the pelvis's Y and toes 5 and 9 sit at 2.20075, 0.15 to
        // either side in z. With the pelvis upside down the toes are the lowest points, which is
        // why a standing hero is placed at y 12.20075 above a start block at 10 in the tests.
        foreach ((int foot, float z) in new[] { (4, 0.15f), (8, -0.15f) })
        {
            parts[foot].localPosition = new Vector3(0, 2.1f, z);
            parts[foot].localRotation = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
            parts[foot + 1].localPosition = new Vector3(0, 2.20075f, z);
        }
        // The leg bone that frame bends while the animator's jump bool is set.
        parts[6].localPosition = new Vector3(0, 1.1f, 0);
        // Capsules on parts 14 and 17; the tests see setup and swapStance make them triggers in
        // the hand and bar stances.
        parts[14].gameObject.AddComponent<CapsuleCollider>();
        parts[17].gameObject.AddComponent<CapsuleCollider>();
        // Both feet's landing boxes start as triggers; the tests see them turn solid about 0.3 s
        // after take-off.
        hero.successColliders = new[] { parts[4].gameObject.AddComponent<BoxCollider>(), parts[8].gameObject.AddComponent<BoxCollider>() };
        hero.successColliders[0].isTrigger = hero.successColliders[1].isTrigger = true;
        // The ragdoll root stays inactive until a fall. Slots 1 to 20 copy the rig's part names,
        // and 21 and 22 are extra.
        Transform[] ragdoll = hero.transformPartRagdoll;
        ragdoll[0] = node("ragdoll", heroObject.transform, Vector3.zero).transform;
        ragdoll[0].gameObject.SetActive(false);
        for (int i = 1; i < 23; i++)
        {
            ragdoll[i] = node("ragdoll " + (i < 21 ? parts[i].gameObject.name : "part" + i), ragdoll[0], Vector3.zero).transform;
        }
        // Only ragdoll bones 1 to 11 get bodies, as rigidbodyPartRagdoll[0] to [10]; they are
        // kinematic, so frame moves none of them while that stays set.
        for (int i = 0; i < 11; i++)
        {
            hero.rigidbodyPartRagdoll[i] = ragdoll[i + 1].gameObject.AddComponent<Rigidbody>();
            hero.rigidbodyPartRagdoll[i].isKinematic = true;
        }

        // The recorder starts on the rig's parts; the fall test sees a fall switch it to the
        // ragdoll's.
        node("flipRecorder", null, Vector3.zero).AddComponent<flipRecorder>().transformPart = parts;
        // Keeps z -10 while it follows the pelvis in x and y.
        node("camera", null, new Vector3(0, 0, -10)).AddComponent<cameraController>().target = parts[1];

        // Awake comes first and sets the singletons of the level, the camera and the recorder.
        // Start comes only after the hero is shown, so it reaches the hero too.
        send("Awake");
        hero.setup(startPoint, side, stance == "hand");
        heroObject.SetActive(true);
        send("Start");
    }

    /// <summary>
    /// Calls a message on every active script.
    /// </summary>
    static void send(string message)
    {
        foreach (MonoBehaviour script in Object.FindObjectsOfType<MonoBehaviour>())
        {
            // Looks the message up by name, public or not. A script without that method is
            // skipped, and the method is called with no arguments.
            script.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, null);
        }
    }

    /// <summary>
    /// One frame: the stand-up animation's part, the physics step, the collisions, FixedUpdate, Update,
    /// LateUpdate and the due Invokes.
    /// </summary>
    public static void frame()
    {
        // Time advances before anything else runs, so Invokes due at the new time run at the end
        // of this same frame.
        float deltaTime = Time.deltaTime;
        Time.time += deltaTime;
        Transform leg = hero.transformPart[6];
        // Bends the leg in place of the stand-up animation: while jump is set, the leg's X angle
        // rises 150 degrees a second up to 80. At 1/60 s that is 2.5 degrees a frame, reaching the
        // stop after 32 frames.
        if (hero.heroAnimator.GetBool("jump"))
        {
            leg.localEulerAngles = new Vector3(Math.Min(leg.localEulerAngles.x + 150 * deltaTime, 80), 0, 0);
        }
        // Semi-implicit Euler on every dynamic body: velocity first, then position with the new
        // velocity. With drag 0 and a 1/60 step, a body rising at 55 is at about 54.84 after one
        // frame.
        foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(body => !body.isKinematic))
        {
            body.velocity = (body.velocity + gravity * deltaTime) * (1 / (1 + body.drag * deltaTime));
            float spin = body.angularVelocity.magnitude;
            // Spin is capped at maxAngularVelocity (7 in the stub) before angular drag. A spin of
            // 5 with drag 0.05 keeps 1/(1+0.05/60) of itself, about 4.996, and turns the body by
            // about 4.77 degrees that frame.
            if (spin > body.maxAngularVelocity)
            {
                body.angularVelocity = body.angularVelocity * (body.maxAngularVelocity / spin);
            }
            body.angularVelocity = body.angularVelocity * (1 / (1 + body.angularDrag * deltaTime));
            body.transform.position = body.transform.position + body.velocity * deltaTime;
            spin = body.angularVelocity.magnitude;
            if (spin > 0)
            {
                // The turn multiplies from the left, so the angular velocity acts as a world axis.
                body.transform.rotation = Quaternion.AngleAxis(spin * deltaTime * Mathf.Rad2Deg, body.angularVelocity) * body.transform.rotation;
            }
        }
        // Collisions run after the move and before the scripts, so FixedUpdate and Update see a
        // landing or a fall in the frame it happens.
        collide();
        send("FixedUpdate");
        send("Update");
        send("LateUpdate");
        MonoBehaviour.RunDueInvokes();
    }

    /// <summary>
    /// The collisions' part while the hero flies: a toe reaching the ground lands on that foot, the
    /// pelvis reaching it first falls.
    /// </summary>
    static void collide()
    {
        Transform pelvis = hero.transformPart[1], leftToe = hero.transformPart[5], rightToe = hero.transformPart[9];
        // Checks only while the pelvis body is dynamic and active, so nothing is checked while the
        // hero stands or after a fall.
        if (hero.rigidbodyTaz.isKinematic || !pelvis.gameObject.activeInHierarchy)
            return;
        // The pelvis is checked first, so a frame in which both it and a toe reach the ground
        // counts as a fall.
        if (pelvis.position.y <= groundY)
        {
            hero.collisionPoint = pelvis.position;
            hero.ragdollOn();
        }
        else if (Math.Min(leftToe.position.y, rightToe.position.y) <= groundY)
        {
            // The lower toe names the landing foot, and a tie goes to the right foot.
            hero.nameFoot = rightToe.position.y <= leftToe.position.y ? "rightFoot" : "leftFoot";
            hero.targetOnGandY = groundY;
            hero.successLanding();
        }
    }

    public static void wait(float seconds)
    {
        // The frame count is rounded: 0.25 s at 1/60 gives 15 frames and 0.07 s gives 4. The bound
        // reads deltaTime again on each pass.
        for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++)
        {
            frame();
        }
    }

    /// <summary>
    /// Builds one line of the hero's state for each command. It lists only the animator bools that
    /// are true, and shows the jump button and the first flip button.
    /// </summary>
    static string status()
    {
        Transform pelvis = hero.transformPart[1];
        levelManager level = levelManager.currentLevelManager;
        return $"pelvis {pelvis.position} z {pelvis.eulerAngles.z:F1}, velocity {hero.rigidbodyTaz.velocity}, spin {hero.rigidbodyTaz.angularVelocity}, "
            + $"animator '{hero.heroAnimator.playedState}' [{string.Join(" ", hero.heroAnimator.bools.Where(p => p.Value).Select(p => p.Key))}], "
            + $"jump button {(level.jumpButton.activeSelf ? "on" : "off")}, flip buttons {(level.flipButtons[0].activeSelf ? "on" : "off")}, camera on {cameraController.activeCamera.target.gameObject.name}";
    }

    /// <summary>
    /// Runs one typed command; false when it is unknown or lacks its numbers.
    /// </summary>
    static bool command(string[] words, ref bool jumpHelp)
    {
        // Before the first start only stats, help and start work, since the other commands need a
        // hero.
        if (hero == null && words[0] != "stats" && words[0] != "help" && words[0] != "start")
            return false;
        switch (words[0])
        {
            // The upgrade levels go into the game-wide data, so they take effect from the next
            // start.
            case "stats" when words.Length == 3 && int.TryParse(words[1], out int flipSpeed) && int.TryParse(words[2], out int jumpPower):
                globalManager.pkGameData.stats.flipSpeed = flipSpeed;
                globalManager.pkGameData.stats.jumpPower = jumpPower;
                return true;
            // Only sets the flag that later starts pass on; the running level keeps its own.
            case "help":
                jumpHelp = true;
                return true;
            // Takes side, facing, stance and a numeric flip direction, in that order.
            case "start" when words.Length == 5 && float.TryParse(words[4], out float direction):
                start(words[1], words[2], words[3], direction, jumpHelp);
                return true;
            case "stance" when words.Length == 2:
                hero.swapStance(words[1] == "hand");
                return true;
            case "tap":
                hero.setJump();
                return true;
            // The when clause guards both words. N must index speedFlip, and release passes true
            // as the first argument.
            case "press" or "release" when words.Length == 2 && int.TryParse(words[1], out int flip) && flip >= 0 && flip < hero.speedFlip.Length:
                hero.setFlipState(words[0] == "release", flip);
                return true;
            case "drag":
                hero.rbDragIncrement();
                return true;
            case "freeze":
                hero.stopRigidbodySimulation();
                return true;
            case "reset":
                hero.resetJump();
                return true;
            case "wait" when words.Length == 2 && float.TryParse(words[1], out float seconds):
                wait(seconds);
                return true;
        }
        return false;
    }

    static void Main()
    {
        // Invariant culture, so typed numbers and printed ones both use a point as the decimal
        // mark.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        bool jumpHelp = false;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            Console.WriteLine("> " + line.Trim());
            // A failed command prints the usage. A good one prints the status once a hero exists,
            // tested through the stub's bool conversion.
            if (!command(words, ref jumpHelp))
                Console.WriteLine(usage);
            else if (hero)
                Console.WriteLine(status());
        }
    }
}
