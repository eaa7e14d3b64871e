/*
 * Checks a round from the menu through loading, play, pause and its end, along with the level
 * setup rules and the win bookkeeping. Most tests boot a scene, some with a prepared save folder,
 * drive it with menu clicks and waits, and read the results from Play.Level and Play.Manager. Two
 * tests skip the full flow: one calls the private item placement on a bare SceneData over many
 * seeds, the other calls PositionStoreFurthest directly. Items and Locked search or count the
 * current scene at each call.
 */
using System.Linq;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>Starting a round, pausing, the game clock, hard mode, random predators and the level author's view.</summary>
public class RoundTests
{
    private static Item[] Items(Item.ItemType type)
    {
        return Object.FindObjectsByType<Item>(FindObjectsSortMode.None).Where(i => i.itemtype == type).ToArray();
    }

    private static int Locked()
    {
        // Counts the roomsLocked entries whose locked flag is set.
        return Play.Level.roomsLocked.Count(room => room.Value.locked);
    }

    [Fact]
    public void Start_shows_loading_then_locks_rooms_places_the_items_spawns_everyone_and_shows_the_HUD()
    {
        Play.Boot(2);
        // StartGame 0 opens the selection and StartGame 1 starts the round after a 0.3 s wait.
        Play.Do("click UserInterfaceManager.StartGame 0", "wait 0.3", "click UserInterfaceManager.StartGame 1");
        Assert.True(GameManager.userInterfaceData.displayScreenText.transform.parent.gameObject.activeInHierarchy);
        Assert.Equal("Loading", GameManager.userInterfaceData.displayScreenText.text);
        // While loading, the second and third children of the game HUD stay hidden.
        Assert.False(GameManager.userInterfaceData.game.transform.GetChild(1).gameObject.activeSelf || GameManager.userInterfaceData.game.transform.GetChild(2).gameObject.activeSelf);
        Play.Do("wait 1");

        Assert.False(GameManager.userInterfaceData.displayScreenText.transform.parent.gameObject.activeInHierarchy);
        Assert.True(GameManager.userInterfaceData.game.gameObject.activeInHierarchy);
        // Of the 16 rooms, 4 start open and 12 locked, including both the entrance and the
        // principal's office.
        Assert.Equal(16 - 4, Locked());
        Assert.True(Play.Level.roomsLocked[Item.ItemIndex.Entrance].locked && Play.Level.roomsLocked[Item.ItemIndex.PrincipleOffice].locked);
        foreach (Item door in Items(Item.ItemType.Door))
        {
            // A door can be interacted with exactly when its room is locked.
            Assert.Equal(Play.Level.roomsLocked[door.itemIndex].locked, door.interactable);
        }
        Item[] keys = Items(Item.ItemType.Key);
        // 15 keys are placed: none opens the entrance, one lies in the principal's office, and no
        // key lies in the room it opens, apart from those indexed Null.
        Assert.Equal(15, keys.Length);
        Assert.DoesNotContain(keys, key => key.itemIndex == Item.ItemIndex.Entrance);
        Assert.Contains(keys, key => key.inroomIndex == Item.ItemIndex.PrincipleOffice);
        Assert.DoesNotContain(keys, key => key.inroomIndex == key.itemIndex && key.itemIndex != Item.ItemIndex.Null);
        Assert.Single(Items(Item.ItemType.Book));
        Assert.InRange(Items(Item.ItemType.Food).Length, 4, 8);
        Assert.InRange(Items(Item.ItemType.Paper).Length, 8, 23);
        // The kitchen's count is expected to be at least 1.
        Assert.True(Play.Level.roomsLocked[Item.ItemIndex.Kitchen].count >= 1);

        Person[] people = Object.FindObjectsByType<Person>(FindObjectsSortMode.None);
        // 16 people are spawned: one predator and 15 prey, the player among them.
        Assert.Equal(16, people.Length);
        Person chaser = Play.Level.predators.Single();
        Assert.True(chaser.PredatorApex);
        Assert.Equal(Person.PersonName.Bella, chaser.personName);
        // The chaser is expected within 2.4 units of z = 30.
        Assert.InRange(chaser.transform.position.z, 30f - 6f * 0.4f, 30f + 6f * 0.4f);
        Assert.True(Play.Player.player && Play.Player.prey);
        Assert.Equal(15, Play.Level.preys.Count);
        Play.NoErrors();
    }

