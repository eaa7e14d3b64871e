/*
 * Exercises the main menu end to end. Each test writes a save file with Play.Saved, boots the game
 * over that folder with Play.Boot, and drives the menu with typed "click" and "wait" commands
 * through Play.Do. It then checks the static GameManager fields, the saved file and the active
 * state of controls found by child index under the menu. Menu and Settings are looked up fresh on
 * each use, so they only work after a Boot has loaded the menu scene. Tests share static
 * GameManager state and run one at a time because of the assembly attribute in Play.cs.
 */
using System.IO;
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Boot and saved progress, settings, character select and the demo build.</summary>
public class MenuTests
{
    /// <summary>
    /// Every settings control below is reached by its child index here (0 quality checkmarks, 1
    /// gender, 2 predator students, 3 demo-locked button, 4 any-gender, 5 delete save), so
    /// reordering that hierarchy breaks these tests.
    /// </summary>
    private static Transform Settings { get { return Menu.transform.GetChild(0).GetChild(1); } }
    /// <summary>
    /// Searched on every access, so it always returns the manager of the currently loaded scene.
    /// </summary>
    private static UserInterfaceManager Menu { get { return Object.FindAnyObjectByType<UserInterfaceManager>(); } }

    private static string Text(Transform text)
    {
        // Throws if the transform carries no TextMeshProUGUI.
        return text.GetComponent<TextMeshProUGUI>().text;
    }

    [Fact]
    public void Boot_loads_the_save_keeps_one_manager_saves_on_the_way_back_and_on_Exit_and_Delete_Save_restores_defaults()
    {
        // Quality is saved as 0, which differs from the value 2 that DeleteSave restores at 44, so
        // a load that ignored the file would show up here.
        string folder = Play.Saved(("quality", 0), ("predator_1_cleared_amount", 2), ("player_uniform", 1));
        Play.Boot(saveFolder: folder);
        Assert.Equal(0, GameManager.quality);
        Assert.Equal(1, GameManager.playerUniform);
        // The save has no sensitivity key, so 60 is the value boot sets without one.
        Assert.Equal(60, GameManager.sensitivityLook);
        // The key predator_1_cleared_amount lands in gameProgress under predator index 1.
        Assert.Equal(2, Play.Manager.gameProgress[1].cleared);
        // The delete-save button is enabled while a save exists and is disabled again at 46 once
        // it is gone.
        Assert.True(Settings.GetChild(5).GetComponent<Button>().interactable);

        Play.StartRound(1);
        // The half-second wait lets the menu scene finish loading before its build index and
        // manager count are read.
        Play.Do("click GameManager.MainMenuReturn", "wait 0.5");
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Single(Object.FindObjectsByType<GameManager>(FindObjectsSortMode.None));
        // Quality 1 only reaches the second boot at 40 if Exit wrote the save before quitting.
        Play.Do("click UserInterfaceManager.Quality 1", "click UserInterfaceManager.Exit");
        Assert.True(Host.QuitRequested);

        Play.Boot(saveFolder: folder);
        Assert.Equal(1, GameManager.quality);
        Assert.Equal(2, Play.Manager.gameProgress[1].cleared);
        Play.Do("click UserInterfaceManager.DeleteSave", "wait 0.1");
        Assert.False(File.Exists(Path.Combine(folder, "game_data.dat")));
        Assert.Equal(2, GameManager.quality);
        Assert.Equal(0, Play.Manager.gameProgress[1].cleared);
        Assert.False(Settings.GetChild(5).GetComponent<Button>().interactable);
        // After a reset, only the checkmark of quality level 2 is on.
        Assert.True(Settings.GetChild(0).GetChild(2).GetChild(0).gameObject.activeSelf);
        Play.NoErrors();
    }

