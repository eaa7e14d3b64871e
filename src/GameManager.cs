/*
 * Keeps one manager alive across scenes. It finds the screen-space HUD by child index, runs scene
 * loading through a coroutine, records escape results in a per-character progress table, and
 * stores settings and progress with EasyFileSave. Awake sets up only the first instance: defaults,
 * then the saved file, then the UI lookups, then ResetUI. Any later copy destroys itself. A scene
 * change runs LoadSceneCoroutine, then the LoadScene coroutine, then GameStatus(1), which spawns
 * people; GameStatus(0) records the result and returns to scene 0, and Save runs on the way there.
 * The HUD update methods return early unless they are given personUserInterface, and AudioManager
 * plays sounds whose range shrinks when blocked and which can alert nearby non-player persons.
 */
using System.Collections;
using System.Collections.Generic;
using TigerForge;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Most state is static so that other scripts can reach it, and the same values stay in place
/// across scene loads.
/// </summary>
public class GameManager : MonoBehaviour
{
    [Serializable]
    public class UIData
    {
        public Image game;
        public TextMeshProUGUI displayScreenText;
        public GameObject gamePaused;
        public Slider lookSensitivity;
        public TextMeshProUGUI tipText;
        /// <summary>
        /// Index into Tips.tip. LoadScene resets it to 0 after each gameplay load, unpausing sets
        /// it to a random tip, and TipsUpdate advances it with wrap-around.
        /// </summary>
        public int tipIndex;
        public TextMeshProUGUI gameplayText;
        public TextMeshProUGUI[] itemUIText = new TextMeshProUGUI[3];
        public Image[] itemUIImage = new Image[3];
        public Image[] itemUIImageContainer = new Image[3];
        public Image[] itemUIImage2 = new Image[1];
        public Image[] touchButton = new Image[4];
    }
    [Serializable]
    public class Audios
    {
        public AudioClip[] bell;
        public AudioClip[] doorSounds;
        public AudioClip[] escapedSound;
        public AudioClip[] hardModeAmbience;
    }
    /// <summary>
    /// One record per character, stored in gameProgress under the key built by LoadDefault.
    /// GameStatus caps cleared at 99. The constructor leaves both student flags false.
    /// </summary>
    public class GameProgress
    {
        public GameObject prefab;
        public int cleared;
        public bool escapedWithBook;
        public bool clearedHard;
        public bool clearedBySomeStudent;
        public bool clearedByOtherStudent;

        public GameProgress(GameObject prefab, int cleared = 0, bool clearedHard = false, bool escapedWithBook = false)
        {
            this.prefab = prefab;
            this.cleared = cleared;
            this.clearedHard = clearedHard;
            this.escapedWithBook = escapedWithBook;
        }
    }

    public static class Tips
    {
        /// <summary>
        /// TipsUpdate shows these in array order with an "n / total" counter, so adding or removing
        /// entries changes that counter.
        /// </summary>
        public static readonly string[] tip = new string[] { 
            "Find the exit key and escape through the exit door.",
            "A purple key means the door it belongs to is locked. Take the key to the door it belongs to",
            "Keys will only be picked up by your right hand; other items will be picked up by your left hand.",
            "Keys that are eaten will be vomited after some time.",
            "If you do not obtain a purple key for some time, a key will be visible through walls",
            "Sounds you make can be heard by predators, try to sneak around if you do not want to be heard.",
            "The more a predator eats, the harder it is to digest and the slower they become.",
            "The sounds predators make are loud. Listen for it to determine where they are without being seen.",
            "If a predator spot you, try and break line of sight and crouch away or run behind anyone you see.",
            "If you become food to a predator, you can struggle to upset their stomach and try to escape.",
            "Apples can make upsetting a predator's stomach easier. Different color apples can have additional effects.",
            "If you find the book, try to escape with it.",
            "Crumbled paper is nothing special",
            "If you hear that bell ring three times, it is basically gameover."
        };
    }