    [Fact]
    public void Pause_stops_time_shows_the_tips_pages_round_and_returns_to_the_menu()
    {
        Play.Boot(3);
        Play.StartRound(1);
        Walk.Press("Menu");
        // Pausing stops time, shows the pause panel and cursor and opens the tips on the first
        // page.
        Assert.True(Play.Manager.pause);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameManager.userInterfaceData.gamePaused.activeSelf && Cursor.visible);
        Assert.Equal(GameManager.Tips.tip[0], GameManager.userInterfaceData.tipText.text);
        float gameTime = Play.Level.gameTime;
        Play.Do("wait 1");
        // With time stopped, the game clock must not advance during the wait.
        Assert.Equal(gameTime, Play.Level.gameTime);
        // One click per tip goes all the way round back to the first one.
        for (int i = 0; i < GameManager.Tips.tip.Length; i++)
        {
            Play.Do("click GameManager.TipsUpdate true");
        }
        Assert.Equal(GameManager.Tips.tip[0], GameManager.userInterfaceData.tipText.text);
        Play.Do("click GameManager.TipsUpdate true");
        // The page counter is read two levels above the tip text, in the first child of that
        // parent's second child.
        Assert.Equal("2 / 14", GameManager.userInterfaceData.tipText.transform.parent.parent.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>().text);

