/*
 * Sets up one level and then drives it each frame. Awake registers the object with GameManager,
 * builds the room lock table, gathers and scatters the level's items, wires up audio filters and
 * stores the first patrol points. RoomLockedSetup has to run before RandomizeLocationsForItems,
 * because it fills items, keys, keyExit and itemsTotalFloor, which the placement reads. Once the
 * game starts, Update rings the bells and later retargets predators, shows the key hint marker,
 * samples player positions for PositionStoreFurthest, and ends the game from the exit box.
 * DoorUnlocked counts opened doors and reveals the exit key when the count reaches
 * doorsToUnlockForKey.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sets up the level and holds references to its objects and components.
/// </summary>
public class SceneData : MonoBehaviour {

    /// <summary>
    /// Update scans both lists to pick prey for predators after the last bell. It also scans preys
    /// when storing player positions, and CheckPredatorStatus reads predators.
    /// </summary>
    public List<Person> preys = new List<Person>();
    public List<Person> predators = new List<Person>();

    /// <summary>
    /// RoomLockedSetup fills this with the gathered food, key and book items plus spawned apples,
    /// all hidden. RandomizeLocationsForItems removes each one as it places or drops it, so the
    /// list ends empty.
    /// </summary>
    private List<Item> items = new List<Item>();
    /// <summary>
    /// Holds every Key item found, including the exit key. The key hint in Update searches it, and
    /// the principal office key is picked from it.
    /// </summary>
    private List<Item> keys = new List<Item>(); //Key only for finishing
    /// <summary>
    /// This is the key whose itemIndex is Entrance. It stays hidden and out of items until
    /// DoorUnlocked places it, and its parent's parent's fourth child receives the crumpled paper.
    /// </summary>
    private Item keyExit;
    /// <summary>
    /// Flat list of single spawn points built from the children of itemLocations. Each point is
    /// removed once used or capped, so what remains are free spots for later items, the exit key
    /// and the gizmos.
    /// </summary>
    private List<ItemFloorsSorted> itemLocationsList = new List<ItemFloorsSorted>();

    /// <summary>
    /// Maps each room to its lock state, floor, placed item count and blocked rooms. Every lookup
    /// by Item.ItemIndex assumes RoomLockedSetup added that key, or the indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<Item.ItemIndex, ItemFloorTrack> roomsLocked = new Dictionary<Item.ItemIndex, ItemFloorTrack>();
    public List<ItemFloorTrack> t = new List<ItemFloorTrack>();

    [HideInInspector] public GameObject keyRenderer;
    public AudioSource[] loudSpeakers;
    public AudioSource[] otherSpeakers;
    public ItemFloorsSorted[] itemLocations;
    /// <summary>
    /// Index 0 is the predator spawn and 1 to 3 are other spawns. SpawnPersons also reads indices 5
    /// and 6 for students, so the inspector array must be longer than the default of two.
    /// </summary>
    public Transform[] spawnPersons = new Transform[2];
    public Transform[] finish = new Transform[1];
    [HideInInspector] public Camera camera;
    [HideInInspector] public bool collectedBook;

    [HideInInspector] public List<Vector3> positionsStored = new List<Vector3>();
    public int itemsTotal;
    public int itemsTotalFloor;
    /// <summary>
    /// Once a named room has this many placed items, CheckLocationsCount strips its remaining
    /// spots.
    /// </summary>
    public int itemsTotalLockedRoom = 2;
    /// <summary>
    /// Cap on items placed in unlocked spots on one floor, including open areas, before that
    /// floor's open-area spots are stripped.
    /// </summary>
    public int itemsTotalMainRoom = 5;
    public int doorsUnlocked;
    /// <summary>
    /// RoomLockedSetup consumes this down to zero while unlocking random rooms. Hard mode sets it
    /// to zero first.
    /// </summary>
    public int doorsUnlockedAtStart = 4;
    /// <summary>
    /// DoorUnlocked compares this with == against doorsUnlocked, so the exit key appears once. Hard
    /// mode adds 2 during setup.
    /// </summary>
    public int doorsToUnlockForKey;
    /// <summary>
    /// Counts the bells rung so far, from 0 to 3.
    /// </summary>
    private int gameTimeInterval;
    [HideInInspector] public float gameTime;
    /// <summary>
    /// The first player position sample is taken 24 seconds after start, and PositionStoreCheck
    /// resets it afterwards.
    /// </summary>
    [HideInInspector] public float timerPositionStore = 24;
    [HideInInspector] public float keyHelpTimer;
    /// <summary>
    /// Random.Range with int arguments returns an int from 16 to 63, so each new interval is a
    /// whole number of seconds.
    /// </summary>
    private float TimerPositionStoreSet => Random.Range(16, 64);
    /// <summary>
    /// Starts below zero, so the first predator search runs on the first frame after the third
    /// bell.
    /// </summary>
    private float lunchTimeSearchTimer = -1;
    /// <summary>
    /// Collects frame time until it reaches 4 seconds, which paces the key hint checks.
    /// </summary>
    private float keyHelpFrequency = 0;

    public bool gizmosShow;
    public bool pathwayToggle;

    [System.Serializable]
    public class ItemFloorsSorted {
        public Transform transform;
        public int floor;
        public Item.ItemIndex itemIndex;
    }

    [System.Serializable]
    public class ItemFloorTrack {
        public bool locked;
        public int floor;
        public int count;
        /// <summary>
        /// Rooms whose keys must not be placed in this room. Each room starts with itself, and
        /// placing a locked key inside a locked room copies the key room's list into the host room.
        /// That stops a key from ending up behind its own door through a chain of rooms.
        /// </summary>
        public List<Item.ItemIndex> blockedItemIndexList = new List<Item.ItemIndex>();

        public ItemFloorTrack(bool locked, int floor) {
            this.locked = locked;
            this.floor = floor;
        }
    }

    #region Awake and update
    /// <summary>
    /// Needs GameManager.instance to exist already; other code reaches this scene through the
    /// sceneData field set here.
    /// </summary>
    private void Awake() {
        GameManager.instance.sceneData = this;

        // Fog is switched on only in hard mode.
        if (GameManager.hard) {
            RenderSettings.fog = true;
        } else {
            RenderSettings.fog = false;
        }

        // Must come first: the placement step reads items, keys, keyExit, itemsTotalFloor and the
        // lock table that this fills.
        RoomLockedSetup();
        RandomizeLocationsForItems();

        //Simplifies prefab creation a bit
        if (finish[0] == null) {
            finish[0] = GameObject.FindGameObjectWithTag("Finish").transform;
        }

        //If not player preassigned in inspector
        if (spawnPersons[0] == null) {
            spawnPersons[0] = GameObject.FindGameObjectWithTag("Respawn").transform;
        }

        collectedBook = false;

        camera = Camera.main;
        // Adds a low-pass filter at 15000 Hz and a high-pass filter at 200 Hz to the listener
        // object; their cutoffs are set just after.
        camera.GetComponent<AudioListener>().gameObject.AddComponent(typeof(AudioLowPassFilter));
        camera.GetComponent<AudioListener>().gameObject.AddComponent(typeof(AudioHighPassFilter));
        camera.GetComponent<AudioListener>().gameObject.GetComponent<AudioLowPassFilter>().cutoffFrequency = 15000;
        camera.GetComponent<AudioListener>().gameObject.GetComponent<AudioHighPassFilter>().cutoffFrequency = 200;

        // The hint marker is the second child of this object and is expected to start inactive.
        keyRenderer = transform.GetChild(1).gameObject;

        // The inspector value is replaced by every object tagged LoudSpeaker in the scene.
        var speakers = GameObject.FindGameObjectsWithTag("LoudSpeaker");
        loudSpeakers = new AudioSource[speakers.Length];
        for(int i = 0; i < speakers.Length; i++) {
            loudSpeakers[i] = speakers[i].GetComponent<AudioSource>();
        }

        // Seeds the patrol store with two spawn points, so PositionStoreFurthest has targets
        // before any player position is sampled.
        positionsStored.Add(spawnPersons[0].position);
        positionsStored.Add(spawnPersons[1].position);

        gameTime = 0;
    }

    private void Update() {
        // Nothing below runs until GameManager flags the start.
        if (!GameManager.instance.start) return;

        // The marker's forward is set to the vector from the marker to the player, so it turns
        // toward them. It hides once the player is within 4 units.
        if (keyRenderer.activeInHierarchy) {
            Vector3 distance = GameManager.instance.personUserInterface.transform.position - keyRenderer.transform.position;
            keyRenderer.transform.forward = distance;
            if (distance.magnitude < 4) {
                keyRenderer.SetActive(false);
            }
        }

        // Bells ring at 480, 960 and 1440 seconds. After the third, gameTimeInterval is 3, the
        // clock stops advancing and the predator search takes over.
        if (gameTimeInterval < 3) {
            gameTime += Time.deltaTime;
            if (gameTime >= 480 * (gameTimeInterval + 1)) {
                gameTimeInterval++;
                GameManager.instance.audioSource.clip = GameManager.instance.audioExtras.bell[0];
                GameManager.instance.audioSource.Play();
            }
        } else {
            // Every 0.8 seconds each predator looks for the first active player prey its belly can
            // hold.
            if (lunchTimeSearchTimer > 0) {
                lunchTimeSearchTimer -= Time.deltaTime;
            } else {
                lunchTimeSearchTimer = 0.8f;
                for(int p = 0; p < predators.Count; p++) {
                    for(int r = 0; r < preys.Count; r++) {
                        // Same prey as before, skip
                        if (predators[p].personData.person == preys[r] && predators[p].personData.relation == Person.PersonOther.Relation.Prey) {
                            continue;
                        }

                        // The break limits each predator to one new target per pass.
                        if (preys[r].player && preys[r].IsActiveInPlay && predators[p].body.belly.HasSpaceForPrey(predators[p], preys[r])) {
                            predators[p].personData.SetPerson(preys[r], Person.PersonOther.Relation.Prey);
                            break;
                        }
                    }
                }
            }
        }

        // Normal mode only. Every 4 seconds the idle time grows by 4 while the player's first slot
        // is empty or holds a key to a door that is already open. Anything else resets it.
        if (!GameManager.hard && GameManager.instance.personUserInterface.IsActiveInPlay) {
            keyHelpFrequency += Time.deltaTime;
            if (keyHelpFrequency >= 4.0f) {
                keyHelpFrequency = 0;

                Person person = GameManager.instance.personUserInterface;

                // A key in hand must have an itemIndex present in roomsLocked.
                if (person.inventory[0] == null || (person.inventory[0].itemtype == Item.ItemType.Key && !roomsLocked[person.inventory[0].itemIndex].locked)) {
                    keyHelpTimer += 4.0f;
                } else {
                    keyHelpTimer = 0;
                }

                // At 184 seconds of idle time, which is 46 checks, the marker goes to the nearest
                // usable key. That is an active, unheld key to a still-locked door, lying in an
                // unlocked room. Vertical gaps count four times, so a key 3 units above counts as
                // 12, and keys farther than 800 are ignored.
                if (keyHelpTimer >= 184.0f) {
                    float closestDistance = 800;
                    int itemShortest = -1;
                    for (int i = 0; i < keys.Count; i++) {
                        if (keys[i].gameObject.activeInHierarchy &&
                            roomsLocked[keys[i].itemIndex].locked &&
                            keys[i].holder == null &&
                            !roomsLocked[keys[i].inroomIndex].locked) {
                            //If item not held and unlocked key to locked door
                            Vector3 itemdistance = new Vector3(person.transform.position.x - keys[i].transform.position.x,
                            (person.transform.position.y - keys[i].transform.position.y) * 4,
                            person.transform.position.z - keys[i].transform.position.z);

                            if (itemdistance.magnitude < closestDistance) {
                                itemShortest = i;
                                closestDistance = itemdistance.magnitude;
                            }
                        }
                    }
                    // If no key qualified, the marker is hidden.
                    if (itemShortest >= 0) {
                        // The marker floats above the key by the key's sideLongest.
                        keyRenderer.transform.position = new Vector3(
                            keys[itemShortest].transform.position.x,
                            keys[itemShortest].transform.position.y + keys[itemShortest].sideLongest,
                            keys[itemShortest].transform.position.z
                        );
                    }

                    keyRenderer.SetActive(itemShortest >= 0);
                } else {
                    // Below the threshold, a shown marker is hidden.
                    if (keyRenderer.activeSelf) {
                        keyRenderer.SetActive(false);
                    }
                }
            }
        } else if (GameManager.hard && !GameManager.instance.audioSource.isPlaying && GameManager.instance.start) {
            GameManager.instance.audioSource.clip = GameManager.instance.audioExtras.hardModeAmbience[0];
            GameManager.instance.audioSource.Play();
        }

        // Runs every frame after start, in both modes, before the exit check can return early.
        PositionStoreCheck();

        // The exit only counts once the Entrance door has been unlocked.
        if (roomsLocked[Item.ItemIndex.Entrance].locked) {
            return;
        }

        Collider[] cols = new Collider[2];
        // The box is centred on the finish transform and matches its scale. With a buffer of two,
        // at most two colliders are seen per frame.
        int numFound = Physics.OverlapBoxNonAlloc(finish[0].position, finish[0].localScale * 0.5f, cols, Quaternion.identity, 64);
        
        for (int i = 0; i < numFound; i++) {
            if (cols[i].CompareTag("Prey")) {
                Person person = cols[i].GetComponent<Person>();

                if (!person.player) {
                    // A student in the exit is passed over; a trapped or dead player ends the check
                    // for this frame.
                    continue;
                }

                Person.State state = person.state;
                if (state == Person.State.Trapped || state == Person.State.Dead) {
                    break;
                }

                // A book in the second slot is recorded before the win is reported.
                if (person.inventory[1] != null && person.inventory[1].itemtype == Item.ItemType.Book) {
                    collectedBook = true;
                }

                GameManager.instance.GameStatus(0, true); //Player wins
            }
        }
    }
    #endregion Awake and update

    public void SpawnPersons() {
        // Offsets up to 40% of the spawn's local scale on x, and on z using the y scale. A scale
        // of 10 gives offsets between -4 and 4.
        Vector3 PositionRandom(int spawnIndex) {
            float factorX = Random.Range(-spawnPersons[spawnIndex].localScale.x * 0.4f, spawnPersons[spawnIndex].localScale.x * 0.4f);
            float factorZ = Random.Range(-spawnPersons[spawnIndex].localScale.y * 0.4f, spawnPersons[spawnIndex].localScale.y * 0.4f);
            return new Vector3(spawnPersons[spawnIndex].position.x + factorX, spawnPersons[spawnIndex].position.y, spawnPersons[spawnIndex].position.z + factorZ);
        }

        // Normal mode spawns 16 persons and hard mode 12. Slots are filled in order: predators
        // first, then the player, then students or generic people with index 0.
        int totalForAllSpawning = 16;
        int predatorCount = 1;
        // Starts at 3, and the player slot takes one, so at most two named students appear. With
        // predatorIndex 88 outside hard mode it starts at 0.
        int studentCount = 4 - predatorCount; // Other student slots
        int haveCheckedPlayer = 1;
        List<int> summonedIndex = new List<int>();
        if (GameManager.hard) {
            totalForAllSpawning = 12;
        } else if (GameManager.predatorIndex == 88) {
            totalForAllSpawning = 16;
            predatorCount = 2;
            studentCount = 0;
        }

        int totalForAllSpawningTemp = totalForAllSpawning;
        for (int summonCount = 0; summonCount < totalForAllSpawning; summonCount++) {
            // Summoning loop
            bool isPlayer = false;
            bool isPredator = false;
            bool isStudent = false;
            int personUniformIndex = 0;

            int personIndex = 0;
            if (predatorCount > 0) {
                // Check for predator slots
                predatorCount -= 1;
                isPredator = true;
                if (GameManager.predatorIndex != 88) {
                    personIndex = GameManager.predatorIndex;
                } else {
                    // Picks a random index from 1 to 4, negated when the gender preference is 1.
                    // It then steps through the other indices, wrapping 4 to 1 or -4 to -1, and
                    // stops at the first cleared index not yet summoned. Starting at 2 checks 3,
                    // 4, 1, 2; if none qualify it keeps the starting value.
                    personIndex = Random.Range(0, 4) + 1;
                    if (GameManager.predatorGenderPreference == 1) {
                        personIndex *= -1;
                    }

                    for (int check = 4; check > 0; check--) { // Check random for found
                        if (personIndex > 0) {
                            personIndex += 1;
                            if (personIndex > 4) {
                                personIndex = 1;
                            }
                        } else if (personIndex < 0) {
                            personIndex -= 1;
                            if (personIndex < -4) {
                                personIndex = -1;
                            }
                        }

                        if (GameManager.instance.gameProgress[personIndex].cleared > 0 && !summonedIndex.Contains(personIndex)) {
                            break;
                        }
                    }
                }
                // summonedIndex keeps each index once so later searches skip persons already
                // present.
                if (!summonedIndex.Contains(personIndex)) {
                    summonedIndex.Add(personIndex);
                }
            } else if (haveCheckedPlayer > 0) {
                // Check for player
                haveCheckedPlayer -= 1;
                isPlayer = true;
                personUniformIndex = GameManager.playerUniform;
                personIndex = GameManager.playerIndex;
                // A player index of 0 is not recorded, so generic people never block anything.
                if (personIndex != 0 && !summonedIndex.Contains(personIndex)) {
                    summonedIndex.Add(GameManager.playerIndex);
                }
                studentCount -= 1;
            } else {
                // Check for random student
                if (GameManager.predatorStudents) { // P88 Only spawns students
                    if (Random.Range(0, totalForAllSpawning + 1) >= 0 && studentCount > 0) {
                        // A student search checks its starting index first, then up to three
                        // neighbours. If nothing qualifies it falls back to index 0.
                        personIndex = Random.Range(0, 4) + 1;
                        int genderToFind = GameManager.predatorGenderPreference;
                        isStudent = true;

                        if (!GameManager.predatorStudentGenderLock) {
                            genderToFind = Random.Range(0, 2);
                        }

                        if (genderToFind == 1) {
                            personIndex = -personIndex;
                        }

                        int check = 4;
                        while (true) { // Check random for found
                            if (check == 0) {
                                personIndex = 0;
                                break;
                            }
                            if (!summonedIndex.Contains(personIndex) && GameManager.instance.gameProgress[personIndex].cleared > 0) {
                                break;
                            }
                            check--;
                            if (personIndex > 0) {
                                personIndex += 1;
                                if (personIndex > 4) {
                                    personIndex = 1;
                                }
                            } else if (personIndex < 0) {
                                personIndex -= 1;
                                if (personIndex < -4) {
                                    personIndex = -1;
                                }
                            }
                        }
                    }
                }
                // Index 0 becomes a generic person with uniform 0 or 1.
                if (personIndex == 0) {
                    // If not yet found one
                    // Become students
                    personUniformIndex = Random.Range(0, 2);

                    if (personUniformIndex == 0 || personUniformIndex == 1) {
                        isPredator = false;
                        isStudent = false;
                    }
                } else {
                    if (!summonedIndex.Contains(personIndex)) {
                        summonedIndex.Add(personIndex);
                    }
                }
            }

            var rot = Quaternion.Euler(
                0.0f,
                0.0f,
                0.0f
            );

            // Students spawn at spawn point 5 or 6, because the int upper bound of Random.Range is
            // exclusive.
            if (isStudent) {
                Vector3 pos = PositionRandom(Random.Range(5,7));

                if (personIndex == 3 && GameManager.instance.random2Cleared_F) {
                    personUniformIndex = Random.Range(0, 2);
                }

                // Deactivating the prefab makes the clone start inactive. Its fields are set
                // before Unity runs its activation callbacks on SetActive(true), and the prefab
                // itself is left inactive.
                GameManager.instance.gameProgress[personIndex].prefab.SetActive(false);
                Person person = Instantiate(GameManager.instance.gameProgress[personIndex].prefab, pos, rot).GetComponent<Person>();
                person.body.uniformIndex = personUniformIndex;
                person.player = isPlayer;

                if (isPredator) {
                    person.prey = false;
                    person.predator = true;
                } else {
                    person.prey = true; // True by default
                }
                //randomly select position in selectable ranges. MAY change to require different positions
                person.gameObject.SetActive(true);
            } else {
                // Predators use spawn 0; the player and generic people use spawns 1 to 3.
                Vector3 pos = isPredator ? PositionRandom(0) : PositionRandom(Random.Range(1, 4));

                if (personIndex == 3 && GameManager.instance.random2Cleared_F) {
                    personUniformIndex = Random.Range(0, 2);
                }

                GameManager.instance.gameProgress[personIndex].prefab.SetActive(false);
                Person person = Instantiate(GameManager.instance.gameProgress[personIndex].prefab, pos, rot).GetComponent<Person>();
                person.body.uniformIndex = personUniformIndex;
                person.player = isPlayer;

                if (isPredator) {
                    person.prey = false;
                    person.predator = true;
                } else {
                    person.prey = true; // True by default
                }
                //randomly select position in selectable ranges. MAY change to require different positions
                person.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Rooms lock set up
    /// </summary>
    private void RoomLockedSetup() {
        // Rooms sit on floor 0, floor 2 or floor -1, and RandomizeLocationsForItems only applies
        // floor caps to these three values.
        roomsLocked.Clear();
        List<Item.ItemIndex> roomIndexesUnlocked = new List<Item.ItemIndex>();

        roomsLocked.Add(Item.ItemIndex.Null, new ItemFloorTrack(false, 0));
        roomsLocked.Add(Item.ItemIndex.Entrance, new ItemFloorTrack(true, 0));
        roomsLocked.Add(Item.ItemIndex.Classroom1, new ItemFloorTrack(true, 0));
        roomsLocked.Add(Item.ItemIndex.Classroom2, new ItemFloorTrack(true, 0));
        roomsLocked.Add(Item.ItemIndex.Classroom3, new ItemFloorTrack(true, 0));
        roomsLocked.Add(Item.ItemIndex.Classroom4, new ItemFloorTrack(true, 0));
        roomsLocked.Add(Item.ItemIndex.Classroom5, new ItemFloorTrack(true, 0));
        roomsLocked.Add(Item.ItemIndex.Restroom1, new ItemFloorTrack(false, 0));
        roomsLocked.Add(Item.ItemIndex.SecurityRoom, new ItemFloorTrack(true, 0));
        roomsLocked.Add(Item.ItemIndex.StorageRoom, new ItemFloorTrack(false, 0));
        roomsLocked.Add(Item.ItemIndex.TheatreRoom, new ItemFloorTrack(false, 0));

        roomsLocked.Add(Item.ItemIndex.Classroom6, new ItemFloorTrack(true, 2));
        roomsLocked.Add(Item.ItemIndex.Classroom7, new ItemFloorTrack(true, 2));
        roomsLocked.Add(Item.ItemIndex.Classroom8, new ItemFloorTrack(true, 2));
        roomsLocked.Add(Item.ItemIndex.Restroom2, new ItemFloorTrack(false, 2));
        roomsLocked.Add(Item.ItemIndex.Library, new ItemFloorTrack(true, 2));
        roomsLocked.Add(Item.ItemIndex.NurseOffice, new ItemFloorTrack(true, 2));
        roomsLocked.Add(Item.ItemIndex.PrincipleOffice, new ItemFloorTrack(true, 2));

        roomsLocked.Add(Item.ItemIndex.RestroomB, new ItemFloorTrack(false, -1));
        roomsLocked.Add(Item.ItemIndex.JanitorRoom, new ItemFloorTrack(true, -1));
        roomsLocked.Add(Item.ItemIndex.Kitchen, new ItemFloorTrack(true, -1));
        roomsLocked.Add(Item.ItemIndex.PowerRoom, new ItemFloorTrack(true, -1));

        //Get targets for lock/unlock
        foreach (KeyValuePair<Item.ItemIndex, ItemFloorTrack> room in roomsLocked) {
            // Every room blocks itself, so a key is never placed in the room it opens.
            roomsLocked[room.Key].blockedItemIndexList.Add(room.Key);
            if (room.Value.locked) {
                // Every locked room except the principal office and the Entrance can be opened at
                // start; that is 14 of the 16 locked rooms.
                switch (room.Key) {
                    //L Unlock targets
                    case Item.ItemIndex.PrincipleOffice:
                    case Item.ItemIndex.Entrance:
                        break;
                    default:
                        roomIndexesUnlocked.Add(room.Key);
                        break;
                }
            }
        }

        // The int range gives 3 to 7 apples, while hard mode gives exactly one.
        int itemTotalTemp = Random.Range(3, 8);

        if (GameManager.hard) {
            doorsUnlockedAtStart = 0;
            doorsToUnlockForKey += 2;
            itemTotalTemp = 1;
        }

        //Lock/unlock
        while (doorsUnlockedAtStart > 0) {
            doorsUnlockedAtStart -= 1;
            int randomTemp = Random.Range(0, roomIndexesUnlocked.Count);
            roomsLocked[roomIndexesUnlocked[randomTemp]].locked = false;
            roomIndexesUnlocked.RemoveAt(randomTemp);
        }

        // Get items
        items.Clear();
        // FindObjectsByType with this overload returns only active objects.
        Item[] itemsTemp = FindObjectsByType<Item>(FindObjectsSortMode.None);
        List<Item> doorList = new List<Item>();
        for (int i = 0; i < itemsTemp.Length; i++) {
            Item itemInstance = itemsTemp[i];

            if (itemInstance.itemtype == Item.ItemType.Door) {
                doorList.Add(itemInstance);

                // Doors of rooms that start or were just made unlocked are opened right away.
                if (!roomsLocked[itemInstance.itemIndex].locked) {
                    itemInstance.OpenDoorCoroutine(null, true, null, true);
                }
            } else {
                switch (itemInstance.itemtype) {
                    case Item.ItemType.Food:
                    case Item.ItemType.Key:
                    case Item.ItemType.Book:
                        // Every key, including the exit key, is tracked in keys. The exit key
                        // skips the rest of the case, so it never enters items and stays hidden
                        // until DoorUnlocked.
                        if (itemInstance.itemtype == Item.ItemType.Key) {
                            keys.Add(itemInstance); //Used for helping key path find
                            if (itemInstance.itemIndex == Item.ItemIndex.Entrance) {
                                keyExit = itemInstance;
                                keyExit.gameObject.SetActive(false);
                                continue;
                            }
                        } else if (itemInstance.itemtype == Item.ItemType.Food) {
                            // The first Food item found spawns all the apples as siblings at its
                            // pose. itemTotalTemp is then zero, so later food items spawn none.
                            while (itemTotalTemp > 0) {
                                itemTotalTemp -= 1;
                                GameObject apple = Instantiate(GameManager.instance.apple, itemInstance.transform.position, itemInstance.transform.rotation, itemInstance.transform.parent);
                                items.Add(apple.GetComponent<Item>());
                            }
                        }

                        // Gathered items stay hidden until the placement step shows them.
                        itemInstance.gameObject.SetActive(false);

                        // Add to list for rendering
                        items.Add(itemInstance);
                        break;
                }
            }
        }

        // Each floor may hold half the items, rounded up; 11 items gives 6 per floor.
        itemsTotal = items.Count;
        itemsTotalFloor = Mathf.CeilToInt(itemsTotal * 0.5f);
    }

    /// <summary>
    /// Set location spawn
    /// </summary>
    private void RandomizeLocationsForItems() {
        for (int i = 0; i < itemLocations.Length; i++) {
            // Open-area groups keep up to 8 points and room groups up to 4. Extra points are
            // removed at random.
            int checkWhenObjectCountFull = itemLocations[i].itemIndex == Item.ItemIndex.Null ? 8 : 4;
            int currentObjectCount = 0;
            for (int x = 0; x < itemLocations[i].transform.childCount; x++) {
                ItemFloorsSorted item = new ItemFloorsSorted();
                item.transform = itemLocations[i].transform.GetChild(x);
                item.floor = itemLocations[i].floor;
                item.itemIndex = itemLocations[i].itemIndex;
                itemLocationsList.Add(item);
                currentObjectCount += 1;
            }

            while (currentObjectCount > checkWhenObjectCountFull) {
                currentObjectCount -= 1;
                // Each location group's children were just appended, so after the decrement the last
                // currentObjectCount + 1 entries are this group's; the range keeps removals inside
                // the group. Example: list of 20 with 6 new children and a cap of 4 removes from
                // 14..19, then from 14..18 on the next pass.
                int possibleDeletable = Random.Range(itemLocationsList.Count - currentObjectCount - 1, itemLocationsList.Count);//-1 because candidate object are last
                itemLocationsList.RemoveAt(possibleDeletable);
            }
        }

        List<ItemFloorsSorted> letterCandidates = new List<ItemFloorsSorted>();
        List<ItemFloorsSorted> foodCandidates = new List<ItemFloorsSorted>();
        int itemsInFloor1Total = 0;
        int itemsInFloor1Main = 0;
        int itemsInFloor2Total = 0;
        int itemsInFloor2Main = 0;
        int itemsInB1Total = 0;
        int itemsInB1Main = 0;
        // Runs after each placement on a floor and strips spots that would overfill it. A full
        // floor removes every remaining spot there. Otherwise, a full count of unlocked placements
        // removes only that floor's open-area spots. A named room at itemsTotalLockedRoom loses
        // all its spots.
        void CheckLocationsCount(Item.ItemIndex itemIndex, int floor) {
            bool floorFull = false;
            bool mainRoomFull = false;
            bool lockedRoomFull = false;
            switch (floor) {
                case 0:
                    itemsInFloor1Total += 1;
                    if (!roomsLocked[itemIndex].locked) itemsInFloor1Main += 1;

                    // With itemsTotalFloor at 6, the sixth item on floor 0 empties floor 0 for all
                    // later items.
                    if (itemsInFloor1Total >= itemsTotalFloor) {
                        floorFull = true;
                    } else if (itemsInFloor1Main >= itemsTotalMainRoom) {
                        mainRoomFull = true;
                    }

                    break;
                case 2:
                    itemsInFloor2Total += 1;
                    if (!roomsLocked[itemIndex].locked) itemsInFloor2Main += 1;

                    if (itemsInFloor2Total >= itemsTotalFloor) {
                        floorFull = true;
                    } else if (itemsInFloor2Main >= itemsTotalMainRoom) {
                        mainRoomFull = true;
                    }

                    break;
                case -1:
                    itemsInB1Total += 1;
                    if (!roomsLocked[itemIndex].locked) itemsInB1Main += 1;

                    if (itemsInB1Total >= itemsTotalFloor) {
                        floorFull = true;
                    } else if (itemsInB1Main >= itemsTotalMainRoom) {
                        mainRoomFull = true;
                    }
                    break;
            }

            if (itemIndex != Item.ItemIndex.Null && roomsLocked[itemIndex].count >= itemsTotalLockedRoom) {
                lockedRoomFull = true;
            }

            if (lockedRoomFull || mainRoomFull || floorFull) {
                for (int i = 0; i < itemLocationsList.Count; i++) {
                    if ((floorFull && itemLocationsList[i].floor == floor) ||                                         // Floor full
                        (lockedRoomFull && itemLocationsList[i].itemIndex == itemIndex) ||                            // Locked room full
                        (mainRoomFull && itemLocationsList[i].floor == floor && itemLocationsList[i].itemIndex == Item.ItemIndex.Null)) {  // Main room full
                        itemLocationsList.RemoveAt(i);
                        // Stepping back after RemoveAt keeps the next entry from being skipped.
                        i -= 1;
                    }
                }
            }
        }

        int candidateIndex = 0;
        // Only one food item, the first in items, goes to a Kitchen spot; any others use the
        // general placement below.
        int foodSpawnLeft = 1;
        for (int i = 0; i < itemLocationsList.Count; i++) {
            if (itemLocationsList[i].itemIndex == Item.ItemIndex.PrincipleOffice) {
                letterCandidates.Add(itemLocationsList[i]);
            } else if (itemLocationsList[i].itemIndex == Item.ItemIndex.Kitchen) {
                foodCandidates.Add(itemLocationsList[i]);
            }
        }
        for (int i = 0; i < items.Count; i++) {
            // Foods
            if (items[i].itemtype == Item.ItemType.Food && foodSpawnLeft > 0) {
                candidateIndex = Random.Range(0, foodCandidates.Count);
                items[i].gameObject.SetActive(true);

                items[i].transform.position = foodCandidates[candidateIndex].transform.position;
                items[i].transform.rotation = Random.rotationUniform;
                SpawnRandomDrop(items[i], 2);

                itemLocationsList.Remove(foodCandidates[candidateIndex]);
                foodCandidates.RemoveAt(candidateIndex);
                foodSpawnLeft -= 1;
                roomsLocked[Item.ItemIndex.Kitchen].count += 1;
                // The Kitchen counts toward the basement floor caps.
                CheckLocationsCount(Item.ItemIndex.Kitchen, -1);

                items.RemoveAt(i);
                i -= 1;
            }
        }

        //Key to principle office always in principle office
        candidateIndex = Random.Range(0, letterCandidates.Count);
        int keyProgress = Random.Range(0, keys.Count);
        int safety = 4;
        while ( // Each time this loops, double back 4 times before confirming  no key is in the acceptable PO room
            (keys[keyProgress].itemIndex == Item.ItemIndex.PrincipleOffice || keys[keyProgress].itemIndex == Item.ItemIndex.Entrance) && safety > 0
        ) {
            safety--;
            keyProgress++;
            if (keyProgress >= keys.Count) {
                keyProgress = 0;
            }
        }
        if (keys[keyProgress].itemIndex == Item.ItemIndex.PrincipleOffice || keys[keyProgress].itemIndex == Item.ItemIndex.Entrance) {
            Debug.Log("Can not find key for principle's office");
        } else {
            // If that key's room is locked, the office now blocks it. The office key will then
            // never be placed inside the room whose key sits in the office.
            if (roomsLocked[keys[keyProgress].itemIndex].locked) {
                roomsLocked[Item.ItemIndex.PrincipleOffice].blockedItemIndexList.Add(keys[keyProgress].itemIndex);
            }
            keys[keyProgress].gameObject.SetActive(true);
            keys[keyProgress].transform.SetPositionAndRotation(letterCandidates[candidateIndex].transform.position, Random.rotationUniform);
            keys[keyProgress].CheckDoorLocked();
            keys[keyProgress].inroomIndex = Item.ItemIndex.PrincipleOffice;
            SpawnRandomDrop(keys[keyProgress], 2);

            items.Remove(keys[keyProgress]);
            itemLocationsList.Remove(letterCandidates[candidateIndex]);
            letterCandidates.RemoveAt(candidateIndex);
            roomsLocked[Item.ItemIndex.PrincipleOffice].count += 1;
        }

        // Draws a random item each pass until every item is placed or dropped.
        while (items.Count > 0) {
            int itemSelect = Random.Range(0, items.Count);

            // Random.Range(0, 4) > 2 is true for 3 only, so a quarter of the items avoid unlocked
            // spots and go behind locked doors.
            bool avoidLock = Random.Range(0, 4) > 2; //1/4 locked
            List<ItemFloorsSorted> itemLocationCandidates = new List<ItemFloorsSorted>();
            int floorSelect = Random.Range(0, 10);

            // Rolls 0 to 2 give floor 2, rolls 3 to 5 give floor -1, and rolls 6 to 9 give floor
            // 0, a 30/30/40 split.
            floorSelect = floorSelect <= 2 ? 2 : floorSelect > 2 && floorSelect <= 5 ? -1 : 0;

            // Books are hidden for good when predatorIndex is 88 or that predator's progress shows
            // an escape with a book. Otherwise they always go behind a locked door.
            if (items[itemSelect].itemtype == Item.ItemType.Book) {
                // Anti exploit for books
                if (GameManager.predatorIndex == 88 || GameManager.instance.gameProgress[GameManager.predatorIndex].escapedWithBook) {
                    Item itemInstance = items[itemSelect];
                    items.RemoveAt(itemSelect);
                    itemInstance.gameObject.SetActive(false);
                    continue;
                } else {
                    avoidLock = true;
                }
            }

            int counter = 0;
            //Just to make words have a bit more lock and tighter spaces
            if (!avoidLock && roomsLocked[items[itemSelect].itemIndex].floor == floorSelect && Random.Range(0, 4) != 0) {
                floorSelect += 1;
            }
            // Open-spot items picked for floor 2 are moved to floor 0 two times in three.
            if (floorSelect == 2 && !avoidLock && Random.Range(0, 3) > 0) {
                floorSelect = 0;
            }
            do { //All these extra is to ensure that theres always a valid spawn location spot
                // Maps stepped values back onto real floors: 1 becomes 2, and 3 or more becomes
                // -1.
                if (floorSelect == 1) {
                    floorSelect = 2;
                } else if (floorSelect > 2) {
                    floorSelect = -1;
                }

                for (int i = 0; i < itemLocationsList.Count; i++) {
                    if (itemLocationsList[i].floor == floorSelect) {
                        if ((!avoidLock && !roomsLocked[itemLocationsList[i].itemIndex].locked) ||               // Found position that not blocked
                            (avoidLock && roomsLocked[itemLocationsList[i].itemIndex].locked)) {                 // Found position that stupid player cannot pass
                            // Skips locked rooms that the item's own room blocks, so the key
                            // cannot end up behind its own door.
                            if (avoidLock && roomsLocked[items[itemSelect].itemIndex].blockedItemIndexList.Contains(itemLocationsList[i].itemIndex)) { // Unique room reject
                                continue;
                            }
                            itemLocationCandidates.Add(itemLocationsList[i]);// Candidate for spawnpoint
                        }
                    }
                }
                if (itemLocationCandidates.Count == 0) {//If no candidates within floor, try above/below floors
                    counter++;
                    floorSelect++;
                    // After the flip, the remaining tries cycle the floors again with the opposite
                    // lock rule; six misses leave the candidate list empty and the item unplaced.
                    if (counter == 3) { //Creates a chance for a locked key
                        avoidLock = !avoidLock;
                    }
                } else {
                    break;
                }
            }
            while (counter != 6);

            if (counter == 6) {
                print("ERROR: Couldn't find location");
                // The item stays hidden, as it was gathered.
                items.RemoveAt(itemSelect);
                continue;
            }

            // Only named rooms count toward the per-room cap.
            candidateIndex = Random.Range(0, itemLocationCandidates.Count);
            if (itemLocationCandidates[candidateIndex].itemIndex != Item.ItemIndex.Null) {
                roomsLocked[itemLocationCandidates[candidateIndex].itemIndex].count += 1;
                // A key to a locked room placed inside another locked room passes its blocked
                // rooms on to the host room.
                if (roomsLocked[items[itemSelect].itemIndex].locked && roomsLocked[itemLocationCandidates[candidateIndex].itemIndex].locked) {
                    for (int b = 0; b < roomsLocked[items[itemSelect].itemIndex].blockedItemIndexList.Count; b++) {
                        roomsLocked[itemLocationCandidates[candidateIndex].itemIndex].blockedItemIndexList.Add(roomsLocked[items[itemSelect].itemIndex].blockedItemIndexList[b]);
                    }
                }
            }
            items[itemSelect].gameObject.SetActive(true);
            items[itemSelect].transform.SetPositionAndRotation(itemLocationCandidates[candidateIndex].transform.position, Random.rotation);
            items[itemSelect].CheckDoorLocked();
            items[itemSelect].inroomIndex = itemLocationCandidates[candidateIndex].itemIndex;
            SpawnRandomDrop(items[itemSelect], 2);

            // CheckLocationsCount may already strip the used spot when the floor fills; the Remove
            // after it then just finds nothing.
            items.RemoveAt(itemSelect);
            CheckLocationsCount(itemLocationCandidates[candidateIndex].itemIndex, itemLocationCandidates[candidateIndex].floor);
            itemLocationsList.Remove(itemLocationCandidates[candidateIndex]);
        }

        // Scatters 8 to 23 crumpled papers on the remaining spots. Each used spot is removed so
        // papers never share one, which needs at least that many spots left.
        int crumbledPaperSpawns = Random.Range(8, 24);
        while (crumbledPaperSpawns > 0) {
            crumbledPaperSpawns -= 1;
            int spawnRandom = Random.Range(0, itemLocationsList.Count);
            // A chance of 8 means papers get pushed 80% of the time, against 20% for items.
            SpawnRandomDrop(
                Instantiate(
                    GameManager.instance.crumbledPaper,
                    itemLocationsList[spawnRandom].transform.position,
                    Random.rotation,
                    keyExit.transform.parent.parent.GetChild(3)
                ).GetComponent<Item>(), 8);
            itemLocationsList.RemoveAt(spawnRandom);
        }
    }

    #region Position checks

    /// <summary>
    /// Add or update a position in position stored
    /// </summary>
    public void PositionStoreCheck() {
        // Adds a point only if it is at least 8 units from every stored point. Above 12 points,
        // random entries are dropped, which can include the one just added.
        void PositionCheck(Vector3 position) {
            bool have = true;
            for (int i = 0; i < positionsStored.Count; i++) {// Store only at least 8m apart
                if ((positionsStored[i] - position).magnitude < 8) {
                    have = false;
                    break;
                }
            }
            if (have) {
                positionsStored.Add(position);

                while (positionsStored.Count > 12) { //12 position limit
                    positionsStored.RemoveAt(Random.Range(0, positionsStored.Count));
                }
            }
        }

        // When the timer runs out it is reset to 16 to 63 seconds. Then the last grounded position
        // of each player who is neither dead nor trapped is offered to the store.
        if (timerPositionStore > 0) {
            timerPositionStore -= Time.deltaTime;
        } else {
            timerPositionStore = TimerPositionStoreSet;
            for (int i = 0; i < preys.Count; i++) {
                if (preys[i].player) {
                    Person.State state = preys[i].state;
                    if (state == Person.State.Dead || state == Person.State.Trapped) {
                        continue;
                    }
                    Vector3 position = preys[i].PositionGroundedLast;
                    PositionCheck(position);
                }
            }
            // A reset of 40 seconds becomes 16 while fewer than 8 points are stored, so the store
            // fills faster.
            if (positionsStored.Count < 8) { //Only for position farming situation, positions are allowed to be reused if less than 8 positions are stored to point to
                timerPositionStore *= 0.4f;
            }
        }
    }

    /// <summary>
    /// Return random position in the furthest 2 positions stored
    /// </summary>
    /// <param name="predator"></param>
    /// <returns></returns>
    public Vector3 PositionStoreFurthest(Person predator) {
        // Slot 0 starts as the predator's own position and slot 1 as the zero vector. With one
        // stored point, the result is that point or the predator's position.
        Vector3[] storeFurthest = {
            predator.transform.position,
            new Vector3() // filler only
        };
        float magnitudeStore = 0;
        float magnitudeStore2 = 0;
        for (int i = 0; i < positionsStored.Count; i++) {
            Vector3 distance = new Vector3(positionsStored[i].x - predator.transform.position.x,
            (positionsStored[i].y - predator.transform.position.y) * 4,
            positionsStored[i].z - predator.transform.position.z);
            float distanceMagnitude = distance.magnitude;

            // Keeps the two largest distances, with vertical gaps weighted four times. Distances
            // 10, 30, 20 end with the points at 30 and 20, and an equal distance does not replace
            // a kept one.
            if (distanceMagnitude > magnitudeStore) {
                magnitudeStore2 = magnitudeStore;
                magnitudeStore = distanceMagnitude;
                storeFurthest[1] = storeFurthest[0];
                storeFurthest[0] = positionsStored[i];
            } else if (distanceMagnitude > magnitudeStore2) {
                magnitudeStore2 = distanceMagnitude;
                storeFurthest[1] = positionsStored[i];
            }
        }
        // Returns either of the two farthest points with equal chance.
        int randomOut = Random.Range(0, storeFurthest.Length);
        return storeFurthest[randomOut];
    }
    #endregion Position checks

    #region Door, Item, Level Unlock
    /// <summary>
    /// Tied to Item.Door
    /// </summary>
    /// <param name="item"></param>
    public void DoorUnlocked(Item item) {
        // A null door or one already open does not change the count.
        if (item == null || !roomsLocked[item.itemIndex].locked) {
            return;
        }
        roomsLocked[item.itemIndex].locked = false;
        doorsUnlocked += 1;
        item.CheckDoorLocked();   // Recheck for principle key

        // The exact match makes this run once. The exit key goes to a random remaining spot in a
        // locked room, or to any remaining spot if no locked one is left.
        if (doorsUnlocked == doorsToUnlockForKey) {
            List<ItemFloorsSorted> locations = new List<ItemFloorsSorted>();
            for (int i = 0; i < itemLocationsList.Count; i++) {
                if (roomsLocked[itemLocationsList[i].itemIndex].locked) {
                    locations.Add(itemLocationsList[i]);
                }
            }

            int target = 0;
            ItemFloorsSorted targetLocation;

            if (locations.Count > 0) {
                target = Random.Range(0, locations.Count);
                targetLocation = locations[target];
            } else {
                target = Random.Range(0, itemLocationsList.Count);
                targetLocation = itemLocationsList[target];
            }

            itemLocationsList.Remove(targetLocation);

            keyExit.gameObject.SetActive(true);
            keyExit.transform.SetPositionAndRotation(
                targetLocation.transform.position,
                Random.rotation
            );
            keyExit.inroomIndex = targetLocation.itemIndex;
            keyExit.CheckDoorLocked();
        }
    }

    public void CheckPredatorStatus() {
        // The win needs every predator digested; an empty predators list never triggers it.
        bool allDigested = false;
        for (int i = 0; i < predators.Count; i++) {
            if (!predators[i].digested) {
                allDigested = false;
                break;
            } else {
                allDigested = true;
            }
        }
        if (allDigested) {
            GameManager.instance.GameStatus(0, true);
        }
    }
    #endregion Door, Item, Level Unlock

    /// <summary>
    /// Randomly pushes an item away from nearby walls in a free direction
    /// </summary>
    internal static void SpawnRandomDrop(Item item, int chance = 2) {
        // Casts 4 units from the item in a fixed world direction with layer mask 11, and counts as
        // clear when nothing is hit.
        bool DirectionClear(Vector3 direction) {
            bool clear = true;
            if (Physics.Raycast(item.transform.position, direction, 4, 11)) {
                clear = false;
            }
            return clear;
        }

        // The roll is 0 to 9, so chance 2 pushes 20% of the time and chance 8 pushes 80%.
        if (Random.Range(0, 10) < chance) {
            bool forwardClear = DirectionClear(Vector3.forward);
            bool backClear = DirectionClear(Vector3.back);
            bool rightClear = DirectionClear(Vector3.right);
            bool leftClear = DirectionClear(Vector3.left);
            Vector3 dropDirection = Vector3.zero;
            // Starts from a random direction and tries the four in turn, wrapping, until one is
            // clear. If none is clear, the item is not pushed.
            int directionSelect = Random.Range(0, 4);
            int attempts = 4;
            while (attempts > 0) {
                attempts--;
                if (directionSelect == 0 && forwardClear) {
                    dropDirection = Vector3.forward;
                    break;
                }
                if (directionSelect == 1 && backClear) {
                    dropDirection = Vector3.back;
                    break;
                }
                if (directionSelect == 2 && rightClear) {
                    dropDirection = Vector3.right;
                    break;
                }
                if (directionSelect == 3 && leftClear) {
                    dropDirection = Vector3.left;
                    break;
                }
                directionSelect++;
                if (directionSelect > 3) {
                    directionSelect = 0;
                }
            }
            if (dropDirection != Vector3.zero) {
                // The int range gives a force of 4 to 8, doubled for keys.
                float force = Random.Range(4, 9);
                if (item.itemtype == Item.ItemType.Key) {
                    force *= 2;
                }
                item.SetForce(dropDirection, force);
            }
        }
    }

    ///<summary>
    ///Draws blue spheres at item locations and toggles the patrol path renderers.
    ///</summary> 
    private void OnDrawGizmos() {
        //Shows item locations
        if (gizmosShow) {
            Gizmos.color = Color.blue;
            // During play this shows the spots still free. Before the list is filled, such as in
            // the editor, it shows every authored point.
            if (itemLocationsList.Count > 0) {
                for (int i = 0; i < itemLocationsList.Count; i++) {
                    Gizmos.DrawSphere(itemLocationsList[i].transform.position, 0.5f);
                }
            } else {
                for (int i = 0; i < itemLocations.Length; i++) {
                    for (int j = 0; j < itemLocations[i].transform.childCount; j++) {
                        Gizmos.DrawSphere(itemLocations[i].transform.GetChild(j).position, 0.5f);
                    }
                }
            }
        }

        // Works as a one-shot switch in the inspector. Every path renderer is set to the opposite
        // of the first one's state, then the flag clears itself.
        if (pathwayToggle) {
            PatrolPath[] pathways = FindObjectsByType<PatrolPath>(FindObjectsSortMode.None);
            bool toggle = false;
            if (pathways.Length > 0) {
                toggle = !pathways[0].GetComponent<Renderer>().enabled;
            }
            foreach (PatrolPath pathway in pathways) {
                pathway.GetComponent<Renderer>().enabled = toggle;
            }
            pathwayToggle = false;
        }
    }
}