    [Fact]
    public void Settings_set_the_frame_rate_student_predators_sensitivity_and_play_button_sounds()
    {
        Play.Boot();
        // Each quality level maps to a frame rate: 0 to 30, 1 to 60 and 2 to 120.
        foreach ((int level, int frameRate) in new[] { (0, 30), (1, 60), (2, 120) })
        {
            Play.Do("click UserInterfaceManager.Quality " + level);
            Assert.Equal(frameRate, Application.targetFrameRate);
            Assert.Equal(level, GameManager.quality);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(i == level, Settings.GetChild(0).GetChild(i).GetChild(0).gameObject.activeSelf);
            }
        }
        Play.Do("click UserInterfaceManager.PredatorStudents true");
        Assert.False(GameManager.predatorStudents);
        Assert.False(Settings.GetChild(2).GetChild(0).GetChild(0).gameObject.activeSelf);
        Play.Do("click UserInterfaceManager.PredatorStudents false");
        Assert.False(GameManager.predatorStudents);
        // The slider value is stored times 20, so 3.5 becomes 70.
        Play.Do("click GameManager.SensitivityAdjust 3.5");
        Assert.Equal(70, GameManager.sensitivityLook);
        // This drains earlier sounds so that Single sees only the sound from the next click.
        Host.TakeSounds();
        Play.Do("click UserInterfaceManager.ButtonSelectSound 1");
        PlayedSound sound = Host.TakeSounds().Single();
        Assert.Equal(("button back", "Menu"), (sound.Clip, sound.Source));
    }

    [Fact]
    public void Character_select_shows_the_pick_its_traits_and_progress_unlocks_random_and_prey_and_starts_in_nightmare()
    {
        // The book is collected for predators 3 and 1, but only predator 3 has a win.
        Play.Boot(saveFolder: Play.Saved(("predator_3_book", true), ("predator_3_cleared_amount", 1), ("predator_1_book", true)));
        Play.Do("click UserInterfaceManager.StartGame 0");
        Transform select = Menu.modelSelect, details = select.GetChild(1);
        Assert.True(select.gameObject.activeSelf);
        Assert.Equal("Predator Select", Text(select.GetChild(0)));
        Assert.Equal("Bella", Text(details.GetChild(1).GetChild(0)));

        Play.Do("click UserInterfaceManager.ModelSelect 3");
        Assert.Equal(3, GameManager.predatorIndex);
        Assert.Equal("Satie", Text(details.GetChild(1).GetChild(0)));
        // The win count is wrapped in rich-text colour tags.
        Assert.Equal("Wins: <color=green>1</color>", Text(details.GetChild(2).GetChild(0)));
        // Yellow marks predator 3's collected book.
        Assert.Equal(Color.yellow, details.GetChild(2).GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().color);
        Assert.Equal("Collected", Text(details.GetChild(2).GetChild(2).GetChild(0)));
        Assert.Equal("high body volume, makes loud noises, difficult to escape from when caught. ", Text(select.GetChild(2).GetChild(1)));
        Transform summary = details.GetChild(0).GetChild(0);
        Assert.False(summary.gameObject.activeSelf);
        Play.Do("click UserInterfaceManager.SummaryToggle");
        Assert.True(summary.gameObject.activeSelf);
        // The tint alpha is compared to three decimals.
        Assert.Equal(0.08f, details.GetChild(0).GetChild(1).GetComponent<Image>().color.a, 3);
        Assert.StartsWith("Satie is big", Text(summary));

        // The random pick is the ninth entry in the list and its name is "88". It stays locked
        // while only one predator has a win, so clicking it at 105 leaves index 3 in place.
        Transform random = select.GetChild(3).GetChild(8);
        Assert.Equal("88", random.name);
        Assert.False(random.GetComponent<Button>().interactable);
        Play.Do("click UserInterfaceManager.ModelSelect 88");
        Assert.Equal(3, GameManager.predatorIndex);

        // After switching to prey and refreshing, only the entries named "1" and "0" are active,
        // in that order.
        Play.Do("click UserInterfaceManager.ModelSelectType true", "click UserInterfaceManager.ModelSelectUpdate 100");
        Assert.Equal("Prey Select", Text(select.GetChild(0)));
        Assert.Equal(new[] { "1", "0" }, Enumerable.Range(0, 11).Select(i => select.GetChild(3).GetChild(i)).Where(m => m.gameObject.activeSelf).Select(m => m.name));
        Play.Do("click UserInterfaceManager.ModelSelect 1");
        Assert.Equal(1, GameManager.playerIndex);

        Play.Do("click UserInterfaceManager.ModelSelectType false", "click UserInterfaceManager.ModelSelectUpdate 100", "click UserInterfaceManager.ModelSelect 3");
        // The nightmare row appears for predator 3 because its book was collected.
        Assert.True(details.GetChild(3).gameObject.activeSelf);
        Play.Do("click UserInterfaceManager.NightmareMode true");
        Assert.True(GameManager.hard);
        // Waiting 0.3 before StartGame 1 matches the order used by Play.StartRound.
        Play.Do("wait 0.3", "click UserInterfaceManager.StartGame 1", "wait 0.5");
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        // Fog is on in the level when the round starts in nightmare mode.
        Assert.True(RenderSettings.fog);
        Assert.Equal(Person.PersonName.Satie, Play.Level.predators.Single().personName);
        // The prey pick from 111 carries into the round as the player.
        Assert.Equal(Person.PersonName.Bella, Play.Player.personName);
        Play.NoErrors();
    }

    [Fact]
    public void Demo_starts_the_level_at_once_and_keeps_the_locked_settings_button_off()
    {
        Play.Boot(demo: true);
        // In the demo build, settings control 3 stays disabled.
        Assert.False(Settings.GetChild(3).GetComponent<Button>().interactable);
        Play.Do("click UserInterfaceManager.StartGame 0");
        // In the demo, StartGame 0 skips the select screen and goes straight to loading the level.
        Assert.False(Menu.modelSelect.gameObject.activeSelf);
        Play.Do("wait 0.5");
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.NotNull(Play.Player);
        Play.NoErrors();
    }

    [Fact]
    public void Gender_settings_set_their_values_and_checkmarks_and_come_back_from_the_save()
    {
        string folder = Play.Saved(("quality", 2));
        Play.Boot(saveFolder: folder);
        Transform gender = Settings.GetChild(1), anyGender = Settings.GetChild(4).GetChild(0).GetChild(0);
        // With no gender key saved, checkmark 0 is on and the any-gender mark is off.
        Assert.True(gender.GetChild(0).GetChild(0).gameObject.activeSelf && !gender.GetChild(1).GetChild(0).gameObject.activeSelf);
        Assert.False(anyGender.gameObject.activeSelf);
        // Toggling the lock on and then off leaves predatorStudentGenderLock false, and the
        // any-gender checkmark follows it at 151.
        Play.Do("click UserInterfaceManager.PredatorPreference 1", "click UserInterfaceManager.PredatorPreyPreference true", "click UserInterfaceManager.PredatorPreyPreference false");
        Assert.Equal(1, GameManager.predatorGenderPreference);
        Assert.False(GameManager.predatorStudentGenderLock);
        Assert.True(!gender.GetChild(0).GetChild(0).gameObject.activeSelf && gender.GetChild(1).GetChild(0).gameObject.activeSelf);
        Assert.True(anyGender.gameObject.activeSelf);
        // Exit saves the settings, which the reboot at 154 reads back.
        Play.Do("click UserInterfaceManager.Exit");

        Play.Boot(saveFolder: folder);
        Assert.Equal(1, GameManager.predatorGenderPreference);
        Assert.False(GameManager.predatorStudentGenderLock);
        Assert.True(Settings.GetChild(1).GetChild(1).GetChild(0).gameObject.activeSelf && Settings.GetChild(4).GetChild(0).GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void Male_predators_use_the_counterparts_progress_keys_and_start_one_of_them()
    {
        // With gender preference 1, progress is stored under negative predator indices.
        string folder = Play.Saved(("predator_gender_preference", 1), ("predator_-2_cleared_amount", 3));
        Play.Boot(2, saveFolder: folder);
        Assert.Equal(3, Play.Manager.gameProgress[-2].cleared);
        Play.Do("click UserInterfaceManager.StartGame 0");
        // Reading the even child slots gives the male list -1 to -4, then the random entry 88.
        Assert.Equal(new[] { "-1", "-2", "-3", "-4", "88" }, Enumerable.Range(0, 9).Where(i => i % 2 == 0).Select(i => Menu.modelSelect.GetChild(3).GetChild(i).name));
        Play.Do("click UserInterfaceManager.ModelSelect -2", "wait 0.3", "click UserInterfaceManager.StartGame 1", "wait 1.5");
        // The predator in the level is an instance of the male prefab for index -2.
        Assert.Equal("Tulpy (M)(Clone)", Play.Level.predators.Single().name);
        Play.Do("click GameManager.MainMenuReturn", "wait 0.5");
        // After the return, the file still holds 3 under the negative key.
        EasyFileSaveCheck(folder, "predator_-2_cleared_amount", 3);
        Play.NoErrors();
    }

    /// <summary>
    /// Reads one int back from the save in a folder.
    /// </summary>
    private static void EasyFileSaveCheck(string folder, string key, int value)
    {
        // EasyFileSave finds its file through Host.SaveFolder, so the folder must be set before
        // the save object is built.
        Host.SaveFolder = folder;
        TigerForge.EasyFileSave save = new TigerForge.EasyFileSave("game_data");
        Assert.True(save.Load());
        // A default of -100 makes a missing key fail the check.
        Assert.Equal(value, save.GetInt(key, -100));
    }

    [Fact]
    public void Sensitivity_comes_back_to_the_slider_as_stored_over_20_on_load_and_on_pause()
    {
        Play.Boot(3, saveFolder: Play.Saved(("sensitivity", 70)));
        // A stored 70 shows on the slider as 70 / 20 = 3.5.
        Assert.Equal(3.5f, GameManager.userInterfaceData.lookSensitivity.value);
        Play.StartRound(1);
        Play.Do("click GameManager.SensitivityAdjust 4");
        // Opening the pause menu copies the current sensitivity back onto the slider.
        Walk.Press("Menu");
        Assert.Equal(4f, GameManager.userInterfaceData.lookSensitivity.value);
        Play.Do("click GameManager.SensitivityAdjust 3.55");
        // The first press closes the pause menu and the second reopens it, so the slider is
        // refreshed again.
        Walk.Press("Menu");
        Walk.Press("Menu");
        Assert.Equal(3.55f, GameManager.userInterfaceData.lookSensitivity.value, 5);
        // A slider value of 3.55 is stored as 3.55 × 20 = 71.
        Assert.Equal(71, GameManager.sensitivityLook);
    }

    [Fact]
    public void Select_keeps_nightmare_on_where_the_book_was_collected_and_stores_the_predator_it_shows()
    {
        // All four predators have a win, which unlocks random, but only predator 3 has its book.
        Play.Boot(4, saveFolder: Play.Saved(("predator_3_book", true), ("predator_1_cleared_amount", 1), ("predator_2_cleared_amount", 1),
            ("predator_3_cleared_amount", 1), ("predator_4_cleared_amount", 1)));
        // Selecting 3 again after turning nightmare on keeps hard set.
        Play.Do("click UserInterfaceManager.StartGame 0", "click UserInterfaceManager.ModelSelect 3", "click UserInterfaceManager.NightmareMode true", "click UserInterfaceManager.ModelSelect 3");
        Assert.True(GameManager.hard);
        // Predator 2 has no book, so selecting it clears hard.
        Play.Do("click UserInterfaceManager.ModelSelect 2");
        Assert.False(GameManager.hard);

        Play.Do("click UserInterfaceManager.ModelSelect 88");
        Assert.Equal(88, GameManager.predatorIndex);
        Play.Do("wait 0.3", "click UserInterfaceManager.StartGame 0");
        // After the random pick, reopening the select screen shows Bella and stores index 1.
        Assert.Equal("Bella", Text(Menu.modelSelect.GetChild(1).GetChild(1).GetChild(0)));
        Assert.Equal(1, GameManager.predatorIndex);
        Play.Do("click UserInterfaceManager.PredatorPreference 1", "wait 0.3", "click UserInterfaceManager.StartGame 0");
        // Switching to gender preference 1 makes the select screen store index -1.
        Assert.Equal(-1, GameManager.predatorIndex);
        Play.Do("click UserInterfaceManager.PredatorPreference 0", "wait 0.3", "click UserInterfaceManager.StartGame 0", "wait 0.3", "click UserInterfaceManager.StartGame 1", "wait 1.5");
        // Switching back to preference 0 returns to Bella, who starts the round.
        Assert.Equal(Person.PersonName.Bella, Play.Level.predators.Single().personName);
        Play.NoErrors();
    }
}
