/*
 * Gives a scene object its item behaviour, covering carried props, food, keys and doors. Awake
 * caches the renderer, collider, rigidbody and audio source, fills in the display name, measures
 * the item's size for drop placement and may roll a random apple variant. Pickup moves the item
 * into or out of a Person's inventory slot and toggles physics to match. ColorChange tints the
 * material, which CheckDoorLocked uses to mark keys. The door methods rotate the door and animate
 * its handle through coroutines, and SoundImpact plays the drop sound heard by the game's audio
 * system.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// SCRIPT IS USED FOR ALL ITEMS

public class Item : MonoBehaviour
{
    // Define which type of item it is
    public enum ItemType { Null, Key, Food, Door, Bone, Book, Paper }
    public ItemType itemtype = ItemType.Null;

    // Item Index represents what room an item belongs to
    public enum ItemIndex {
        Null = 0, Classroom1 = 101, Classroom2 = 102, Classroom3 = 103, Classroom4 = 104, Classroom5 = 105, // #0  - #5
        Classroom6 = 201, Classroom7 = 202, Classroom8 = 203, SecurityRoom = 106, StorageRoom = 107,        // #6  - #10
        PrincipleOffice = 204, NurseOffice = 205, Library = 206, Kitchen = 99, PowerRoom = 98,               // #11 - #15
        JanitorRoom = 97, Entrance = 1, Restroom1 = 109, Restroom2 = 209, RestroomB = 91,                    // #16 - #20
        TheatreRoom = 108                                                                                    //  #21
    }
    /// <summary>
    /// Keys also use this value as the lookup into sceneData.roomsLocked in CheckDoorLocked.
    /// </summary>
    public ItemIndex itemIndex = ItemIndex.Null;
    [HideInInspector] public ItemIndex inroomIndex = ItemIndex.Null;

    [Tooltip("Manually name gameobjects that should share the same name")]
    public new string name;

    [Tooltip("Can the item be picked up")]
    public bool interactable = true;
    [Tooltip("How far can this item be heard if dropped")]
    public float loudness = 32f;
    [Tooltip("If eaten, how much space does this take up")]
    public int capacity;
    
    [Tooltip("For doors: negative or positive rotation")]
    public bool negativeRotation;

    /// <summary>
    /// A door that opens together with this one. OpenDoor forwards the open request to it only
    /// while that door is still interactable.
    /// </summary>
    public Item itemLinked;
    [HideInInspector] public Component meshRenderer;
    Collider collider;
    Rigidbody rigidbody;
    AudioSource audioSource;
    /// <summary>
    /// Needs a Rigidbody on the object, because Awake leaves the cached field null when there is
    /// none.
    /// </summary>
    public float Mass
    {
        get { return rigidbody.mass; }
        set { rigidbody.mass = value; }
    }
    /// <summary>
    /// Set by Pickup when the item is taken and cleared by SoundImpact on the first impact after a
    /// drop.
    /// </summary>
    [HideInInspector] public Person holder;

    // Item Sprite
    public Sprite[] image = new Sprite[1];
    [HideInInspector] public int imageIndex;

    /// <summary>
    /// Used by Pickup to push a dropped item far enough from the body. Awake computes it only for
    /// food, keys, bones and books, so it stays 0 for other types.
    /// </summary>
    [HideInInspector] public float sideLongest;

    [System.Serializable]
    public class Audios
    {
        public AudioClip[] impacts;
    }
    public Audios audio = new Audios();


    

    /// <summary>
    /// Food looks up a SkinnedMeshRenderer instead of a MeshRenderer. Later code depends on this:
    /// Pickup and ColorChange check the runtime type of meshRenderer, and AppleCrazyFX casts it
    /// straight to SkinnedMeshRenderer.
    /// </summary>
    private void Awake()
    {
        // SEARCH MeshRenderer
        if (itemtype != ItemType.Food)
        {
            meshRenderer = GetComponent<MeshRenderer>(); // Found normally
        }
        else // Food controls blend shapes which are in SkinnedMeshRenderer
        {
            meshRenderer = GetComponent<SkinnedMeshRenderer>();
        }

        collider = GetComponent<Collider>();

        if (TryGetComponent(out Rigidbody rigidbody))
        {
            this.rigidbody = rigidbody;
        }

        if (TryGetComponent(out AudioSource audioSource))
        {
            this.audioSource = audioSource;
        }

        // Awake only fills the name in when nothing was typed in the Inspector, so a manual name
        // always wins.
        if (name == "")
        {
            if (itemtype == ItemType.Bone)
            {
                name = transform.root.name; // Takes the parents name
            }
            else
            {
                name = transform.name;
            }
        }

        if (itemtype is ItemType.Food or ItemType.Key or ItemType.Bone or ItemType.Book)
        {
            if (collider is SphereCollider)
            {
                SphereCollider sphere = (SphereCollider)collider;
                // Sphere size is the diameter. For example, radius 0.1 gives 0.201.
                sideLongest = sphere.radius * 2.01f; // Slight leniency for invisible ground
            }
            else if (collider is BoxCollider)
            {
                // Box size is the largest axis of the world-space bounds, so it already includes
                // the object's scale and rotation.
                BoxCollider box = (BoxCollider)collider;
                sideLongest = box.bounds.size.x; // The world size of the collider

                if (box.bounds.size.y > sideLongest)
                {
                    sideLongest = box.bounds.size.y;
                }

                if (box.bounds.size.z > sideLongest)
                {
                    sideLongest = box.bounds.size.z;
                }
            }

            if (itemtype == ItemType.Food)
            {
                // The result is an int from 0 to 100 inclusive, 101 values in all. 0 to 71 keeps
                // the plain apple (72 values), 72 to 79 gives a small apple (8), 80 to 96 a green
                // apple (17) and 97 to 100 a crazy apple (4).
                int randomNumber = Random.Range(0, 101);

                if (randomNumber >= 72 && randomNumber < 80)
                {
                    imageIndex = 3;
                    name = "Small Apple";
                    gameObject.name = "Apple (Small)";

                    // Half the capacity, rounded; a tie goes to the even number, so 7 becomes 4
                    // and 5 becomes 2.
                    capacity = Mathf.RoundToInt(capacity / 2f);
                    transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                }
                else if (randomNumber >= 80 && randomNumber < 97)
                {
                    imageIndex = 1;
                    name = "Green Apple";
                    gameObject.name = "Apple (Green)";
                    ColorChange(new Color(0.2f, 0.8f, 0.2f));
                }
                else if (randomNumber >= 97)
                {
                    imageIndex = 2;
                    name = "Crazy Apple";
                    gameObject.name = "Apple (Crazy)";
                    ColorChange(new Color(0.4f, 0.0f, 0.65f));
                    // AppleCrazyFX keeps running until blend shape 0 moves off zero.
                    StartCoroutine(AppleCrazyFX());
                }
            }
        }
    }

    // PICKING UP ITEMS IS CALLED FROM PLAYER INTERACT SCRIPT

    public void Pickup(Person person, int intValue, bool repeat = false) // 0 = nothing, 1 = on, 2 = on repeat, -1 = off, -2 = off repeat
    {
        // Different mesh renderer types
        MeshRenderer meshRenderer = null;
        // Pickup branches on intValue. 1 picks the item up into a hand slot. 2 picks it up and
        // then hides it, leaving the slot empty. -1 drops it in front of the person. -2 drops it
        // with repeat set, shows it again and pushes it.
        SkinnedMeshRenderer skinnedMeshRenderer = null;

        if (this.meshRenderer is MeshRenderer)
        {
            meshRenderer = (MeshRenderer)this.meshRenderer;
        }
        else if (this.meshRenderer is SkinnedMeshRenderer)
        {
            skinnedMeshRenderer = (SkinnedMeshRenderer)this.meshRenderer;
        }

        // Hand
        int itemIndex = 0;
        // Slot 0 holds keys and anything held by Tulpy, and slot 1 holds every other item.
        if (itemtype != ItemType.Key && person.personName != Person.PersonName.Tulpy) // Keys are held in the other hand. Tulpy can only hold a key
        {
            itemIndex = 1;
        }

        // References for pickup/drop
        Vector3 dirNew = person.transform.forward;

        if (intValue == 1)
        {
            // The item is switched to kinematic with its collider off while carried, so it no
            // longer collides or falls. The -1 branch reverses each of these settings.
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;

            rigidbody.isKinematic = true;
            collider.enabled = false;
            interactable = false; // Don't want to pick up the same item

            // Inventory
            if (holder != null)
            {
                // The previous holder's slot is cleared only if it still points at this item, so
                // the holder's other item is never removed by mistake.
                if (holder.inventory[itemIndex] == this)
                {
                    holder.inventory[itemIndex] = null; // Previous holder
                    GameManager.instance.InventoryUpdateUI(holder);
                }
            }

            if (person.inventory[itemIndex] != null) // Drop the item we're already holding
            {
                // Whatever the person already holds in this slot is dropped first through the -1
                // path, which frees the slot before this item takes it.
                person.inventory[itemIndex].Pickup(person, -1);
            }
            person.inventory[itemIndex] = this;
            holder = person;
        }
        else if (intValue == 2) // Repeat edition
        {
            Pickup(person, 1, true); // Recall for repeat

            // The pickup above stored the item in the slot, and this line empties it again, so the
            // item stays kinematic and holder stays set but it is not in the inventory.
            person.inventory[itemIndex] = null;

            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }
            else if (skinnedMeshRenderer != null)
            {
                skinnedMeshRenderer.enabled = false;
            }
        }
        else if (intValue == -1)
        {
            collider.enabled = true;
            rigidbody.isKinematic = false;
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;

            if (!repeat)
            {
                person.inventory[itemIndex] = null;
            }

            // Null and Bone items stay non-interactable after a drop, so they cannot be picked up
            // again.
            switch (itemtype)
            {
                case ItemType.Null: break;
                case ItemType.Bone: break; // Item has disposed of
                default: interactable = true; break;
            }
            
            // Detect if there is an item three directions in front where the item should be placed down 
            bool overrideBody = false;
            float placementLength = sideLongest + person.RadiusCurrent;
            // The distance is the item size plus the body radius, stretched by 1% when
            // colliderOther[0] is empty, or by 100 times that collider's radius when it is set.
            // For example, sideLongest 0.2 and RadiusCurrent 0.3 give 0.5, which becomes 0.505
            // with no collider.
            placementLength = person.colliderOther[0] == null ? placementLength + placementLength * 0.01f : placementLength + person.colliderOther[0].radius * 100f; // Collider for give item check

            Vector3 placement = person.HeadPosition; // Start at the head

            // A normal drop starts at the person's centre at hand height. A repeat drop, or a
            // person with no hand transform, starts at the head and uses the head's facing.
            if (!repeat && person.body.handTransform[itemIndex] != null)
            {
                placement = new Vector3(person.transform.position.x, person.body.handTransform[itemIndex].position.y, person.transform.position.z); // Get the arm pos but reset the height
            }
            else // Fallback if no hand
            {
                overrideBody = true;
                dirNew = person.body.headTransform.forward;
            }

            // If something lies within reach along the drop direction, the start point is moved. A
            // normal drop starts at the top of the person and travels half the body radius
            // forward. The head-based case starts from the body's middle and travels backward.
            if (Physics.Raycast(placement, dirNew, placementLength, 265))
            {
                if (!overrideBody)
                {
                    placement = new Vector3(person.transform.position.x, person.transform.position.y + person.HeightCurrent + sideLongest, person.transform.position.z); // Start at the top
                    placementLength = person.RadiusCurrent * 0.5f; // Reset for the upwards raycast
                }
                else // Start from the mid
                {
                    placement = person.MidPosition;
                    dirNew = -person.transform.forward;
                }
            }

            // The final spot is the start point pushed along the chosen direction by the computed
            // length.
            transform.position = placement + dirNew * placementLength;
        }
        else if (intValue == -2) // Repeat edition
        {
            // The nested -1 call changes only its own copy of dirNew, so the push below always
            // uses the person's forward direction.
            Pickup(person, -1, true);

            if (meshRenderer != null)
            {
                meshRenderer.enabled = true;
            }
            else if (skinnedMeshRenderer != null)
            {
                skinnedMeshRenderer.enabled = true;
            }

            // VelocityChange ignores mass, so the scale by 1/mass is applied here and then clamped
            // to the range 0.1 to 4. For example, mass 2 gives 2, mass 0.5 gives 8 and is capped
            // to 4, and mass 50 gives 0.08 and is raised to 0.1.
            float force = 4f / rigidbody.mass;
            if (force > 4f)
            {
                force = 4f;
            }
            else if (force < 0.1f)
            {
                force = 0.1f;
            }

            rigidbody.AddForce(dirNew * force, ForceMode.VelocityChange); // Push the item from body on ground
        }
        // Each call refreshes the UI, including the nested calls made by the 2 and -2 branches.
        GameManager.instance.InventoryUpdateUI(person);
    }

    /// <summary>
    /// Passing a colour sets _Color and turns _Color_Blend to 1. Passing null sets the blend back
    /// to 0 and leaves _Color unchanged.
    /// </summary>
    public void ColorChange(Color? color = null)
    {
        float value = 0f;
        if (meshRenderer is SkinnedMeshRenderer)
        {
            SkinnedMeshRenderer renderer = (SkinnedMeshRenderer)meshRenderer; // For models with blend shapes

            if (color != null)
            {
                value = 1f;
                renderer.material.SetColor("_Color", (Color)color);
            }
            renderer.material.SetFloat("_Color_Blend", value);
        }
        else if (meshRenderer is MeshRenderer)
        {
            MeshRenderer renderer = (MeshRenderer)meshRenderer;

            if (color != null)
            {
                value = 1f;
                renderer.material.SetColor("_Color", (Color)color);
            }
            renderer.material.SetFloat("_Color_Blend", value);
        }
    }

    public void CheckDoorLocked()
    {
        // Lock tinting runs only outside hard mode. A key turns purple while its room is locked
        // and returns to its normal look otherwise.
        if (!GameManager.hard)
        {
            if (itemtype == ItemType.Key)
            {
                if (GameManager.instance.sceneData.roomsLocked[itemIndex].locked)
                {
                    ColorChange(new Color(0.4f, 0.0f, 0.65f)); // Purple color
                }
                else // Unlocked
                {
                    ColorChange();
                }
            }
        }
    }

    public void SoundImpact(Person person = null) // ItemSounds.cs
    {
        // The first impact after a drop is credited to the person who held the item, and then the
        // holder is released.
        if (holder != null)
        {
            person = holder;
            holder = null; // Dropped item on ground
        }

        // With the default loudness of 32, volume is 0.5. The impacts array must hold at least one
        // clip, or the random index fails.
        float volume = loudness / 64f;

        GameManager.AudioManager(audio.impacts[Random.Range(0, audio.impacts.Length)], audioSource, volume, loudness, person);
    }

    public void SetForce(Vector3 direction, float amount)
    {
        rigidbody.AddForce(direction * amount, ForceMode.VelocityChange); // For doors
    }

    IEnumerator AppleCrazyFX()
    {
        Vector3 scale = transform.localScale;

        // This cast assumes a food item, since Awake only starts the coroutine for the crazy
        // apple.
        SkinnedMeshRenderer skinnedMeshRenderer = (SkinnedMeshRenderer)meshRenderer;

        // Every frame the same random offset of up to ±0.016 is applied to all three axes, which
        // makes the apple jitter. The original scale is restored once blend shape 0 gets any
        // weight.
        while (skinnedMeshRenderer.GetBlendShapeWeight(0) == 0f)
        {
            float variance = Random.Range(-0.016f, 0.016f);
            transform.localScale = new Vector3(scale.x + variance, scale.y + variance, scale.z + variance);

            yield return null;
        }
        transform.localScale = scale;

        yield return null;
    }

    public void OpenDoorCoroutine(Item item = null, bool instant = false, Person person = null, bool open = true)
    {
        // A door that is locked, already opening or already opened ignores the request, because
        // OpenDoor clears interactable.
        if (!interactable) // Is the door locked or undoor
        {
            return;
        }

        if (!open)
        {
            // The shut sound and handle rattle play only while the shared door sound timer is
            // idle, and the timer is then started for 1 second. This branch never rotates the
            // door.
            if (GameManager.instance.soundDoorTimer == 0f)
            {
                GameManager.AudioManager(GameManager.instance.audioExtras.doorSounds[2], audioSource, 0.3f, 40f, person); // Shut
                StartCoroutine(GameManager.instance.DoorTimerSound(1f));
                StartCoroutine(OpenDoorHandleFX(0));
            }
        }
        else
        {
            StartCoroutine(OpenDoor(item, instant, person));
        }
    }

    IEnumerator OpenDoor(Item item, bool instant, Person person)
    {
        // interactable is cleared before the linked door is opened. If that door links back to
        // this one, its forwarded call then returns early instead of looping.
        interactable = false;

        float timer = 0f;
        bool complete = false;

        int sign = 1;
        if (negativeRotation)
        {
            sign = -1;
        }

        Vector3 rotation = transform.eulerAngles;

        if (itemLinked != null && itemLinked.interactable)
        {
            itemLinked.OpenDoorCoroutine(null, instant, person);
        }

        // A normal open plays the jiggle sound, reports the unlock with the key item, animates the
        // handle and waits 0.4 seconds before the opening sound and the swing.
        if (!instant)
        {
            GameManager.AudioManager(GameManager.instance.audioExtras.doorSounds[0], audioSource, 0.4f, 24f, person); // Unlocked jiggle
            GameManager.instance.sceneData.DoorUnlocked(item);
            StartCoroutine(OpenDoorHandleFX(1));
            yield return new WaitForSeconds(0.4f);
            GameManager.AudioManager(GameManager.instance.audioExtras.doorSounds[1], audioSource, 0.8f, 64f, person);
        }
        else
        {
            // An instant open starts the timer at 1, so the first loop pass puts the door fully
            // open in a single frame.
            timer = 1f;
        }

        while (!complete)
        {
            timer += Time.deltaTime;

            // The door swings over 1 second to 85 degrees on Z, with the direction set by
            // negativeRotation. For example, after 0.5 seconds it is at 42.5 degrees.
            if (timer >= 1f)
            {
                timer = 1f;
                complete = true;
            }

            // Moving the door
            transform.eulerAngles = new Vector3(rotation.x, rotation.y, rotation.z + (85f * timer) * sign);
            
            yield return null;
        }

        yield return null;
    }

    IEnumerator OpenDoorHandleFX(int type)
    {
        // Expects the handle pivot to be the second child of the door's first child.
        Transform handle = transform.GetChild(0).GetChild(1); // Rotation Root
        Vector3 rotation = handle.localEulerAngles;

        float time = 0f;
        float timeSet = 0.2f;
        float angleMax = 32f;

        int loops = 1;
        int value = 1;

        // The shut animation does two quick 4-degree rattles of 0.08 seconds each way. The open
        // animation does one 32-degree turn taking 0.2 seconds each way.
        if (type == 0) // Shut door
        {
            loops = 2;
            timeSet = 0.08f;

            angleMax = 4f;
        }

        while (loops > 0)
        {
            // time climbs to timeSet, then value flips and it falls back. Each return to 0 counts
            // as one finished loop and ends with the handle back at its starting angle.
            time += Time.deltaTime * value;
            
            if (time <= 0f)
            {
                loops--;
                time = 0f;
                value = 1;
            }
            else if (time >= timeSet)
            {
                time = timeSet;
                value = -1;
            }

            float angle = Mathf.Lerp(0f, angleMax, time / timeSet);

            // Rotation is set on Y axis
            handle.localEulerAngles = new Vector3(rotation.x, rotation.y + angle, rotation.z);

            yield return null;
        }

        yield return null;
    }
}
