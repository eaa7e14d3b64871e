/*
 * Drives a Unity menu canvas: it finds its panels by their child position, applies settings kept
 * in static GameManager fields, and rebuilds the predator and prey model-select panel. Awake
 * resolves the transforms first, then calls each settings method once so the checkmarks match the
 * stored values. UI buttons call the public methods. ModelSelectUpdate reads and writes
 * GameManager.predatorIndex or playerIndex, depending on the preySelect mode set by
 * ModelSelectType or StartGame. StartGame ignores repeat clicks during a short cooldown, and Exit
 * saves before quitting when a save file exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UserInterfaceManager : MonoBehaviour
{
    public UserInterfaceManager userInterfaceManager;
    public Transform mainMenu;
    public Transform settings;
    public Transform confirmation;
    public Transform modelSelect;
    public Transform mapSelect;
    public Transform quality;
    public Transform predatorGenderPreference;
    public Transform anyGenderPredator;
    public Transform studentPredators;
    public Transform nightmare;
    public Sprite random_2;

    /// <summary>
    /// ButtonSelectSound indexes into this array directly, so every soundIndex a button passes must
    /// be within its length.
    /// </summary>
    public AudioClip[] uiSound = new AudioClip[2];
    private AudioSource audioSource;
    /// <summary>
    /// Stays true for 0.2 seconds after StartGame accepts a click, so rapid repeated clicks cannot
    /// start twice.
    /// </summary>
    private bool clickBool;
    /// <summary>
    /// Chooses the panel mode: when false, selections go to GameManager.predatorIndex; when true,
    /// they go to GameManager.playerIndex.
    /// </summary>
    private bool preySelect;

    private const string COMPLETE = "Complete";
    private const string INCOMPLETE = "Incomplete";

    private void Awake()
    {
        // The fallbacks depend on hierarchy order: the first child of this object holds main menu,
        // settings, confirmation, model select and map select as its children 0 to 4.
        if (mainMenu == null)
            mainMenu = transform.GetChild(0).GetChild(0);
        if (settings == null)
            settings = transform.GetChild(0).GetChild(1);
        if (confirmation == null)
            confirmation = transform.GetChild(0).GetChild(2);
        if (modelSelect == null)
            modelSelect = transform.GetChild(0).GetChild(3);
        if (mapSelect == null)
            mapSelect = transform.GetChild(0).GetChild(4);

        audioSource = GetComponent<AudioSource>();

        // Settings children by position are 0 quality, 1 gender preference, 2 student predators, 3
        // a button disabled in demo, 4 any-gender and 5 delete save. Each field is assigned before
        // its method runs, because those methods read the field.
        quality = settings.GetChild(0);
        // Passing the stored value back in reapplies the quality level and frame rate and syncs
        // the checkmark.
        Quality(GameManager.quality);

        predatorGenderPreference = settings.GetChild(1);
        PredatorPreference(GameManager.predatorGenderPreference);

        studentPredators = settings.GetChild(2);
        // With false, these toggle methods only refresh their checkmark from the static value and
        // do not flip it.
        PredatorStudents(false);

        anyGenderPredator = settings.GetChild(4);
        PredatorPreyPreference(false);

        // This must be set before ModelSelectUpdate can run, because that method may call
        // NightmareMode.
        nightmare = modelSelect.GetChild(1).GetChild(3);
        NightmareMode(false);

        Button deleteSaveButton = settings.GetChild(5).GetComponent<Button>();
        // The delete button is enabled only in a built player, and only when a save file already
        // exists.
        if (!Application.isEditor && GameManager.instance.tigerForgeFileSave.FileExists())
            deleteSaveButton.interactable = true;
        else
            deleteSaveButton.interactable = false;

        GameManager.instance.ResetUI(true);
        Cursor.visible = true;

        if (GameManager.instance.demo)
            settings.GetChild(3).GetComponent<Button>().interactable = false;
    }

    private void CooldownCoroutine()
    {
        StartCoroutine(Cooldown());
    }

    private IEnumerator Cooldown()
    {
        // Counts down 0.2 seconds of frame time; at 60 fps that is about 12 frames before clicks
        // are accepted again.
        clickBool = true;
        float timer = 0.2f;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        clickBool = false;
        yield return null;
    }

    /// <summary>
    /// Level 0 caps the frame rate at 30, level 2 at 120, and any other level at 60. The chosen
    /// level is written back to GameManager.quality. The checkmark loop needs at least three
    /// children under quality.
    /// </summary>
    public void Quality(int level)
    {
        int frameRate = 60;
        QualitySettings.SetQualityLevel(level, true);
        switch (level)
        {
            case 0:
                frameRate = 30;
                break;
            case 2:
                frameRate = 120;
                break;
        }
        Application.targetFrameRate = frameRate;
        GameManager.quality = level;

        for (int i = 0; i < 3; i++)
        {
            quality.GetChild(i).GetChild(0).gameObject.SetActive(level == i);
        }
    }

    public void PredatorPreference(int preference)
    {
        GameManager.predatorGenderPreference = preference;

        for (int i = 0; i < predatorGenderPreference.childCount; i++)
        {
            // Exactly one checkmark is lit: the child whose position equals the preference value.
            predatorGenderPreference.GetChild(i).GetChild(0).gameObject.SetActive(preference == i);
        }
    }

    public void PredatorPreyPreference(bool toggle)
    {
        // A toggle of true flips the lock. A toggle of false, as in Awake, leaves it unchanged.
        if (toggle)
            GameManager.predatorStudentGenderLock = !GameManager.predatorStudentGenderLock;
        // The any-gender checkmark shows while the lock is off.
        anyGenderPredator.GetChild(0).GetChild(0).gameObject.SetActive(!GameManager.predatorStudentGenderLock);
    }

    public void PredatorStudents(bool toggle)
    {
        if (toggle)
            GameManager.predatorStudents = !GameManager.predatorStudents;
        studentPredators.GetChild(0).GetChild(0).gameObject.SetActive(GameManager.predatorStudents);
    }

    public void ModelSelectType(bool prey)
    {
        preySelect = prey;
    }

    public void ModelSelect(GameObject gameObject)
    {
        // The index comes from the clicked object's name, which ModelSelectUpdate sets to a
        // number. A name that is not numeric makes Convert.ToInt32 throw.
        int index = System.Convert.ToInt32(gameObject.name);
        GameManager.playerUniform = 0;
        ModelSelectUpdate(index);
    }

    /// <summary>
    /// Index 88 is the random two-model choice, and the default 100 means refresh from the stored
    /// selection. Other values are signed gameProgress keys: positive for preference 0 and negative
    /// for preference 1.
    /// </summary>
    public void ModelSelectUpdate(int index = 100)
    {
        // Walks keys 4, 3, 2, 1 (or -4 to -1 for preference 1) and returns true as soon as one has
        // no wins. A true result locks the random slot.
        bool BasicsNotCleared()
        {
            bool notCleared = false;
            int progressIndex = GameManager.predatorGenderPreference == 0 ? 4 : -4;
            while (progressIndex != 0)
            {
                if (GameManager.instance.gameProgress[progressIndex].cleared == 0)
                {
                    notCleared = true;
                    break;
                }
                if (progressIndex > 0)
                    progressIndex--;
                else
                    progressIndex++;
            }
            return notCleared;
        }

        Sprite image = random_2;
        string summary = "";
        string modelName = "Two Random";
        Person person = null;

        // In prey mode, 88 falls back to the stored playerIndex. Person stays null, so the details
        // show random_2 and "Two Random".
        if (index == 88)
        {
            if (!preySelect)
                GameManager.predatorIndex = index;
            else
                index = GameManager.playerIndex;
        }
        else
        {
            if (index == 100)
            {
                if (!preySelect)
                {
                    // Example: a stored 88 with preference 1 first becomes 1, then -1. A stored 3
                    // with preference 0 stays 3. This keeps the predator's sign consistent with
                    // the gender preference.
                    index = GameManager.predatorIndex;
                    if (index >= 88)
                        index = 1;
                    if (GameManager.predatorGenderPreference == 0 && index <= 0)
                        index = 1;
                    else if (GameManager.predatorGenderPreference == 1 && index >= 0)
                        index = -1;
                    GameManager.predatorIndex = index;
                }
                else
                {
                    index = GameManager.playerIndex;
                }
            }
            else if (!preySelect)
            {
                GameManager.predatorIndex = index;
            }
            else
            {
                GameManager.playerIndex = index;
            }

            // The prefab at this key must exist and carry a Person component.
            person = GameManager.instance.gameProgress[index].prefab.GetComponent<Person>();
            image = person.image;
            summary = person.summary;
            modelName = person.name;
        }

        string title = "Predator Select";
        if (preySelect)
        {
            title = "Prey Select";
            // Prey mode never shows a summary.
            summary = "";
        }

        modelSelect.GetChild(0).GetComponent<TextMeshProUGUI>().text = title;

        Transform details = modelSelect.GetChild(1);
        // The details button toggles the summary, so it is disabled for prey and for the random
        // choice.
        details.GetComponent<Button>().enabled = !preySelect && index != 88;

        for (int i = 0; i < details.childCount; i++)
        {
            if (i == 0)
            {
                Image portrait = details.GetChild(0).GetChild(1).GetComponent<Image>();
                portrait.sprite = image;
                portrait.color = new Color(1f, 1f, 1f, 1f);
                TextMeshProUGUI summaryText = details.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
                summaryText.text = summary;
                // The summary is hidden on every refresh; SummaryToggle reveals it.
                summaryText.gameObject.SetActive(false);
            }
            else if (i == 1)
            {
                details.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text = modelName;
            }
            else if (i == 2)
            {
                // Progress rows are shown only for a concrete predator.
                bool showProgress = !preySelect && index < 88;
                details.GetChild(2).gameObject.SetActive(showProgress);
                if (!showProgress)
                    continue;

                string winsColor = "<color=red>";
                int wins = GameManager.instance.gameProgress[index].cleared;
                if (wins > 0)
                    winsColor = "<color=green>";
                details.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Wins: " + winsColor + wins.ToString() + "</color>";

                // The status is red "Incomplete" with no wins, yellow "Incomplete" with wins but
                // no hard clear, and green "Complete" when both are met.
                string status = INCOMPLETE;
                Color statusColor = Color.red;
                if (GameManager.instance.gameProgress[index].cleared > 0)
                {
                    statusColor = Color.yellow;
                    if (GameManager.instance.gameProgress[index].clearedHard)
                    {
                        status = COMPLETE;
                        statusColor = Color.green;
                    }
                }
                TextMeshProUGUI statusText = details.GetChild(2).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>();
                statusText.text = status;
                statusText.color = statusColor;

                string book = "Not Collected";
                Color bookColor = Color.red;
                if (GameManager.instance.gameProgress[index].escapedWithBook)
                {
                    book = "Collected";
                    bookColor = Color.green;
                }
                TextMeshProUGUI bookText = details.GetChild(2).GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>();
                bookText.text = book;
                bookText.color = bookColor;
            }
            else if (i == 3)
            {
                bool bookCollected = !preySelect && index < 88 && GameManager.instance.gameProgress[index].escapedWithBook;
                details.GetChild(3).gameObject.SetActive(bookCollected);
                // NightmareMode(true) inverts GameManager.hard, so here it turns hard mode off
                // when the selection has not collected the book.
                if (GameManager.hard && !bookCollected)
                    NightmareMode(true);
            }
        }

        string traits = "";
        if (index < 88 && person != null)
        {
            int capacity = person.body.capacity;
            // Default speed is the mean of walk and run speeds: base × (1 + runMultiplier) / 2.
            float speed = (person.speed.@base + person.speed.@base * person.speed.runMultiplier) / 2f;
            float loudness = person.body.moveSoundMultiplier;
            float sightLinger = person.body.sightLingerMultiplier;
            // Example: belly capacity 100 × multiplier 1.5 gives 150; with strength 2 that is 150
            // × 3 = 450, which is over 400 and so reads "difficult to escape".
            float escapeDifficulty = Mathf.RoundToInt(person.body.belly.capacity * person.body.predatorData.capacityBellyMultiplier) * (person.body.belly.strength + 1f);

            if (!preySelect)
            {
                // Example: capacity 200 × multiplier 1.6 = 320, which is over 312 and so reads
                // "high body volume".
                capacity = Mathf.RoundToInt(person.body.capacity * person.body.predatorData.capacityMultiplier);
                float baseSpeed = person.speed.@base + person.body.predatorData.speedAdd;
                float runMultiplier = person.speed.runMultiplier + person.body.predatorData.speedRunAdd;
                // Predator speed weights the run twice: (b + 2·b·r) / 3. With base 4 and run
                // multiplier 1.5 that is (4 + 12) / 3 ≈ 5.33, which reads "fast speed".
                speed = (baseSpeed + baseSpeed * runMultiplier * 2f) / 3f;

                if (capacity > 312)
                    traits += "high body volume, ";
                else if (capacity < 208)
                    traits += "low body volume, ";

                if (speed > 5.32f)
                    traits += "fast speed, ";
                else if (speed < 4.92f)
                    traits += "slow speed, ";

                if (loudness > 1.2f)
                    traits += "makes loud noises, ";
                else if (loudness < 0.8f)
                    traits += "does not make much noise, ";

                if (escapeDifficulty > 400f)
                    traits += "difficult to escape from when caught, ";
                else if (escapeDifficulty < 240f)
                    traits += "not too difficult to escape from when caught, ";

                if (sightLinger >= 1f)
                    traits += "good at chasing prey, ";
                else if (sightLinger <= 0.6f)
                    traits += "inexperienced in chasing prey, ";

                // This removes the trailing ", ". With no traits, only ". " remains.
                if (traits.Length >= 2)
                    traits = traits.Remove(traits.Length - 2, 2);
                traits += ". ";

                if (person.body.predatorData.description.Length > 0)
                    traits = traits + "<b>" + person.body.predatorData.description + "</b>";
            }
            else if (index == 0)
            {
                // The prey at key 0 always gets this fixed text.
                traits = "average.";
            }
            else
            {
                if (capacity > 116)
                    traits += "high body volume, ";
                else if (capacity < 84)
                    traits += "low body volume, ";

                // Both comparisons use 4.2, so only a speed of exactly 4.2 adds no speed trait.
                if (speed > 4.2f)
                    traits += "fast speed, ";
                else if (speed < 4.2f)
                    traits += "slow speed, ";

                if (loudness > 1.2f)
                    traits += "makes loud noises, ";
                else if (loudness < 0.8f)
                    traits += "does not make much noise, ";

                if (traits.Length >= 2)
                    traits = traits.Remove(traits.Length - 2, 2);
                traits += ". ";
            }
        }
        modelSelect.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>().text = traits;

        // unlockStep is shared across the prey loop's iterations; slot counts the predator buttons
        // filled so far.
        int unlockStep = 0;
        int slot = 0;
        Transform models = modelSelect.GetChild(3);
        for (int i = 0; i < models.childCount; i++)
        {
            Transform model = models.GetChild(i);
            // Every child starts hidden, so a skipped child stays hidden.
            model.gameObject.SetActive(false);

            if (!preySelect)
            {
                // Predator mode uses only children 0, 2, 4, 6 and 8, giving slots 1 to 5. Slots 1
                // to 4 map to keys ±1 to ±4, and slot 5 is the random choice 88.
                if (i % 2 != 0 || i > 8)
                    continue;

                slot++;
                int modelIndex = slot;
                if (slot == 5)
                    modelIndex = 88;
                else if (GameManager.predatorGenderPreference == 1)
                    modelIndex = -modelIndex;

                // A key with no prefab leaves its button hidden.
                if (slot != 5 && GameManager.instance.gameProgress[modelIndex].prefab == null)
                    continue;

                model.name = modelIndex.ToString();
                model.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                Image icon = model.GetChild(0).GetComponent<Image>();
                Button button = model.GetComponent<Button>();

                if (slot != 5)
                {
                    model.gameObject.SetActive(true);
                    icon.sprite = GameManager.instance.gameProgress[modelIndex].prefab.GetComponent<Person>().image;
                }
                else
                {
                    icon.sprite = random_2;
                }

                // The random slot is always visible, but it is blacked out and not clickable until
                // BasicsNotCleared returns false.
                if (slot == 5 && BasicsNotCleared())
                {
                    model.gameObject.SetActive(true);
                    icon.color = Color.black;
                    button.interactable = false;
                }
                else
                {
                    if (slot == 5)
                        model.gameObject.SetActive(true);
                    icon.color = Color.white;
                    button.interactable = true;
                }
            }
            else
            {
                int preyIndex = 0;
                // Child 10 always shows prey key 0. The other children scan unlockStep: step 0
                // gives key 1 if its book escape is done, and step 4 gives key 3 if it was cleared
                // hard. Trace with both unlocked: child 0 gets 1, child 1 gets 3, and child 2 runs
                // to step 9 and is skipped. Every later child is then skipped too.
                if (i != 10)
                {
                    if (unlockStep >= 8)
                        continue;

                    do
                    {
                        if (unlockStep == 0 && GameManager.instance.gameProgress[1].escapedWithBook)
                            preyIndex = 1;
                        else if (unlockStep == 4 && GameManager.instance.gameProgress[3].clearedHard)
                            preyIndex = 3;
                        unlockStep++;
                    } while (preyIndex == 0 && unlockStep <= 8);

                    if (unlockStep > 8)
                        continue;
                }

                model.gameObject.SetActive(true);
                model.localScale = Vector3.one;
                model.name = preyIndex.ToString();
                Image icon = model.GetChild(0).GetComponent<Image>();
                icon.sprite = GameManager.instance.gameProgress[preyIndex].prefab.GetComponent<Person>().image;
                icon.color = Color.white;
                model.GetComponent<Button>().interactable = true;
            }
        }

        // Child 5 holds the predator-only controls, which are hidden in prey mode.
        Transform predatorOnly = modelSelect.GetChild(5);
        predatorOnly.gameObject.SetActive(true);
        string confirmText;
        if (!preySelect)
        {
            confirmText = "Start";
        }
        else
        {
            confirmText = "Select";
            predatorOnly.gameObject.SetActive(false);
        }
        modelSelect.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>().text = confirmText;
    }

    /// <summary>
    /// Showing the summary dims the portrait to alpha 0.08 so the text over it stays readable.
    /// Hiding the summary restores full opacity. Prey mode ignores the toggle.
    /// </summary>
    public void SummaryToggle()
    {
        if (preySelect)
            return;

        GameObject summaryObject = modelSelect.GetChild(1).GetChild(0).GetChild(0).gameObject;
        Image portrait = summaryObject.transform.parent.GetChild(1).GetComponent<Image>();
        if (summaryObject.activeSelf)
        {
            summaryObject.SetActive(false);
            portrait.color = new Color(1f, 1f, 1f, 1f);
            return;
        }
        summaryObject.SetActive(true);
        portrait.color = new Color(1f, 1f, 1f, 0.08f);
    }

    public void NightmareMode(bool toggle)
    {
        if (toggle)
            GameManager.hard = !GameManager.hard;
        nightmare.GetChild(0).GetChild(0).gameObject.SetActive(GameManager.hard);
    }

    public void ButtonSelectSound(int soundIndex)
    {
        audioSource.clip = uiSound[soundIndex];
        audioSource.Play();
    }

    public void DeleteSave()
    {
        GameManager.instance.DeleteSave();
    }

    /// <summary>
    /// Choice 0 opens model select in predator mode, except in demo, where it loads straight away.
    /// Choice 1 confirms: in predator mode it loads the scene, and in prey mode it returns to
    /// settings.
    /// </summary>
    public void StartGame(int choice)
    {
        // Clicks during the cooldown are dropped before any state changes.
        if (clickBool)
            return;
        CooldownCoroutine();

        bool load = false;
        switch (choice)
        {
            case 0:
                if (!GameManager.instance.demo)
                {
                    preySelect = false;
                    modelSelect.gameObject.SetActive(true);
                    ModelSelectUpdate(100);
                }
                else
                {
                    load = true;
                }
                break;
            case 1:
                if (!preySelect)
                {
                    load = true;
                }
                else
                {
                    settings.gameObject.SetActive(true);
                    modelSelect.gameObject.SetActive(false);
                }
                break;
        }

        if (load)
            GameManager.instance.LoadSceneCoroutine(1, 0f, "Loading");
    }

    public void Exit()
    {
        // Saving happens only in a built player, and only when a save file already exists.
        if (!Application.isEditor && GameManager.instance.tigerForgeFileSave.FileExists())
            GameManager.instance.Save();
        Application.Quit();
    }
}
