/*
 * Builds the game world in code. Boot resets the host, makes the shared assets, registers a
 * builder for scene 0 and one for scene 1, then loads scene 0. MakeAssets fills the static prefab
 * fields that BuildMenu hands to the GameManager, so it must run before either scene is built.
 * BuildMenu lays out the manager, its canvas and the menu panels with the child names and order
 * that Commands.Show reads back. BuildLevel lays out slabs, stairs, doors, walls, keys, spawn
 * areas, patrol areas and item spots, placing rooms through the Rooms table, RoomCenter and
 * Height.
 */
using System;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// The engine's part that scene files and the inspector would play: the assets, scene 0 (the menu)
/// and scene 1 (the level), with the objects, children and components the scripts look up. Art is a
/// blank placeholder with a name.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Floor numbers. Height uses only their sign, so Upstairs at 2 sits at 4.5 and Basement at
    /// -4.5.
    /// </summary>
    public const int Ground = 0, Upstairs = 2, Basement = -1;
    public static readonly Vector3 FedPredatorSpot = new Vector3(16.35f, 0f, -36.58f);

    /// <summary>
    /// Blend shape names given to each person's body mesh.
    /// </summary>
    private static readonly string[] BodyShapes =
    {
        "Eyes_Closed", "Talk", "Amused", "Pleased", "Unpleased", "Mouth_Open", "Burp", "Mouth_Full", "Tongue_Out", "Tongue_Up",
        "Bulge", "Bulge_Lower", "Full", "Imprint", "Struggle_Up", "Struggle_Down", "Struggle_Right", "Struggle_Left", "Struggle_Back",
        "Bump_Up", "Bump_Down", "Bump_Right", "Bump_Left", "Imprints_Digestion", "Imprints_Digestion+", "Full_Lower", "Good_Fat", "Fat",
        "Other_Squeezed", "Thighs_Squeezed", "F"
    };

    /// <summary>
    /// Shared assets that MakeAssets fills and the scene builders read.
    /// </summary>
    private static GameObject[] people;
    private static GameObject apple, crumbledPaper;
    private static GameManager.Audios audioExtras;
    private static AudioClip[] uiSound;
    private static Sprite random2;

    /// <summary>
    /// Starts the game as the engine does: makes the assets, registers both scenes and loads scene 0
    /// on the first frame.
    /// </summary>
    public static void Boot(bool demo = false, bool touch = false)
    {
        Host.Reset();
        MakeAssets();
        // Both builders must be registered before the load and step below, or there would be no
        // builder to run for scene 0.
        Host.RegisterScene(0, () => BuildMenu(demo, touch));
        Host.RegisterScene(1, BuildLevel);
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        Host.Step();
    }

    #region Helpers
    /// <summary>
    /// The parent is set first, so the position is local to it. The active state is set last, so a
    /// hidden node is already placed when it is created.
    /// </summary>
    private static GameObject Node(string name, Transform parent, Vector3 localPosition = default, bool active = true)
    {
        GameObject node = new GameObject(name);
        node.transform.SetParent(parent);
        node.transform.localPosition = localPosition;
        node.SetActive(active);
        return node;
    }

    private static T Add<T>(GameObject gameObject) where T : Component
    {
        return gameObject.AddComponent<T>();
    }

    private static TextMeshProUGUI Text(Transform parent, string name, string text = "")
    {
        TextMeshProUGUI label = Add<TextMeshProUGUI>(Node(name, parent));
        label.text = text;
        return label;
    }

    private static Image Image(Transform parent, string name)
    {
        return Add<Image>(Node(name, parent));
    }

    /// <summary>
    /// A button is an Image with a Button on the same object, plus an optional child text named
    /// Label.
    /// </summary>
    private static Transform Button(Transform parent, string name, string label = null)
    {
        Image image = Image(parent, name);
        Add<Button>(image.gameObject);
        if (label != null)
        {
            Text(image.transform, "Label", label);
        }
        return image.transform;
    }

    /// <summary>One of several choices: its checkmark first, then its label.</summary>
    private static void Choice(Transform parent, string name)
    {
        Transform choice = Button(parent, name);
        Image(choice, "Check");
        Text(choice, "Label", name);
    }

    /// <summary>A box that toggles with a checkmark inside: name → Box → Check.</summary>
    private static Transform Toggle(Transform parent, string name)
    {
        Transform toggle = Button(parent, name, null);
        Image(Image(toggle, "Box").transform, "Check");
        return toggle;
    }

    /// <summary>
    /// A single clip keeps the bare name. Several clips are numbered from 1, so Clips("gulp", 3)
    /// makes "gulp 1", "gulp 2" and "gulp 3".
    /// </summary>
    private static AudioClip[] Clips(string name, int count = 1, float length = 0.4f)
    {
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++)
        {
            clips[i] = Host.Clip(count == 1 ? name : name + " " + (i + 1), length);
        }
        return clips;
    }

    private static BoxCollider Box(GameObject gameObject, Vector3 center, Vector3 size)
    {
        BoxCollider box = Add<BoxCollider>(gameObject);
        Host.Box(box, center, size);
        return box;
    }
    #endregion

    #region Assets
    private static void MakeAssets()
    {
        // Index 0 is the click sound and index 1 the back sound.
        uiSound = new[] { Host.Clip("button click", 0.1f), Host.Clip("button back", 0.1f) };
        random2 = Host.Sprite("random two");
        audioExtras = new GameManager.Audios
        {
            bell = Clips("school bell", 1, 6f),
            doorSounds = new[] { Host.Clip("door unlock", 0.4f), Host.Clip("door open", 1f), Host.Clip("door locked", 0.3f) },
            escapedSound = Clips("escaped", 1, 3f),
            hardModeAmbience = Clips("nightmare ambience", 1, 20f)
        };
        apple = Food();
        crumbledPaper = Paper();
        // Nine prefabs: slot 0 is the plain student, slots 1 to 4 are the four eaters, and slots 5
        // to 8 are the same eaters under "(M)" names.
        people = new GameObject[9];
        people[0] = PersonPrefab("Student", Person.PersonName.Person, 0);
        string[] names = { "Bella", "Tulpy", "Satie", "Ligeska" };
        for (int i = 0; i < 4; i++)
        {
            // Both copies of an eater share its name value, cast from i + 2, and its kind, which
            // runs 1 to 4 as Kind expects.
            people[i + 1] = PersonPrefab(names[i], (Person.PersonName)(i + 2), i + 1);
            people[i + 5] = PersonPrefab(names[i] + " (M)", (Person.PersonName)(i + 2), i + 1);
        }
    }

    private static GameObject Food()
    {
        GameObject food = Host.Prefab("Apple");
        Add<SkinnedMeshRenderer>(food).sharedMesh = Host.Mesh("apple", "Digested");
        Add<SphereCollider>(food).radius = 0.05f;
        Pickable(food, Item.ItemType.Food, 2, 0.2f, 16f, "apple thud",
            Host.Sprite("apple"), Host.Sprite("green apple"), Host.Sprite("crazy apple"), Host.Sprite("small apple"));
        return food;
    }

    private static GameObject Paper()
    {
        GameObject paper = Host.Prefab("Crumbled Paper");
        Add<MeshRenderer>(paper);
        Add<SphereCollider>(paper).radius = 0.04f;
        Pickable(paper, Item.ItemType.Paper, 1, 0.05f, 8f, "paper rustle", Host.Sprite("paper"));
        return paper;
    }

    /// <summary>
    /// Makes an object with its renderer and collider an item that can be picked up: tagged Item on
    /// layer 7, with a body, a sound source and its impact sounds.
    /// </summary>
    private static Item Pickable(GameObject gameObject, Item.ItemType type, int capacity, float mass, float loudness, string impact, params Sprite[] images)
    {
        gameObject.tag = "Item";
        gameObject.layer = 7;
        Add<Rigidbody>(gameObject).mass = mass;
        Add<AudioSource>(gameObject);
        Item item = Add<Item>(gameObject);
        item.itemtype = type;
        item.capacity = capacity;
        item.loudness = loudness;
        item.image = images;
        // Each item gets two numbered impact clips, such as "apple thud 1" and "apple thud 2",
        // each 0.3 long.
        item.audio.impacts = Clips(impact, 2, 0.3f);
        Add<ItemSounds>(gameObject);
        return item;
    }

    /// <summary>
    /// A person: kind 0 is the plain student; 1 Bella, 2 Tulpy, 3 Satie and 4 Ligeska are eaters with
    /// a belly. The prefab is a predator as well as prey, so the spawner decides who hunts.
    /// </summary>
    private static GameObject PersonPrefab(string name, Person.PersonName personName, int kind)
    {
        // Any kind above 0 is an eater; kind 0 gets a single plain uniform and no belly.
        bool eater = kind > 0;
        GameObject root = Host.Prefab(name);
        root.layer = 6;
        Person person = Add<Person>(root);
        CapsuleCollider capsule = Add<CapsuleCollider>(root);
        capsule.height = 1.6f;
        capsule.radius = 0.3f;
        capsule.center = new Vector3(0f, 0.8f, 0f);
        Add<Rigidbody>(root).mass = 50f;
        Animator animator = Add<Animator>(root);
        Add<AudioSource>(root);
        Add<NavMeshAgent>(root);
        Add<NavMeshObstacle>(root);

        // The body is the first child of the root. Its mesh carries every blend shape from
        // BodyShapes.
        Add<SkinnedMeshRenderer>(Node("Body", root.transform)).sharedMesh = Host.Mesh(name + " body", BodyShapes);
        Transform neck = Node("Neck", root.transform, new Vector3(0f, 1.35f, 0f)).transform;
        Transform head = Node("Head", neck, new Vector3(0f, 0.12f, 0f)).transform;
        Add<AudioSource>(head.gameObject);
        Transform view = Node("View", head, new Vector3(0f, 0.05f, 0.12f)).transform;
        Transform handRight = Node("Hand R", root.transform, new Vector3(0.3f, 0.9f, 0.25f)).transform;
        Transform handLeft = Node("Hand L", root.transform, new Vector3(-0.3f, 0.9f, 0.25f)).transform;

        // The bone starts inactive and cannot be interacted with. It is stored as body.bone with
        // its own sprite and clatter sound.
        GameObject bone = Node("Bone", root.transform, new Vector3(0f, 0.1f, 0f), false);
        bone.tag = "Bone";
        bone.layer = 7;
        Add<MeshRenderer>(bone);
        Box(bone, Vector3.zero, new Vector3(0.3f, 0.2f, 0.3f));
        Item boneItem = Add<Item>(bone);
        boneItem.itemtype = Item.ItemType.Bone;
        boneItem.interactable = false;
        boneItem.image = new[] { Host.Sprite("bones") };
        boneItem.audio.impacts = Clips("bone clatter");

        person.personName = personName;
        person.image = Host.Sprite(name);
        person.body.headTransform = head;
        person.body.view = view;
        person.body.handTransform = new[] { handRight, handLeft };
        person.body.bone = boneItem;
        person.audios.footsteps = Clips("footstep", 2, 0.25f);
        person.audios.otherSteps = Clips("soft step", 1, 0.3f);
        person.audios.preyFound = Clips("found you");
        person.audios.bellyHungers = Clips("belly growl", 1, 1.2f);
        person.audios.bellyGurgles = Clips("belly gurgle", 2, 0.8f);
        person.audios.bellyProcesses = Clips("belly churn", 1, 2f);
        person.audios.bellyDigest = Clips("belly digest", 1, 2f);
        person.audios.struggles = Clips("struggle", 2, 0.5f);
        person.audios.eats = Clips("gulp", 3, 0.4f);
        person.audios.burps = Clips("burp", 1, 0.8f);
        person.audios.vomits = Clips("vomit", 2, 0.8f);
        person.audios.reactions = Clips("reaction");
        person.audios.point = Clips("there they are");

        if (!eater)
        {
            person.summary = "An ordinary student who just wants to get out.";
            GameObject uniform = Node("Uniform", root.transform);
            Add<SkinnedMeshRenderer>(uniform).sharedMesh = Host.Mesh("uniform", "F");
            person.body.uniform = new[] { uniform.transform };
        }
        else
        {
            person.predator = true;
            // Eaters get two uniform pieces, named Uniform A and Uniform B from the letter
            // arithmetic.
            Transform[] uniforms = new Transform[2];
            for (int i = 0; i < uniforms.Length; i++)
            {
                GameObject uniform = Node("Uniform " + (char)('A' + i), root.transform);
                Add<SkinnedMeshRenderer>(uniform).sharedMesh = Host.Mesh("uniform", "Thighs_Squeezed");
                uniforms[i] = uniform.transform;
            }
            person.body.uniform = uniforms;

            // The belly sits at the front of the torso on layer 8, with its own sound source and a
            // Digest particle child.
            GameObject belly = Node("Belly", root.transform, new Vector3(0f, 0.9f, 0.15f));
            belly.layer = 8;
            Add<AudioSource>(belly);
            Add<SphereCollider>(belly).radius = 0.0001f;
            Add<MagicaCloth2.MagicaCloth>(belly);
            Add<ParticleSystem>(Node("Digest", belly.transform));
            person.body.belly.transform = belly.transform;
            person.body.belly.bellyRadiusMax = 0.005f;
            Kind(person, kind);
        }
        // Only Tulpy gets the extras: two ear nodes on the head with rotation angles and a time
        // multiplier.
        if (personName == Person.PersonName.Tulpy)
        {
            PersonAnimationExtras extras = Add<PersonAnimationExtras>(root);
            extras.animateObject = new[] { Node("Ear L", head, new Vector3(-0.1f, 0.1f, 0f)), Node("Ear R", head, new Vector3(0.1f, 0.1f, 0f)) };
            extras.rotationAngles = new Vector3(0f, 10f, 20f);
            extras.timeMultiplier = 2f;
        }

        // The hashes are computed once and captured by the conditions below.
        int speed = Animator.StringToHash("Speed"), crouch = Animator.StringToHash("Crouch"), movementZ = Animator.StringToHash("MovementZ");
        // The three movement conditions split on crouch and on MovementZ at 1.5, so at most one
        // holds at a time. Each feeds NewEventMove its own value: 0 for walking, 1 at MovementZ of
        // 1.5 or more, -1 crouched.
        Host.While(animator, a => a.GetFloat(speed) > 0.1f && !a.GetBool(crouch) && a.GetFloat(movementZ) < 1.5f, 0.5f, "NewEventMove", 0);
        Host.While(animator, a => a.GetFloat(speed) > 0.1f && !a.GetBool(crouch) && a.GetFloat(movementZ) >= 1.5f, 0.3f, "NewEventMove", 1);
        Host.While(animator, a => a.GetFloat(speed) > 0.1f && a.GetBool(crouch), 0.6f, "NewEventMove", -1);
        // Each animator trigger is paired with NewEventNext, its own time and its own value.
        Host.OnTrigger(animator, "Regurgitate", 1f, "NewEventNext", -2);
        Host.OnTrigger(animator, "StruggleTop", 1.2f, "NewEventNext", 3);
        Host.OnTrigger(animator, "StruggleBottom", 1.2f, "NewEventNext", 3);
        Host.OnTrigger(animator, "Next", 1f, "NewEventNext", 0);
        return root;
    }

    /// <summary>
    /// Each eater's build, as its prefab would hold it. A belly holds one or two people; as the
    /// chaser it holds twice that.
    /// </summary>
    private static void Kind(Person person, int kind)
    {
        Person.Body body = person.body;
        // All four kinds share the chaser multiplier of 2. Any kind outside 1 to 4 keeps only
        // this, with every other field left as the prefab had it.
        body.predatorData.capacityBellyMultiplier = 2f;
        switch (kind)
        {
            case 1:
                person.summary = "Bella never skips a meal, and never lets a chase go cold.";
                body.capacity = 150;
                body.belly.capacity = 150;
                body.belly.strength = 0.2f;
                body.sightLingerMultiplier = 1.2f;
                break;
            case 2:
                person.summary = "Tulpy is small and quiet, and holds only one at a time.";
                body.capacity = 100;
                body.belly.capacity = 110;
                body.moveSoundMultiplier = 0.6f;
                body.predatorData.speedAdd = 0.2f;
                break;
            case 3:
                person.summary = "Satie is big, slow and loud, and hard to get out of.";
                body.capacity = 190;
                body.belly.capacity = 200;
                body.belly.strength = 0.1f;
                body.moveSoundMultiplier = 1.4f;
                person.speed.@base = 2.6f;
                break;
            case 4:
                person.summary = "Ligeska has friends everywhere who point you out.";
                body.capacity = 140;
                body.belly.capacity = 150;
                body.belly.strength = 0.5f;
                body.sightLingerMultiplier = 0.6f;
                body.predatorData.description = "Influences other students.";
                person.effectTimerSet = 8f;
                break;
        }
    }
    #endregion

    #region Scene 0: the menu
    private static void BuildMenu(bool demo, bool touch)
    {
        GameObject managerObject = new GameObject("Game Manager");
        Add<AudioSource>(managerObject);
        GameManager manager = Add<GameManager>(managerObject);
        // The manager receives the prefabs and sounds from MakeAssets, so those fields must
        // already be filled.
        manager.people = people;
        manager.apple = apple;
        manager.crumbledPaper = crumbledPaper;
        manager.audioExtras = audioExtras;
        manager.demo = demo;
        manager.touchDisplay = touch;

        Transform canvas = Node("Canvas", managerObject.transform).transform;
        Add<Canvas>(canvas.gameObject);

        Transform game = Image(canvas, "Game").transform;
        Transform normal = Node("Normal", game).transform;
        // Slot 0 is the key slot and slot 1 the item slot, each with a Text child and then an Icon
        // child.
        for (int slot = 0; slot < 2; slot++)
        {
            Transform container = Button(normal, slot == 0 ? "Key Slot" : "Item Slot");
            Text(container, "Text");
            Image(container, "Icon");
        }
        Transform stomach = Button(normal, "Stomach Slot");
        Image(stomach, "Fill");
        Text(Node("Hunger", stomach).transform, "Text");
        // Trapped, Dead and Touch Controls start hidden, while Normal and Gameplay Text start
        // shown.
        Transform trapped = Node("Trapped", game, default, false).transform;
        Image(trapped, "Stomach");
        Text(trapped, "Text", "Swallowed!");
        Text(Node("Dead", game, default, false).transform, "Text", "You have been digested.");
        // Show leaves Gameplay Text out of the panel list, though its text still appears among the
        // labels.
        Text(game, "Gameplay Text");
        Transform touchControls = Node("Touch Controls", game, default, false).transform;
        Add<Joystick>(Node("Move Stick", touchControls));
        Add<Joystick>(Node("Look Stick", touchControls));
        foreach (string name in new[] { "Interact", "Crouch", "Run", "Pause" })
        {
            Button(touchControls, name, name);
        }

        // The pause panel starts hidden and holds the key list, the sensitivity slider and the
        // tips.
        Transform paused = Node("Paused", canvas, default, false).transform;
        Text(paused, "Title", "Paused");
        Button(paused, "Resume", "Resume");
        Button(paused, "Main Menu", "Main Menu");
        Transform options = Node("Options", paused).transform;
        foreach (string line in new[] { "[WASD] Move", "[Mouse] Look", "[Shift] Run", "[C] Crouch", "[F] Interact", "[Q] Switch", "[Esc] Pause" })
        {
            Text(options, line, line);
        }
        Add<Slider>(Node("Slider", Node("Sensitivity", options).transform));
        Transform tips = Node("Tips", paused).transform;
        Text(Node("Tip Box", tips).transform, "Tip");
        Text(Node("Page Box", tips).transform, "Page");
        Button(tips, "Next Tip", "Next");

        Text(Node("Loading", canvas, default, false).transform, "Text");

        GameObject menuObject = new GameObject("Menu");
        Add<AudioSource>(menuObject);
        UserInterfaceManager menu = Add<UserInterfaceManager>(menuObject);
        menu.uiSound = uiSound;
        menu.random_2 = random2;
        // Panels is the menu object's only child, and Show reads it through GetChild(0).
        Transform panels = Node("Panels", menuObject.transform).transform;

        // Only Main Menu is active at first; every other panel is built hidden.
        Transform main = Node("Main Menu", panels).transform;
        Text(main, "Title", "Main Menu");
        Button(main, "Start", "Start");
        Button(main, "Settings", "Settings");
        Button(main, "Exit", "Exit");

        Transform settings = Node("Settings", panels, default, false).transform;
        // Each quality and gender option is a Choice, so its first child is the checkmark that
        // Show checks.
        Transform quality = Node("Quality", settings).transform;
        foreach (string level in new[] { "Low", "Medium", "High" })
        {
            Choice(quality, level);
        }
        Transform gender = Node("Predator Gender", settings).transform;
        foreach (string choice in new[] { "Female", "Male" })
        {
            Choice(gender, choice);
        }
        Toggle(settings, "Student Predators");
        Button(settings, "Prey Select", "Prey Select");
        Toggle(settings, "Any Gender Students");
        Button(settings, "Delete Save", "Delete Save");

        Transform confirmation = Node("Confirmation", panels, default, false).transform;
        Text(confirmation, "Text", "Delete your save?");
        Button(confirmation, "Yes", "Yes");
        Button(confirmation, "No", "No");

        Transform modelSelect = Node("Model Select", panels, default, false).transform;
        Text(modelSelect, "Title");
        Transform details = Button(modelSelect, "Details");
        Transform portrait = Node("Portrait Block", details).transform;
        Text(portrait, "Summary");
        Image(portrait, "Portrait");
        Text(Node("Name Block", details).transform, "Name");
        Transform progress = Node("Progress", details).transform;
        Text(progress, "Wins");
        Text(Node("Status", progress).transform, "Text");
        Text(Node("Book", progress).transform, "Text");
        Toggle(details, "Nightmare");
        Transform traits = Node("Traits", modelSelect).transform;
        Text(traits, "Label", "Traits:");
        Text(traits, "Text");
        Transform models = Node("Models", modelSelect).transform;
        // Eleven model buttons, Model 0 to Model 10, each with an Icon.
        for (int i = 0; i < 11; i++)
        {
            Image(Button(models, "Model " + i), "Icon");
        }
        // The confirm button has an empty label, so Show lists it only once that text is set.
        Button(modelSelect, "Confirm", "");
        Text(Node("Predator Only", modelSelect).transform, "Text", "Nightmare mode unlocks with the book.");

        Text(Node("Map Select", panels, default, false).transform, "Text", "School");
    }
    #endregion

    #region Scene 1: the level
    /// <summary>
    /// In each entry, side -1 puts the room to the west, at negative x, and 1 to the east. The last
    /// value is the room's centre along the hall.
    /// </summary>
    private static readonly (Item.ItemIndex room, int floor, int side, float z)[] Rooms =
    {
        (Item.ItemIndex.Classroom1, Ground, -1, -40f), (Item.ItemIndex.Classroom2, Ground, -1, -20f), (Item.ItemIndex.Classroom3, Ground, -1, 0f),
        (Item.ItemIndex.Classroom4, Ground, -1, 20f), (Item.ItemIndex.Classroom5, Ground, -1, 40f), (Item.ItemIndex.Restroom1, Ground, 1, -20f),
        (Item.ItemIndex.SecurityRoom, Ground, 1, 0f), (Item.ItemIndex.StorageRoom, Ground, 1, 20f), (Item.ItemIndex.TheatreRoom, Ground, 1, 40f),
        (Item.ItemIndex.Classroom6, Upstairs, -1, -30f), (Item.ItemIndex.Classroom7, Upstairs, -1, -10f), (Item.ItemIndex.Classroom8, Upstairs, -1, 10f),
        (Item.ItemIndex.Restroom2, Upstairs, -1, 30f), (Item.ItemIndex.Library, Upstairs, 1, -30f), (Item.ItemIndex.NurseOffice, Upstairs, 1, -10f),
        (Item.ItemIndex.PrincipleOffice, Upstairs, 1, 10f), (Item.ItemIndex.RestroomB, Basement, -1, -10f), (Item.ItemIndex.JanitorRoom, Basement, -1, 10f),
        (Item.ItemIndex.Kitchen, Basement, 1, -10f), (Item.ItemIndex.PowerRoom, Basement, 1, 10f)
    };

    /// <summary>Storeys lie 4.5 units apart, so people on neighbouring floors are more than 4 units apart.</summary>
    public static float Height(int floor)
    {
        // Ground gives 0, Upstairs 4.5 and Basement -4.5.
        return Math.Sign(floor) * 4.5f;
    }

    /// <summary>
    /// The flights of stairs at the south end of the hall, by the entrance, each by the ends of its
    /// middle line: from a landing between them, one climbs eastward to the upstairs floor and one
    /// goes down westward to the basement.
    /// </summary>
    public static readonly (Vector3 lower, Vector3 upper) FlightUp = (new Vector3(2.5f, Height(Ground), -50.5f), new Vector3(10.5f, Height(Upstairs), -50.5f)),
        FlightDown = (new Vector3(-10.5f, Height(Basement), -50.5f), new Vector3(-2.5f, Height(Ground), -50.5f));

    /// <summary>
    /// Searches the table in order. A room not in it, such as Entrance, falls back to a point out
    /// at z -58, beside the finish. For example, Classroom3 gives (-9, 0, 0) and Library gives (9,
    /// 4.5, -30).
    /// </summary>
    public static Vector3 RoomCenter(Item.ItemIndex room)
    {
        foreach ((Item.ItemIndex index, int floor, int side, float z) in Rooms)
        {
            if (index == room)
            {
                return new Vector3(side * 9f, Height(floor), z);
            }
        }
        return new Vector3(0f, 0f, -58f);
    }

    private static void BuildLevel()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        Add<Camera>(camera);
        Add<AudioListener>(camera);

        Transform building = new GameObject("Building").transform;
        // The basement slab is one piece, 100 by 124, from y -5 to -4.5.
        Block(building, "Floor " + Basement, new Vector3(-50f, Height(Basement) - 0.5f, -62f), new Vector3(50f, Height(Basement), 62f));
        foreach ((int floor, (Vector3 lower, Vector3 upper) flight) in new[] { (Ground, FlightDown), (Upstairs, FlightUp) })
        {
            // The slab is four boxes around the opening that the flight coming up through it passes.
            float top = Height(floor), west = Math.Min(flight.lower.x, flight.upper.x) + 0.5f, east = Math.Max(flight.lower.x, flight.upper.x) - 0.5f;
            float south = flight.lower.z - 1.5f, north = flight.lower.z + 1.5f;
            Block(building, "Floor " + floor, new Vector3(-50f, top - 0.5f, -62f), new Vector3(west, top, 62f));
            Block(building, "Floor " + floor, new Vector3(east, top - 0.5f, -62f), new Vector3(50f, top, 62f));
            Block(building, "Floor " + floor, new Vector3(west, top - 0.5f, -62f), new Vector3(east, top, south));
            Block(building, "Floor " + floor, new Vector3(west, top - 0.5f, north), new Vector3(east, top, 62f));
            // The flight is built once per slab loop, so each of the two flights appears exactly
            // once.
            Stairs(building, flight.lower, flight.upper);
        }
        Host.Flights(FlightUp, FlightDown);

        Transform items = new GameObject("Items").transform;
        Transform doors = Node("Doors", items).transform, keys = Node("Keys", items).transform, food = Node("Food", items).transform;
        Node("Papers", items);
        Transform books = Node("Book", items).transform;
        foreach ((Item.ItemIndex room, int floor, int side, float z) in Rooms)
        {
            // Doors stand in the hall walls at x = side × 4, hinged 0.5 below the room's z.
            // East-side doors swing the negative way.
            Door(doors, room, new Vector3(side * 4f, Height(floor), z - 0.5f), 0f, side > 0);
            for (int end = -1; end <= 1; end += 2)
            {
                // The two wall pieces are centred 2.8 on either side of z and are each 4.4 long.
                // They span z-5 to z-0.6 and z+0.6 to z+5, which leaves a 1.2 gap for the door.
                GameObject wall = Node("Wall " + room, building, new Vector3(side * 4f, Height(floor) + 1.5f, z + end * 2.8f));
                Box(wall, Vector3.zero, new Vector3(0.2f, 3f, 4.4f));
            }
        }
        Item leftLeaf = Door(doors, Item.ItemIndex.Entrance, new Vector3(-1f, 0f, -55f), 90f, false);
        Item rightLeaf = Door(doors, Item.ItemIndex.Entrance, new Vector3(1f, 0f, -55f), -90f, true);
        // The entrance is two leaves, each linked to the other.
        leftLeaf.itemLinked = rightLeaf;
        rightLeaf.itemLinked = leftLeaf;
        // Rooms left out of this list get no key. The Entrance key lands at RoomCenter's fallback
        // point by the finish.
        foreach (Item.ItemIndex room in new[]
        {
            Item.ItemIndex.Classroom1, Item.ItemIndex.Classroom2, Item.ItemIndex.Classroom3, Item.ItemIndex.Classroom4, Item.ItemIndex.Classroom5,
            Item.ItemIndex.SecurityRoom, Item.ItemIndex.Classroom6, Item.ItemIndex.Classroom7, Item.ItemIndex.Classroom8, Item.ItemIndex.Library,
            Item.ItemIndex.NurseOffice, Item.ItemIndex.PrincipleOffice, Item.ItemIndex.JanitorRoom, Item.ItemIndex.Kitchen, Item.ItemIndex.PowerRoom,
            Item.ItemIndex.Entrance
        })
        {
            Item key = Loose(keys, "Key " + room, RoomCenter(room), Item.ItemType.Key, 1, new Vector3(0.12f, 0.02f, 0.05f), "key jingle");
            key.itemIndex = room;
            key.loudness = 24f;
            key.name = room == Item.ItemIndex.Entrance ? "Exit Key" : room + " Key";
        }
        // With the kitchen centre at (9, -4.5, -10), the apple appears at (9, -4.2, -10).
        UnityEngine.Object.Instantiate(apple, RoomCenter(Item.ItemIndex.Kitchen) + Vector3.up * 0.3f, Quaternion.identity, food).name = "Apple";
        // Loose lifts the book 0.3, so it sits just above the world origin.
        Loose(books, "Book", Vector3.zero, Item.ItemType.Book, 3, new Vector3(0.25f, 0.05f, 0.3f), "book slap");

        PatrolPaths();

        Transform[] spawns = new Transform[7];
        (float x, float z, float width, float depth)[] spawnBoxes =
        {
            (0f, 30f, 4f, 6f), (0f, -45f, 4f, 6f), (0f, -30f, 4f, 6f), (20f, -10f, 6f, 6f), (20f, 10f, 6f, 6f), (0f, 10f, 4f, 6f), (0f, -10f, 4f, 6f)
        };
        // Spawns are points at ground level. Their x and y scale carry the width and depth of the
        // area, for example 6 by 6 for the two spawns at x 20.
        for (int i = 0; i < spawns.Length; i++)
        {
            spawns[i] = new GameObject("Spawn " + i).transform;
            spawns[i].position = new Vector3(spawnBoxes[i].x, 0f, spawnBoxes[i].z);
            spawns[i].localScale = new Vector3(spawnBoxes[i].width, spawnBoxes[i].depth, 1f);
        }
        // Only Spawn 0 is tagged Respawn.
        spawns[0].gameObject.tag = "Respawn";

        GameObject finish = new GameObject("Finish");
        finish.tag = "Finish";
        // The finish lies out past the entrance doors at z -55, 4 wide, 2 high and 3 deep.
        finish.transform.position = new Vector3(0f, 1f, -58f);
        finish.transform.localScale = new Vector3(4f, 2f, 3f);

        foreach (float z in new[] { -20f, 20f })
        {
            GameObject speaker = new GameObject("Loud Speaker");
            speaker.tag = "LoudSpeaker";
            speaker.transform.position = new Vector3(0f, 3f, z);
            Add<AudioSource>(speaker);
        }

        GameObject level = new GameObject("Level");
        Transform spots = Node("Item Spots", level.transform).transform;
        Add<MeshRenderer>(Node("Key Marker", level.transform, default, false));
        SceneData sceneData = Add<SceneData>(level);
        sceneData.spawnPersons = spawns;
        sceneData.finish = new[] { finish.transform };
        sceneData.doorsToUnlockForKey = 3;
        // One spot group per room plus six hall groups, two per floor at z -25 and 25: 20 + 6 = 26
        // groups.
        SceneData.ItemFloorsSorted[] groups = new SceneData.ItemFloorsSorted[Rooms.Length + 6];
        for (int i = 0; i < Rooms.Length; i++)
        {
            // Each room gets four spots, 3 apart.
            groups[i] = Spots(spots, Rooms[i].room, Rooms[i].floor, RoomCenter(Rooms[i].room), 4, 3f);
        }
        int group = Rooms.Length;
        foreach (int floor in new[] { Ground, Upstairs, Basement })
        {
            foreach (float z in new[] { -25f, 25f })
            {
                // Hall spot groups carry the Null room index and ten spots, 2 apart.
                groups[group++] = Spots(spots, Item.ItemIndex.Null, floor, new Vector3(0f, Height(floor), z), 10, 2f);
            }
        }
        sceneData.itemLocations = groups;
    }

    /// <summary>A box collider on layer 0 between two corners, as floors and steps are.</summary>
    private static void Block(Transform parent, string name, Vector3 min, Vector3 max)
    {
        // The node sits at the midpoint and the collider size is max - min. The basement slab,
        // from y -5 to -4.5, is therefore centred at -4.75 and is 0.5 thick.
        Box(Node(name, parent, (min + max) * 0.5f), Vector3.zero, max - min);
    }

    /// <summary>A flight of 14 solid steps, 0.3 high, 0.5 deep and 3 wide, along x between its two ends.</summary>
    private static void Stairs(Transform parent, Vector3 lower, Vector3 upper)
    {
        // The direction comes from the sign of the x difference. For FlightUp, starting at x 2.5,
        // step 1 spans x 3 to 3.5 with its top at 0.3, and step 14 spans 9.5 to 10 with its top at
        // 4.2. Each step is solid from lower.y up to its top.
        float direction = Math.Sign(upper.x - lower.x);
        for (int step = 1; step <= 14; step++)
        {
            float near = lower.x + direction * step * 0.5f, far = near + direction * 0.5f;
            Block(parent, "Step " + step, new Vector3(Math.Min(near, far), lower.y, lower.z - 1.5f), new Vector3(Math.Max(near, far), lower.y + step * 0.3f, lower.z + 1.5f));
        }
    }

    /// <summary>A door leaf, hinged at its origin and one unit wide; it swings around the vertical.</summary>
    private static Item Door(Transform parent, Item.ItemIndex room, Vector3 hinge, float yaw, bool negativeRotation)
    {
        GameObject door = Node("Door " + room, parent);
        door.tag = "Door";
        door.layer = 3;
        door.transform.position = hinge;
        // The door is pitched -90 about x and turned by yaw about the vertical. The collider's
        // offsets are given in that rotated frame.
        door.transform.rotation = Quaternion.Euler(-90f, yaw, 0f);
        Add<MeshRenderer>(door);
        Box(door, new Vector3(0f, -0.5f, 1.1f), new Vector3(0.1f, 1f, 2.2f));
        Add<AudioSource>(door);
        // The Leaf child holds the Panel and, offset from the hinge, the Handle.
        Transform leaf = Node("Leaf", door.transform).transform;
        Node("Panel", leaf);
        Node("Handle", leaf, new Vector3(0f, -0.85f, 1f));
        Item item = Add<Item>(door);
        item.itemtype = Item.ItemType.Door;
        item.itemIndex = room;
        item.negativeRotation = negativeRotation;
        item.capacity = 100;
        item.image = new[] { Host.Sprite("door") };
        item.audio.impacts = Clips("door knock");
        return item;
    }

    /// <summary>An item in the level with a box collider, just above its place.</summary>
    private static Item Loose(Transform parent, string name, Vector3 position, Item.ItemType type, int capacity, Vector3 size, string impact)
    {
        GameObject loose = Node(name, parent, position + Vector3.up * 0.3f);
        Add<MeshRenderer>(loose);
        Box(loose, Vector3.zero, size);
        // Mass is a tenth of capacity and loudness is 32. The sprite is named after the type in
        // lower case, such as "key" or "book".
        return Pickable(loose, type, capacity, capacity * 0.1f, 32f, impact, Host.Sprite(type.ToString().ToLowerInvariant()));
    }

    /// <summary>Item spots in two rows, a step apart, just above the floor.</summary>
    private static SceneData.ItemFloorsSorted Spots(Transform parent, Item.ItemIndex room, int floor, Vector3 center, int count, float step)
    {
        Transform group = Node("Spots " + room + " " + floor, parent).transform;
        for (int i = 0; i < count; i++)
        {
            // Even i goes to -step in x and odd i to +step, with each pair of spots sharing a z.
            // With count 4 and step 3, the z offsets come out as -2.25 for the first pair and 0.75
            // for the second.
            Node("Spot " + i, group).transform.position = center + new Vector3(i % 2 == 0 ? -step : step, 0.3f, (i / 2 - (count - 1) / 4f) * step);
        }
        return new SceneData.ItemFloorsSorted { transform = group, floor = floor, itemIndex = room };
    }

    /// <summary>
    /// Patrol areas on the ground floor: five along the hall, linked in a chain; one in each ground
    /// room, linked to the hall; two out in the yard as side trips.
    /// </summary>
    private static void PatrolPaths()
    {
        Transform paths = new GameObject("Patrol Paths").transform;
        // The 90° pitch lays the area flat, so the scale's x and y give its width and depth on the
        // ground.
        PatrolPath Path(string name, Vector3 position, Item.ItemIndex room, bool other, float width, float depth)
        {
            GameObject area = Node(name, paths);
            area.transform.position = position;
            area.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            area.transform.localScale = new Vector3(width, depth, 1f);
            Add<MeshRenderer>(area).enabled = false;
            PatrolPath path = Add<PatrolPath>(area);
            path.room = room;
            path.pathOther = other;
            return path;
        }
        // Links run both ways, and each call appends to both lists.
        void Link(PatrolPath a, PatrolPath b)
        {
            a.pathsLinked = Append(a.pathsLinked, b);
            b.pathsLinked = Append(b.pathsLinked, a);
        }
        PatrolPath[] hall = new PatrolPath[5];
        for (int i = 0; i < hall.Length; i++)
        {
            // The hall areas sit at z -40, -20, 0, 20 and 40, matching the z values of the ground
            // rooms.
            hall[i] = Path("Hall " + i, new Vector3(0f, 0f, -40f + i * 20f), Item.ItemIndex.Null, false, 6f, 14f);
            if (i > 0)
            {
                Link(hall[i - 1], hall[i]);
            }
        }
        foreach ((Item.ItemIndex room, int floor, int side, float z) in Rooms)
        {
            if (floor == Ground)
            {
                // Each ground room links to the nearest hall area. Restroom1 at z -20 gives (−20 +
                // 40) / 20 = 1, so it links to hall[1]; the clamp keeps any z inside indices 0 to
                // 4.
                Link(Path("Room " + room, RoomCenter(room), room, false, 6f, 6f), hall[Mathf.Clamp(Mathf.RoundToInt((z + 40f) / 20f), 0, 4)]);
            }
        }
        // The yard areas are marked pathOther and each links only to one hall area.
        Link(Path("Yard South", new Vector3(20f, 0f, -30f), Item.ItemIndex.Null, true, 10f, 10f), hall[1]);
        Link(Path("Yard North", new Vector3(20f, 0f, 30f), Item.ItemIndex.Null, true, 10f, 10f), hall[3]);
    }

    /// <summary>
    /// Copies the paths into an array one longer and puts the new path last, so links keep the
    /// order in which they were made.
    /// </summary>
    private static PatrolPath[] Append(PatrolPath[] paths, PatrolPath path)
    {
        PatrolPath[] longer = new PatrolPath[paths.Length + 1];
        paths.CopyTo(longer, 0);
        longer[paths.Length] = path;
        return longer;
    }
    #endregion
}