    /// <summary>
    /// Set by the first Awake only. The static AudioManager and every scene-load path reach the
    /// manager through it.
    /// </summary>
    public static GameManager instance;
    public SceneData sceneData;
    public EasyFileSave tigerForgeFileSave;
    public Audios audioExtras;
    [HideInInspector]
    public AudioSource audioSource;
    public GameObject apple, crumbledPaper;
    [HideInInspector]
    public Person personUserInterface;
    public Canvas canvasScreenSpace;
    [HideInInspector]
    public float soundDoorTimer, timeBreak, gameAutoEnd;
    [HideInInspector]
    public bool pause, start, random2Cleared_F, random2Cleared_M;
    public bool touchDisplay, demo;
    /// <summary>
    /// Its length decides how many progress entries LoadDefault creates.
    /// </summary>
    public GameObject[] people = new GameObject[1];
    /// <summary>
    /// Every key that GameStatus looks up must have been added by LoadDefault, because the
    /// Dictionary indexer throws for a missing key.
    /// </summary>
    public Dictionary<int, GameProgress> gameProgress = new Dictionary<int, GameProgress>();
    /// <summary>
    /// Both joysticks share one parent, and the children that follow them under it are the touch
    /// buttons.
    /// </summary>
    public static Joystick[] joystick = new Joystick[2];
    public static UIData userInterfaceData = new UIData();
    /// <summary>
    /// sensitivityLook holds the slider value times 20, so a slider at 3 means 60. textPointer is 1
    /// while an interaction prompt is shown and 0 once it is cleared.
    /// </summary>
    public static int sensitivityLook = 60, quality = 2, playerIndex = 0, playerUniform, predatorIndex = 1, textPointer = 0;
    public static bool hard = false, predatorStudentGenderLock = true, predatorStudents = true;
    /// <summary>
    /// A value of 1 negates the progress keys credited in GameStatus when several predators are
    /// cleared at once.
    /// </summary>
    public static int predatorGenderPreference = 0;
    [HideInInspector]
    public float[] inputActions = new float[3];
    [HideInInspector]
    public Color colorSelected = new Color(0.8f, 0.3f, 0.7f);