        Walk.Press("Menu");
        Assert.False(Play.Manager.pause);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameManager.userInterfaceData.gamePaused.activeSelf);
        Walk.Press("Menu");
        // Returning to the main menu loads build index 0, and time scale must be 1 again there
        // because the pause had set it to 0.
        Play.Do("click GameManager.MainMenuReturn", "wait 0.2");
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(1f, Time.timeScale);
        Play.NoErrors();
    }

    [Fact]
    public void Clock_stores_player_positions_hints_the_key_rings_three_bells_then_sends_the_chaser()
    {
        Play.Boot(4);
        Play.StartRound(1);
        // Upstairs, out of the chaser's sight.
        Walk.Upstairs();
        // Walks 30 units along z from the top of the stairs.
        Walk.To(Play.Player.transform.position + new Vector3(0f, 0f, 30f), 0f);
        int stored = Play.Level.positionsStored.Count;
        // A zero store timer makes the next tick store the player's position, expected within 0.5
        // units of where the player stands.
        Play.Level.timerPositionStore = 0f;
        Play.Do("wait 0.1");
        Assert.Equal(stored + 1, Play.Level.positionsStored.Count);
        Assert.True((Play.Level.positionsStored[^1] - Play.Player.transform.position).magnitude < 0.5f);

        // Setting the help timer to 180 is expected to show the key marker within 4.1 s.
        Play.Level.keyHelpTimer = 180f;
        Play.Do("wait 4.1");
        Assert.True(Play.Level.keyRenderer.activeSelf);
        // The hinted key is the one under the marker, matched on x and z to within 0.01; it must
        // open a locked room while lying in an unlocked one.
        Item hinted = Items(Item.ItemType.Key).Single(k => Mathf.Abs(k.transform.position.x - Play.Level.keyRenderer.transform.position.x) < 0.01f
            && Mathf.Abs(k.transform.position.z - Play.Level.keyRenderer.transform.position.z) < 0.01f);
        Assert.True(Play.Level.roomsLocked[hinted.itemIndex].locked && !Play.Level.roomsLocked[hinted.inroomIndex].locked);

        Host.TakeSounds();
        // Each bell k is forced by setting the clock 0.05 s before 480 × k seconds, so bells ring
        // at 480, 960 and 1440, and the chaser has no target before any of them.
        for (int bell = 1; bell <= 3; bell++)
        {
            Assert.Null(Play.Level.predators.Single().personData.person);
            Play.Level.gameTime = 480f * bell - 0.05f;
            Play.Do("wait 0.1");
            Assert.Contains(Host.TakeSounds(), s => s.Clip == "school bell");
        }
        // One second after the third bell the chaser is expected to target the player as prey.
        Play.Do("wait 1");
        Person chaser = Play.Level.predators.Single();
        Assert.Equal(Play.Player, chaser.personData.person);
        Assert.Equal(Person.PersonOther.Relation.Prey, chaser.personData.relation);
        Play.NoErrors();
    }

    [Fact]
    public void Hard_mode_fogs_fills_twelve_keeps_doors_shut_asks_two_more_doors_copies_one_apple_starves_the_chaser_and_hides_tips()
    {
        // The save marks a book for predator 1, yet hard mode is expected to place no book.
        Play.Boot(5, saveFolder: Play.Saved(("predator_1_book", true)));
        Play.Do("click UserInterfaceManager.StartGame 0", "click UserInterfaceManager.NightmareMode true", "wait 0.3", "click UserInterfaceManager.StartGame 1", "wait 1.5");
        Assert.True(GameManager.hard && RenderSettings.fog);
        Assert.Equal(12, Object.FindObjectsByType<Person>(FindObjectsSortMode.None).Length);
        // In hard mode all 16 rooms are locked, five doors are needed for the key, three plus two,
        // and only 2 food items are placed.
        Assert.Equal(16, Locked());
        Assert.Equal(3 + 2, Play.Level.doorsToUnlockForKey);
        Assert.Equal(2, Items(Item.ItemType.Food).Length);
        // The chaser's hunger timer starts between 0 and 8.
        Assert.InRange(Play.Level.predators.Single().body.belly.hungerTimer, 0f, 8f);
        Assert.Empty(Items(Item.ItemType.Book));
        Assert.Contains(Host.TakeSounds(), s => s.Clip == "nightmare ambience");
        Walk.Press("Menu");
        // The tip text is replaced by "..." in hard mode.
        Assert.Equal("...", GameManager.userInterfaceData.tipText.text);
        Play.NoErrors();
    }

    [Fact]
    public void Random_predators_unlock_with_four_wins_bring_two_cleared_chasers_no_named_students_and_credit_both()
    {
        // Each of predators 1 to 4 has one clear saved, which unlocks the random choice.
        Play.Boot(6, saveFolder: Play.Saved(("predator_1_cleared_amount", 1), ("predator_2_cleared_amount", 1), ("predator_3_cleared_amount", 1), ("predator_4_cleared_amount", 1)));
        Play.Do("click UserInterfaceManager.StartGame 0");
        // The random button is the ninth child of the fourth child of the model selection.
        Transform random = Object.FindAnyObjectByType<UserInterfaceManager>().modelSelect.GetChild(3).GetChild(8);
        Assert.True(random.gameObject.activeSelf && random.GetComponent<UnityEngine.UI.Button>().interactable);
        // Index 88 selects random, and is stored as predatorIndex.
        Play.Do("click UserInterfaceManager.ModelSelect 88", "wait 0.3", "click UserInterfaceManager.StartGame 1", "wait 1.5");
        Assert.Equal(88, GameManager.predatorIndex);
        // A random round brings two distinct predators, and every other person is the generic
        // Person.
        Assert.Equal(2, Play.Level.predators.Count);
        Assert.Equal(2, Play.Level.predators.Select(p => p.personName).Distinct().Count());
        Assert.All(Object.FindObjectsByType<Person>(FindObjectsSortMode.None), p => Assert.True(p.PredatorApex || p.personName == Person.PersonName.Person));

        // A predator's progress index is its personName value minus one.
        int[] kinds = Play.Level.predators.Select(p => (int)p.personName - 1).ToArray();
        // Marks the round as started and calls GameStatus(0, true) directly; after 4.5 s both
        // chasers are expected at 2 clears and the female random flag is set.
        Play.Manager.start = true;
        Play.Manager.GameStatus(0, true);
        Play.Do("wait 4.5");
        foreach (int kind in kinds)
        {
            Assert.Equal(2, Play.Manager.gameProgress[kind].cleared);
        }
        Assert.True(Play.Manager.random2Cleared_F);
        Play.NoErrors();
    }

    [Fact]
    public void Random_male_predators_credit_their_own_progress_and_the_male_random_clear()
    {
        // With gender preference 1 the progress is saved under the negative indices -1 to -4.
        Play.Boot(3, saveFolder: Play.Saved(("predator_gender_preference", 1),
            ("predator_-1_cleared_amount", 1), ("predator_-2_cleared_amount", 1), ("predator_-3_cleared_amount", 1), ("predator_-4_cleared_amount", 1)));
        Play.Do("click UserInterfaceManager.StartGame 0", "click UserInterfaceManager.ModelSelect 88", "wait 0.3", "click UserInterfaceManager.StartGame 1", "wait 1.5");
        Assert.All(Play.Level.predators, p => Assert.EndsWith("(M)(Clone)", p.name));
        // For male predators the progress index is 1 minus the personName value.
        int[] kinds = Play.Level.predators.Select(p => 1 - (int)p.personName).ToArray();
        Play.Manager.start = true;
        Play.Manager.GameStatus(0, true);
        Play.Do("wait 4.5");
        // Range(-4, 4) gives -4 to -1: the two chosen kinds rise from 1 to 2 clears and the others
        // stay at 1, while the positive indices stay at 0.
        Assert.All(Enumerable.Range(-4, 4), kind => Assert.Equal(kinds.Contains(kind) ? 2 : 1, Play.Manager.gameProgress[kind].cleared));
        Assert.All(Enumerable.Range(1, 4), kind => Assert.Equal(0, Play.Manager.gameProgress[kind].cleared));
        Assert.True(Play.Manager.random2Cleared_M && !Play.Manager.random2Cleared_F);
        Play.NoErrors();
    }

    [Fact]
    public void Gizmo_pass_draws_the_item_spots_and_toggles_the_patrol_path_renderers()
    {
        Play.Boot(7);
        Play.StartRound(1);
        Play.Level.gizmosShow = true;
        Play.Level.pathwayToggle = true;
        // The gizmo pass is expected to draw item spots as spheres of radius 0.5.
        var spheres = Host.DrawGizmos();
        Assert.NotEmpty(spheres);
        Assert.All(spheres, s => Assert.Equal(0.5f, s.radius));
        Assert.All(Object.FindObjectsByType<PatrolPath>(FindObjectsSortMode.None), p => Assert.True(p.GetComponent<Renderer>().enabled));
        // pathwayToggle is cleared after each pass and each set turns the path renderers the other
        // way, first on, then off.
        Assert.False(Play.Level.pathwayToggle);
        Play.Level.pathwayToggle = true;
        Host.DrawGizmos();
        Assert.All(Object.FindObjectsByType<PatrolPath>(FindObjectsSortMode.None), p => Assert.False(p.GetComponent<Renderer>().enabled));
        Play.NoErrors();
    }

    [Fact]
    public void Placement_sends_a_quarter_of_the_items_behind_locked_doors()
    {
        // Across ten seeds, the share of keys and apples placed inside locked rooms is expected to
        // fall between 0.1 and 0.32.
        int locked = 0, placed = 0;
        for (int seed = 1; seed <= 10; seed++)
        {
            Play.Boot(seed);
            Play.StartRound(1);
            // Keys and apples from the general draw: the office key and the kitchen apple are placed by rule.
            foreach (Item item in Object.FindObjectsByType<Item>(FindObjectsSortMode.None).Where(i => i.itemtype is Item.ItemType.Key or Item.ItemType.Food
                && i.inroomIndex != Item.ItemIndex.PrincipleOffice && i.inroomIndex != Item.ItemIndex.Kitchen))
            {
                placed++;
                locked += Play.Level.roomsLocked[item.inroomIndex].locked ? 1 : 0;
            }
        }
        Assert.InRange((float)locked / placed, 0.1f, 0.32f);
    }

    [Fact]
    public void Surplus_spots_are_dropped_from_anywhere_in_their_group_and_nowhere_else()
    {
        Play.Boot(1);
        // The placement method is private, so it is reached through reflection.
        System.Reflection.MethodInfo randomize = typeof(SceneData).GetMethod("RandomizeLocationsForItems", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        System.Collections.Generic.HashSet<string> dropped = new System.Collections.Generic.HashSet<string>();
        for (int seed = 1; seed <= 40; seed++)
        {
            Host.Seed(seed);
            GameObject level = new GameObject("Level");
            // The object is inactive before the component is added, so Unity does not run the
            // component's Awake, and only the reflected call acts.
            level.SetActive(false);
            SceneData data = level.AddComponent<SceneData>();
            // Three shared groups at their cap of 8, then one with a spot too many.
            data.itemLocations = Enumerable.Range(0, 4).Select(g =>
            {
                Transform group = new GameObject("Group " + g).transform;
                for (int i = 0; i < (g == 3 ? 9 : 8); i++)
                {
                    GameObject spot = new GameObject(g + "/" + i);
                    spot.transform.SetParent(group);
                    spot.transform.position = new Vector3(g * 10f, 0.3f, i * 2f);
                }
                // An item index of Null makes the group shared, not bound to one room.
                return new SceneData.ItemFloorsSorted { transform = group, itemIndex = Item.ItemIndex.Null };
            }).ToArray();
            Transform items = new GameObject("Items").transform;
            for (int i = 0; i < 4; i++)
            {
                new GameObject("Child " + i).transform.SetParent(items);
            }
            // The exit key sits under the second child of Items, and the office key is bound to
            // the principal's office, as the placement expects.
            Item exitKey = Play.Loose<Item>("Exit Key");
            exitKey.transform.SetParent(items.GetChild(1));
            Item officeKey = Play.Loose<Item>("Office Key");
            officeKey.itemIndex = Item.ItemIndex.PrincipleOffice;
            // keyExit and keys are private, so they are filled through Play.Set and Play.Get.
            Play.Set(data, "keyExit", exitKey);
            Play.Get<System.Collections.Generic.List<Item>>(data, "keys").Add(officeKey);

            randomize.Invoke(data, null);
            // A spot counts as gone when its name is no longer listed and no child of the fourth
            // Items child stands at its position.
            var left = Play.Get<System.Collections.Generic.List<SceneData.ItemFloorsSorted>>(data, "itemLocationsList").Select(l => l.transform.name);
            var papered = Enumerable.Range(0, items.GetChild(3).childCount).Select(i => items.GetChild(3).GetChild(i).position);
            string[] gone = data.itemLocations.SelectMany(g => Enumerable.Range(0, g.transform.childCount).Select(i => g.transform.GetChild(i)))
                .Where(spot => !left.Contains(spot.name) && !papered.Contains(spot.position)).Select(spot => spot.name).ToArray();
            // Exactly one spot is expected gone each time, and it comes from group 3, the one with
            // nine spots.
            Assert.StartsWith("3/", Assert.Single(gone));
            dropped.Add(gone[0]);
        }
        // Over 40 seeds both the first and the last spot of group 3 have been dropped, so the drop
        // is not fixed to one end of the group.
        Assert.Contains("3/0", dropped);
        Assert.Contains("3/8", dropped);
    }

    [Fact]
    public void Named_students_can_start_their_search_at_the_fourth_character()
    {
        string folder = Play.Saved(("predator_3_cleared_amount", 1), ("predator_4_cleared_amount", 1));
        // Rounds are started until the first named student is Ligeska, and Satie is then expected
        // among the prey as well.
        Play.StartRoundWhere(() => Play.Level.preys.First(p => !p.player && p.personName != Person.PersonName.Person).personName == Person.PersonName.Ligeska, saveFolder: folder);
        Assert.Contains(Play.Level.preys, p => p.personName == Person.PersonName.Satie);
    }

    [Fact]
    public void PositionStoreFurthest_gives_one_of_the_two_farthest_stored_positions()
    {
        Play.Boot(2);
        Play.StartRound(1);
        Vector3 from = Play.Level.predators.Single().transform.position;
        // The stored points lie 10, 30 and 5 units from the predator, so the two farthest are
        // second and farthest.
        Vector3 second = from + new Vector3(10f, 0f, 0f), farthest = from + new Vector3(0f, 0f, 30f), near = from + new Vector3(-5f, 0f, 0f);
        Play.Level.positionsStored.Clear();
        Play.Level.positionsStored.AddRange(new[] { second, farthest, near });
        Vector3[] picks = Enumerable.Range(0, 40).Select(_ => Play.Level.PositionStoreFurthest(Play.Level.predators.Single())).ToArray();
        // Forty picks must cover exactly those two, compared as sets by sorting on z, where they
        // differ.
        Assert.Equal(new[] { second, farthest }.OrderBy(p => p.z), picks.Distinct().OrderBy(p => p.z));
    }

    [Fact]
    public void A_student_in_the_exit_does_not_keep_the_player_beside_it_from_escaping()
    {
        Play.Boot(3);
        Play.StartRound(1);
        // The entrance is unlocked by hand, and the student stands exactly on the exit while the
        // player is 1.5 units beside it.
        Play.Level.roomsLocked[Item.ItemIndex.Entrance].locked = false;
        Person student = Play.Level.preys.First(p => !p.player);
        Vector3 exit = Play.Level.finish[0].position;
        student.transform.position = new Vector3(exit.x, 0f, exit.z);
        Play.Player.transform.position = new Vector3(exit.x + 1.5f, 0f, exit.z);
        Play.Do("wait 0.05");
        // Within 0.05 s the escape text is expected even with the student in the way.
        Assert.Equal("You Have Escaped", GameManager.userInterfaceData.displayScreenText.text);
        Play.NoErrors();
    }
}