    private void Awake()
    {
        // Singleton guard: only the first instance runs the setup, and any later one is destroyed
        // in the else branch.
        if (instance == null)
        {
            instance = this;
            // Keeps this object and its child canvas across scenes, which LoadScene needs because
            // its coroutine must keep running through LoadSceneAsync.
            DontDestroyOnLoad(this);
            // Defaults come first so the progress dictionary already has entries for Load to go
            // through, and any key missing from the file keeps its default.
            LoadDefault();
            tigerForgeFileSave = new EasyFileSave("game_data");
            Load();
            audioSource = GetComponent<AudioSource>();
            // If no canvas is given in the Inspector, the first child of this object is used.
            if (canvasScreenSpace == null)
            {
                canvasScreenSpace = transform.GetChild(0).GetComponent<Canvas>();
            }
            // These lookups depend on the exact child order under the canvas, so reordering the
            // hierarchy breaks them.
            userInterfaceData.gamePaused = canvasScreenSpace.transform.GetChild(1).gameObject;
            userInterfaceData.lookSensitivity = userInterfaceData.gamePaused.transform.GetChild(3).GetChild(7).GetChild(0).GetComponent<Slider>();
            // Converts the stored sensitivity to the slider scale, for example 60 / 20 = 3.
            userInterfaceData.lookSensitivity.value = sensitivityLook / 20f;
            userInterfaceData.tipText = userInterfaceData.gamePaused.transform.GetChild(4).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
            userInterfaceData.displayScreenText = canvasScreenSpace.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>();
            userInterfaceData.game = canvasScreenSpace.transform.GetChild(0).GetComponent<Image>();
            userInterfaceData.gameplayText = userInterfaceData.game.transform.GetChild(3).GetComponent<TextMeshProUGUI>();

            // Slots 0 and 1 share one hierarchy layout. Slot 2 nests its text one level deeper and
            // takes its image from child 0.
            for (int i = 0; i < userInterfaceData.itemUIImage.Length; i++)
            {
                switch (i)
                {
                    case 0: case 1:
                        userInterfaceData.itemUIText[i] = userInterfaceData.game.transform.GetChild(0).GetChild(i).GetChild(0).GetComponent<TextMeshProUGUI>();
                        userInterfaceData.itemUIImage[i] = userInterfaceData.itemUIText[i].transform.parent.GetChild(1).GetComponent<Image>();
                        userInterfaceData.itemUIImageContainer[i] = userInterfaceData.itemUIText[i].transform.parent.GetComponent<Image>();
                        break;
                    case 2:
                        userInterfaceData.itemUIText[i] = userInterfaceData.game.transform.GetChild(0).GetChild(i).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>();
                        userInterfaceData.itemUIImage[i] = userInterfaceData.game.transform.GetChild(0).GetChild(i).GetChild(0).GetComponent<Image>();
                        userInterfaceData.itemUIImageContainer[i] = userInterfaceData.game.transform.GetChild(0).GetChild(i).GetComponent<Image>();
                        break;
                }
            }
            userInterfaceData.itemUIImage2[0] = userInterfaceData.game.transform.GetChild(1).GetChild(0).GetComponent<Image>();
            joystick[0] = transform.GetChild(0).GetChild(0).GetChild(4).GetChild(0).GetComponent<Joystick>();
            joystick[1] = transform.GetChild(0).GetChild(0).GetChild(4).GetChild(1).GetComponent<Joystick>();
            // Children after the two joysticks become touch buttons. touchButton holds four, so
            // the parent may hold at most six children; with six, indices 2 to 5 fill buttons 0 to
            // 3.
            for (int i = 0; i < joystick[0].transform.parent.childCount - joystick.Length; i++)
            {
                userInterfaceData.touchButton[i] = joystick[0].transform.parent.GetChild(i + joystick.Length).GetComponent<Image>();
            }
            // ResetUI inverts its argument, so passing true hides the canvas until a gameplay
            // scene loads.
            ResetUI(true);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void LoadSceneClick(int sceneIndex)
    {
        LoadSceneCoroutine(sceneIndex);
    }

    /// <summary>
    /// Runs on this persistent object so the load coroutine survives the scene change. Only a
    /// return to scene 0 saves.
    /// </summary>
    public void LoadSceneCoroutine(int sceneIndex, float delayTime = 0f, string text = "Loading")
    {
        if (sceneIndex == 0)
        {
            Save();
        }
        if (RenderSettings.fog)
        {
            RenderSettings.fog = false;
        }
        StartCoroutine(LoadScene(sceneIndex, delayTime, text));
    }

    /// <summary>
    /// Shows the loading panel with the given text, waits the optional delay, loads the scene
    /// asynchronously, then sets up either the menu or gameplay state.
    /// </summary>
    public IEnumerator LoadScene(int sceneIndex, float delayTime, string text)
    {
        // Unpausing first puts Time.timeScale back to 1. While paused Time.deltaTime is 0, so the
        // delay loop below would never finish.
        if (pause)
        {
            Pause();
        }
        ResetUI(true);
        start = false;
        float time = 0f;
        // ResetUI(true) has just hidden the canvas, so it is turned back on to show the loading
        // text.
        canvasScreenSpace.gameObject.SetActive(true);
        userInterfaceData.displayScreenText.transform.parent.gameObject.SetActive(true);
        userInterfaceData.displayScreenText.text = text;
        // An escape passes 4, so "You Have Escaped" stays on screen for about four seconds of game
        // time.
        if (delayTime > 0)
        {
            while (time < delayTime)
            {
                time += Time.deltaTime;
                yield return null;
            }
        }
        // Audio is stopped only after the delay, so an escape sound started by GameStatus can play
        // during it.
        audioSource.Stop();
        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneIndex);
        while (!asyncOperation.isDone)
        {
            time += Time.deltaTime;
            yield return null;
        }
        if (sceneIndex != 0)
        {
            // Waits frame by frame until sceneData is assigned, because GameStatus(1) below calls
            // sceneData.SpawnPersons.
            while (sceneData == null)
            {
                yield return null;
            }
            userInterfaceData.tipIndex = 0;
        }
        if (sceneIndex == 0)
        {
            // On the menu the cursor is freed and the touch controls are hidden.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            if (joystick[0].transform.parent.gameObject.activeSelf)
            {
                joystick[0].transform.parent.gameObject.SetActive(false);
            }
            ResetUI(true);
        }
        else
        {
            // ResetUI() with no argument shows the canvas. start is set before GameStatus(1) so
            // that Pause works from the first gameplay frame.
            ResetUI();
            start = true;
            // The cursor stays free in the editor.
            if (!Application.isEditor)
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            if (touchDisplay)
            {
                joystick[0].transform.parent.gameObject.SetActive(true);
            }
            GameStatus(1);
        }
        gameAutoEnd = 0;
        userInterfaceData.displayScreenText.transform.parent.gameObject.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// status 0 ends a game (result true means the player escaped), 1 starts one by showing the HUD
    /// and spawning people, and -1 returns to the menu without recording anything.
    /// </summary>
    public void GameStatus(int status, bool result = false)
    {
        if (pause)
        {
            Pause();
        }
        switch (status)
        {
            case 0:
                // The start check makes a second end-of-game call within the same game do nothing,
                // because start is cleared at once.
                if (start)
                {
                    start = false;
                    float time = 0f;
                    string displayText = "Loading";
                    userInterfaceData.displayScreenText.transform.parent.gameObject.SetActive(true);
                    userInterfaceData.game.gameObject.SetActive(false);
                    if (result)
                    {
                        time = 4f;
                        displayText = "You Have Escaped";
                        // With any other predatorIndex, only that predator's record is updated.
                        if (predatorIndex != 88)
                        {
                            if (sceneData.collectedBook)
                            {
                                gameProgress[predatorIndex].escapedWithBook = true;
                            }
                            if (hard)
                            {
                                gameProgress[predatorIndex].clearedHard = true;
                            }
                            // Capped at 99: a stored 99 plus 1 gives 100, which is set back to 99.
                            gameProgress[predatorIndex].cleared += 1;
                            if (gameProgress[predatorIndex].cleared > 99)
                            {
                                gameProgress[predatorIndex].cleared = 99;
                            }
                            if (playerIndex == 0)
                            {
                                gameProgress[predatorIndex].clearedBySomeStudent = true;
                            }
                            else
                            {
                                gameProgress[predatorIndex].clearedByOtherStudent = true;
                            }
                        }
                        else
                        {
                            // Every predator in the scene is credited. Names 1 to 4 map to keys 1
                            // to 4, and any other name leaves 0, which credits entry 0.
                            int[] clearStudents = new int[sceneData.predators.Count];
                            for (int index = 0; index < clearStudents.Length; index++)
                            {
                                switch (sceneData.predators[index].personName)
                                {
                                    case Person.PersonName.Bella:
                                        clearStudents[index] = 1;
                                        break;
                                    case Person.PersonName.Tulpy:
                                        clearStudents[index] = 2;
                                        break;
                                    case Person.PersonName.Satie:
                                        clearStudents[index] = 3;
                                        break;
                                    case Person.PersonName.Ligeska:
                                        clearStudents[index] = 4;
                                        break;
                                }
                                // With the male preference the chasers are the counterparts, as
                                // the spawner picks them, so their progress keys are negated.
                                if (predatorGenderPreference == 1)
                                {
                                    clearStudents[index] *= -1;
                                }
                            }
                            // For example, with preference 1 and predators Bella and Satie, keys
                            // -1 and -3 each gain one clear.
                            for (int index = 0; index < clearStudents.Length; index++)
                            {
                                gameProgress[clearStudents[index]].cleared += 1;
                                if (gameProgress[clearStudents[index]].cleared > 99)
                                {
                                    gameProgress[clearStudents[index]].cleared = 99;
                                }
                            }
                            // Which flag is set depends only on the sign of the first predator's
                            // key.
                            if (clearStudents[0] > 0 && !random2Cleared_F)
                            {
                                random2Cleared_F = true;
                            }
                            else if (clearStudents[0] < 0 && !random2Cleared_M)
                            {
                                random2Cleared_M = true;
                            }
                        }
                    }
                    // The escape sound plays for both outcomes, and the book flag is cleared
                    // before the delayed load back to the menu.
                    audioSource.clip = audioExtras.escapedSound[0];
                    audioSource.Play();
                    sceneData.collectedBook = false;
                    LoadSceneCoroutine(0, time, displayText);
                }
                break;
            case 1:
                userInterfaceData.game.gameObject.SetActive(true);
                sceneData.SpawnPersons();
                break;
            case -1:
                LoadSceneCoroutine(0, 0, "Loading");
                break;
            default: break;
        }
    }

    public void SensitivityAdjust(float value)
    {
        // Slider value to stored sensitivity, for example 2.49 * 20 = 49.8, which rounds to 50.
        sensitivityLook = Mathf.RoundToInt(value * 20);
    }
    
    /// <summary>
    /// Works only during gameplay. Pausing freezes time, shows the pause panel with the sensitivity
    /// and the current tip, and frees the cursor; resuming reverses this and picks a random tip for
    /// the next pause.
    /// </summary>
    public void Pause()
    {
        if (start)
        {
            pause = !pause;
            if (pause)
            {
                Time.timeScale = 0f;
                userInterfaceData.game.gameObject.SetActive(false);
                userInterfaceData.gamePaused.SetActive(true);
                userInterfaceData.lookSensitivity.value = sensitivityLook / 20f;
                TipsUpdate(false);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else if (!pause)
            {
                Time.timeScale = 1f;
                userInterfaceData.gamePaused.SetActive(false);
                userInterfaceData.game.gameObject.SetActive(true);
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
                // The integer Random.Range excludes its upper bound, so the index falls between 0
                // and Tips.tip.Length - 1.
                userInterfaceData.tipIndex = UnityEngine.Random.Range(0, Tips.tip.Length);
            }
        }
    }

    /// <summary>
    /// button true moves to the next tip, and false, as Pause uses it, redraws the current one. In
    /// hard mode tips are hidden and the counter text is left as it was.
    /// </summary>
    public void TipsUpdate(bool button = true)
    {
        if (!hard)
        {
            if (button)
            {
                userInterfaceData.tipIndex += 1;
                // Wraps around: from the last index, 13, the next step goes to 14 and is set back
                // to 0.
                if (userInterfaceData.tipIndex >= Tips.tip.Length)
                {
                    userInterfaceData.tipIndex = 0;
                }
            }
            userInterfaceData.tipText.text = Tips.tip[userInterfaceData.tipIndex];
            // The counter text is found by a path relative to the tip text, so it shows for
            // example "1 / 14".
            userInterfaceData.tipText.transform.parent.parent.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = (userInterfaceData.tipIndex + 1).ToString() + " / " + Tips.tip.Length;
        }
        else
        {
            userInterfaceData.tipText.text = "...";
        }
    }

    /// <summary>
    /// Plays a clip on the given source and, when a non-apex person made the sound, alerts
    /// non-player persons who could hear it. This is static and depends on instance and its
    /// personUserInterface being set.
    /// </summary>
    public static void AudioManager(AudioClip audioClip, AudioSource audioSource, float volume = 1f, float distanceMax = 32f, Person source = null, float pitch = 1f, float distanceMin = 0f)
    {
        if (audioClip == null)
        {
            return;
        }
        // Nothing plays during the first second of a scene's gameTime.
        if (instance.sceneData != null && instance.sceneData.gameTime < 1f)
        {
            return;
        }
        if (audioSource == null)
        {
            audioSource = instance.audioSource;
        }
        // Keeps the full range for the alert check below, before the playback range is reduced.
        float distanceDefault = distanceMax;
        // Sounds made by the player's own person are never reduced. For other sounds, a blocked
        // line to the player's head and a height gap over 4 units each multiply the range by 0.75,
        // and the height gap also scales the volume. For example, 32 with both reductions becomes
        // 18.
        if (source != instance.personUserInterface)
        {
            if (source != null)
            {
                if (Physics.Raycast(source.MidPosition, instance.personUserInterface.HeadPosition - source.MidPosition, out RaycastHit hit, distanceMax, 73) && hit.transform.gameObject != instance.personUserInterface.gameObject)
                {
                    distanceMax = distanceMax * 0.75f;
                }
            }
            if (Mathf.Abs(audioSource.transform.position.y - instance.personUserInterface.transform.position.y) > 4f)
            {
                distanceMax = distanceMax * 0.75f;
                volume = volume * 0.75f;
            }
        }
        audioSource.pitch = pitch;
        audioSource.clip = audioClip;
        audioSource.volume = volume;
        audioSource.maxDistance = distanceMax;
        audioSource.minDistance = distanceMin;
        audioSource.Play();
        if (source != null && !source.PredatorApex)
        {
            // The buffer holds four, so at most four overlapping colliders on layer mask 64 are
            // checked.
            Collider[] sphere = new Collider[4];
            int colliders = Physics.OverlapSphereNonAlloc(audioSource.transform.position, distanceDefault, sphere, 64);
            for (int i = 0; i < colliders; i++)
            {
                if (sphere[i].transform.gameObject != source.gameObject)
                {
                    Person target = sphere[i].GetComponent<Person>();
                    // Each collider found is read as a Person, and players are skipped.
                    if (!target.player)
                    {
                        Vector3 direction = target.HeadPosition - source.MidPosition;
                        // A listener is alerted only if this ray hits something. The range
                        // reduction below carries over to the listeners checked after it, so each
                        // blocked listener shortens the range for later ones: 32 becomes 24 after
                        // one blocked listener on the same level.
                        if (Physics.Raycast(source.MidPosition, direction, out RaycastHit hit, distanceDefault, 73))
                        {
                            if (hit.transform.gameObject != target.gameObject)
                            {
                                if (Mathf.Abs(target.transform.position.y - source.transform.position.y) > 4f)
                                {
                                    distanceDefault = distanceDefault * 0.5f;
                                }
                                else
                                {
                                    distanceDefault = distanceDefault * 0.75f;
                                }
                            }
                            if (direction.magnitude <= distanceDefault)
                            {
                                target.Alert(source, audioSource.transform);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears both item texts and the images of slots 0 and 1, refills them from the player's
    /// inventory, then shows the canvas if the argument is false or hides it if true.
    /// </summary>
    public void ResetUI(bool boolValue = false)
    {
        boolValue = !boolValue;
        userInterfaceData.gameplayText.gameObject.SetActive(false);
        int count = 0;
        bool escape = false;
        // Goes through the slots until neither array has a non-null entry at that index. The slot
        // 2 image is the stomach fill, so it is left visible.
        while (!escape)
        {
            escape = true;
            if (userInterfaceData.itemUIText.Length > count && userInterfaceData.itemUIText[count] != null)
            {
                userInterfaceData.itemUIText[count].text = "";
                escape = false;
            }
            if (userInterfaceData.itemUIImage.Length > count && userInterfaceData.itemUIImage[count] != null)
            {
                if (count != 2)
                {
                    userInterfaceData.itemUIImage[count].sprite = null;
                    userInterfaceData.itemUIImage[count].enabled = false;
                }
                escape = false;
            }
            count++;
        }
        if (personUserInterface != null)
        {
            InventoryUpdateUI(personUserInterface);
        }
        canvasScreenSpace.gameObject.SetActive(boolValue);
    }

    /// <summary>
    /// Only the HUD person is handled. States other than Trapped and Dead show panel 0, and the
    /// Trapped state also hides the key renderer.
    /// </summary>
    public void ChangeUI(Person person)
    {
        if (person != personUserInterface)
        {
            return;
        }
        int panel = 0;
        switch (person.state)
        {
            case Person.State.Trapped:
                panel = 1;
                if (sceneData.keyRenderer.activeSelf)
                {
                    sceneData.keyRenderer.SetActive(false);
                }
                break;
            case Person.State.Dead:
                panel = 2;
                break;
        }
        // The last child of the game panel is excluded. Only the child at index panel stays active:
        // 0 is normal, 1 is trapped and 2 is dead.
        for (int index = 0; index < userInterfaceData.game.transform.childCount - 1; index++)
        {
            bool active = false;
            if (index == panel)
            {
                active = true;
            }
            userInterfaceData.game.transform.GetChild(index).gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Redraws the slots for the HUD person. Only slots 0 and 1 show an item name and sprite, but
    /// every inventory index gets a container colour, so the inventory must not be longer than the
    /// three containers.
    /// </summary>
    public void InventoryUpdateUI(Person person)
    {
        if (person != personUserInterface)
        {
            return;
        }
        for (int index = 0; index < person.inventory.Length; index++)
        {
            if (index <= 1)
            {
                string itemName = "";
                bool hasItem = false;
                if (person.inventory[index] != null)
                {
                    itemName = person.inventory[index].name;
                    hasItem = true;
                    // The shown sprite is the item's image at its current imageIndex.
                    userInterfaceData.itemUIImage[index].sprite = person.inventory[index].image[person.inventory[index].imageIndex];
                }
                userInterfaceData.itemUIText[index].text = itemName;
                userInterfaceData.itemUIImage[index].enabled = hasItem;
            }
            Color color = Color.white;
            if (person.inventorySelection == index)
            {
                color = colorSelected;
            }
            userInterfaceData.itemUIImageContainer[index].color = color;
        }
        // The stomach slot is shown only for predators, and the second item slot is hidden for the
        // Tulpy name.
        userInterfaceData.itemUIImage[2].transform.parent.gameObject.SetActive(person.predator);
        userInterfaceData.itemUIImage[1].transform.parent.gameObject.SetActive(person.personName != Person.PersonName.Tulpy);
    }

    /// <summary>
    /// Called by the touch inventory buttons. It changes the selected slot and redraws so the
    /// highlight moves.
    /// </summary>
    public void InventoryButtonSelect(int index)
    {
        if (personUserInterface != null)
        {
            personUserInterface.inventorySelection = index;
            InventoryUpdateUI(personUserInterface);
        }
    }

    /// <summary>
    /// With predator true, the reading comes from person.personData.person and goes to the separate
    /// bar. A process of -1 counts as empty.
    /// </summary>
    public void StomachUpdateUI(Person person, bool predator = false)
    {
        if (person != personUserInterface)
        {
            return;
        }
        if (predator)
        {
            person = person.personData.person;
        }
        float process = person.body.belly.process;
        if (process == -1f)
        {
            process = 0f;
        }

        if (predator)
        {
            // process is used directly as the y scale, so 0.5 draws a half-height bar.
            userInterfaceData.itemUIImage2[0].rectTransform.localScale = new Vector3(userInterfaceData.itemUIImage2[0].rectTransform.localScale.x, process, userInterfaceData.itemUIImage2[0].rectTransform.localScale.z);
        }
        else
        {
            userInterfaceData.itemUIImage[2].rectTransform.localScale = new Vector3(userInterfaceData.itemUIImage[2].rectTransform.localScale.x, process, userInterfaceData.itemUIImage[2].rectTransform.localScale.z);
            // Hunger shown in whole percent, rounded up: a timer of 20 gives 20 / 80 = 0.25, which
            // shows "25%", and anything from 80 up shows "100%".
            float hunger = person.body.belly.hungerTimer / 80f;
            hunger = Mathf.Clamp01(hunger) * 100;
            hunger = Mathf.Ceil(hunger);
            userInterfaceData.itemUIText[2].text = hunger.ToString() + "%";
        }
    }

    /// <summary>
    /// Prompt codes: 0 clears, -2 asks to struggle, 1 checks the item in range, 2 and 3 are fixed
    /// prompts. disable hides the text and forces code 0. Unknown codes leave the old text and set
    /// textPointer to 1.
    /// </summary>
    public void InformationTextUpdateUI(Person person, int prompt, bool disable = false)
    {
        if (person != personUserInterface)
        {
            return;
        }
        userInterfaceData.gameplayText.gameObject.SetActive(!disable);
        if (disable)
        {
            prompt = 0;
        }
        textPointer = 1;
        if (prompt == 0)
        {
            userInterfaceData.gameplayText.text = "";
            textPointer = 0;
        }
        switch (prompt)
        {
            case -2:
                // While VibrateActive is true the old text stays, but textPointer is still 1.
                if (!person.personData.person.VibrateActive)
                {
                    userInterfaceData.gameplayText.text = "[F]: Struggle!";
                }
                break;
            case 1:
                bool clear = true;
                if (person.itemInRange.interactable)
                {
                    if (person.itemInRange.itemtype != Item.ItemType.Door)
                    {
                        clear = false;
                        userInterfaceData.gameplayText.text = "[F]: Pick up";
                    }
                    else
                    {
                        // A door prompt needs a key in slot 0 whose itemIndex matches the door. If
                        // another slot is selected, the prompt asks to switch first.
                        if (person.inventory[0] != null)
                        {
                            if (person.inventory[0].itemIndex == person.itemInRange.itemIndex)
                            {
                                clear = false;
                                if (person.inventorySelection != 0)
                                {
                                    userInterfaceData.gameplayText.text =  "[Q]: Switch";
                                }
                                else
                                {
                                    userInterfaceData.gameplayText.text = "[F]: Unlock door";
                                }
                            }
                        }
                    }
                }
                if (clear)
                {
                    userInterfaceData.gameplayText.text = "";
                    textPointer = 0;
                }
                break;
            case 2:
                userInterfaceData.gameplayText.text = "[F]: Swallow whole";
                break;
            case 3:
                userInterfaceData.gameplayText.text = "[F]: Rub belly";
                break;
        }
        // textPointer tells the touch layer whether the interact button should look active.
        TouchButtonExtrasUI(person, textPointer);
    }

    /// <summary>
    /// LoadScene unpauses by itself, so this needs no Pause call.
    /// </summary>
    public void MainMenuReturn()
    {
        LoadSceneCoroutine(0, 0, "Loading");
    }

    /// <summary>
    /// action must be between 0 and 2 to fit inputActions. The flag stays set until
    /// TouchButtonExtrasUI clears it.
    /// </summary>
    public void TouchButtonAction(int action)
    {
        if (personUserInterface != null)
        {
            inputActions[action] = 1f;
        }
    }

    /// <summary>
    /// Only with touch controls and a HUD person. interactType 0 greys the interact button, 1 makes
    /// it white, and any other value leaves it as it is. Crouch and run are highlighted from the
    /// person's state, and all pending touch inputs are then cleared.
    /// </summary>
    public void TouchButtonExtrasUI(Person person, int interactType = -1)
    {
        if (touchDisplay && personUserInterface != null)
        {
            switch (interactType)
            {
                case 0:
                    userInterfaceData.touchButton[0].color = new Color(0.5f, 0.5f, 0.5f);
                    break;
                case 1:
                    userInterfaceData.touchButton[0].color = Color.white;
                    break;
            }
            userInterfaceData.touchButton[1].color = person.IsCrouchActive ? colorSelected : Color.white;
            userInterfaceData.touchButton[2].color = person.IsRunning ? colorSelected : Color.white;
            for (int index = 0; index < inputActions.Length; index++)
            {
                inputActions[index] = 0f;
            }
        }
    }

    /// <summary>
    /// Counts soundDoorTimer down from time to 0 in scaled time, clamping at 0 on the last frame,
    /// so other code can read it as a cooldown while it runs.
    /// </summary>
    public IEnumerator DoorTimerSound(float time = 1f)
    {
        soundDoorTimer = time;
        while(soundDoorTimer > 0f)
        {
            soundDoorTimer -= Time.deltaTime;
            if (soundDoorTimer < 0f)
            {
                soundDoorTimer = 0f;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Saving is skipped in the editor. Progress keys include the dictionary key, so key -2 is
    /// stored as "predator_-2_cleared_amount".
    /// </summary>
    public void Save()
    {
        if (Application.isEditor)
        {
            return;
        }
        tigerForgeFileSave.Add("quality", quality);
        tigerForgeFileSave.Add("predator_gender_preference", predatorGenderPreference);
        tigerForgeFileSave.Add("sensitivity", sensitivityLook);
        tigerForgeFileSave.Add("predator_students", predatorStudents);
        tigerForgeFileSave.Add("predator_students_gender_lock", predatorStudentGenderLock);
        tigerForgeFileSave.Add("player_select", playerIndex);
        tigerForgeFileSave.Add("player_uniform", playerUniform);
        foreach(KeyValuePair<int, GameProgress> entry in gameProgress)
        {
            string store = "predator_" + entry.Key.ToString();
            tigerForgeFileSave.Add(store + "_cleared_amount", entry.Value.cleared);
            tigerForgeFileSave.Add(store + "_book", entry.Value.escapedWithBook);
            tigerForgeFileSave.Add(store + "_cleared_hard", entry.Value.clearedHard);
            tigerForgeFileSave.Add(store + "_cleared_by_some_student", entry.Value.clearedBySomeStudent);
            tigerForgeFileSave.Add(store + "_cleared_by_other_student", entry.Value.clearedByOtherStudent);
        }
        tigerForgeFileSave.Add("predator_random_2_f", random2Cleared_F);
        tigerForgeFileSave.Add("predator_random_2_m", random2Cleared_M);
        tigerForgeFileSave.Save();
    }

    /// <summary>
    /// Puts every setting back to its default and rebuilds the progress table. Keys 0 to 4 and from
    /// 9 upward match their people index, so no key repeats and Add does not throw.
    /// </summary>
    public void LoadDefault()
    {
        quality = 2;
        predatorGenderPreference = 0;
        predatorStudents = true;
        predatorStudentGenderLock = true;
        sensitivityLook = 60;
        playerIndex = 0;
        playerUniform = 0;
        predatorIndex = 1;
        gameProgress.Clear();
        for (int i = 0; i < people.Length; i++)
        {
            int index = i;
            // People 5 to 8 are the counterparts, kept under the progress keys -1 to -4.
            if (i > 4 && i < 9) 
            {
                index = 4 - i;
            }
            gameProgress.Add(index, new GameProgress(people[i]));
        }
        random2Cleared_F = false;
        random2Cleared_M = false;
    }

    /// <summary>
    /// Skipped in the editor, and if the file cannot be loaded. Each value falls back to its
    /// current default when its key is missing, except the two student flags, which fall back to
    /// false.
    /// </summary>
    public void Load()
    {
        if (Application.isEditor)
        {
            return;
        }
        if (!tigerForgeFileSave.Load())
        {
            return;
        }
        quality = tigerForgeFileSave.GetInt("quality", quality);
        predatorGenderPreference = tigerForgeFileSave.GetInt("predator_gender_preference", predatorGenderPreference);
        sensitivityLook = tigerForgeFileSave.GetInt("sensitivity", sensitivityLook);
        predatorStudents = tigerForgeFileSave.GetBool("predator_students", predatorStudents);
        predatorStudentGenderLock = tigerForgeFileSave.GetBool("predator_students_gender_lock", predatorStudentGenderLock);
        playerIndex = tigerForgeFileSave.GetInt("player_select", playerIndex);
        playerUniform = tigerForgeFileSave.GetInt("player_uniform", playerUniform);
        foreach (KeyValuePair<int, GameProgress> entry in gameProgress)
        {
            string store = "predator_" + entry.Key.ToString();
            entry.Value.cleared = tigerForgeFileSave.GetInt(store + "_cleared_amount", entry.Value.cleared);
            entry.Value.escapedWithBook = tigerForgeFileSave.GetBool(store + "_book", entry.Value.escapedWithBook);
            entry.Value.clearedHard = tigerForgeFileSave.GetBool(store + "_cleared_hard", entry.Value.clearedHard);
            entry.Value.clearedBySomeStudent = tigerForgeFileSave.GetBool(store + "_cleared_by_some_student", false);
            entry.Value.clearedByOtherStudent = tigerForgeFileSave.GetBool(store + "_cleared_by_other_student", false);
        }
        random2Cleared_F = tigerForgeFileSave.GetBool("predator_random_2_f", random2Cleared_F);
        random2Cleared_M = tigerForgeFileSave.GetBool("predator_random_2_m", random2Cleared_M);
        tigerForgeFileSave.Dispose();
    }

    /// <summary>
    /// Deletes the file, restores the defaults, then reloads the active scene directly without the
    /// loading screen coroutine.
    /// </summary>
    public void DeleteSave()
    {
        tigerForgeFileSave.Delete();
        LoadDefault();
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
