/*
 * Drives seeded rounds of the game through the Play, Host and Walk helpers and checks hearing and
 * sight, the predators' and students' behaviour, swallowing, digestion, struggling, game over and
 * escape. Each test boots with Play.Boot, starts a round, and places people by writing their
 * transforms directly. It then moves time with Play.Do command strings or with Until, which fails
 * the test when its condition is still false at the time limit. It asserts on fields read with
 * Play.Get, on sounds returned by Host.TakeSounds, and on the HUD and the active scene index.
 * Every test ends with Play.NoErrors.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

/// <summary>Sound and hearing, the predators' and students' behaviour, eating, being caught, game over and escape.</summary>
public class HuntTests
{
    /// <summary>
    /// First throws when the level has no predators, so every test that uses Chaser needs at least
    /// one.
    /// </summary>
    private static Person Chaser { get { return Play.Level.predators.First(); } }

    private static Person Student(int index)
    {
        // The index counts only preys that are not the player, so Student(0) is the first
        // non-player prey; ElementAt throws when there are fewer.
        return Play.Level.preys.Where(p => !p.player).ElementAt(index);
    }

    /// <summary>Steps frames until the condition holds, at most this long.</summary>
    private static void Until(System.Func<bool> condition, float seconds, float step = 1f)
    {
        // The condition is checked before each step, so one that already holds runs no frames.
        // Example with seconds 5 and step 1: the checks at waited 0 to 4 pass and run Host.Run(1)
        // five times. At waited 5, if the condition is still false, Assert.True(5 < 5) fails.
        for (float waited = 0f; !condition(); waited += step)
        {
            Assert.True(waited < seconds, "waited " + seconds + " s");
            Host.Run(step);
        }
    }

    /// <summary>Puts the player, or another, this far in front of a person.</summary>
    private static void Before(Person person, float distance, Person other = null)
    {
        // Forward is flattened to the horizontal plane before normalizing, so a head tilted up or
        // down still puts the other person level with this one and at the full distance.
        Vector3 ahead = new Vector3(person.body.headTransform.forward.x, 0f, person.body.headTransform.forward.z).normalized;
        (other ?? Play.Player).transform.position = person.transform.position + ahead * distance;
    }

    /// <summary>Starts a round and steps in front of the chaser until it has swallowed the player.</summary>
    private static Person.Body.Belly Swallowed(int seed, System.Action meanwhile = null)
    {
        // Seeds 1 and 3 are used by the callers below.
        Play.Boot(seed);
        Play.StartRound(1);
        Before(Chaser, 5f);
        // This runs after the player is placed but before any frame is stepped, so witnesses set
        // up here are in place while the swallow happens.
        meanwhile?.Invoke();
        // The player has to be caught within 5 s of standing 5 m in front of the chaser.
        Until(() => Play.Player.state == Person.State.Trapped, 5f);
        return Chaser.body.belly;
    }

    private static List<PlayedSound> Steps(string commands)
    {
        // This first call's result is dropped, so the list taken after the commands is checked
        // only for the steps that follow.
        Host.TakeSounds();
        // Movement is stopped and 0.3 s more is stepped, so the last footsteps of the gait fall
        // inside the taken list.
        Play.Do(commands, "wait 1", "axis MoveZ 0", "wait 0.3");
        // Only sounds from the player's first audio source whose clip names start with "footstep"
        // are kept.
        List<PlayedSound> steps = Host.TakeSounds().Where(s => s.From == Play.Player.audioSource[0] && s.Clip.StartsWith("footstep")).ToList();
        // NotEmpty ensures that the Assert.All checks on the result test at least one step.
        Assert.NotEmpty(steps);
        return steps;
    }

    [Fact]
    public void Sound_is_cut_by_walls_and_floors_footsteps_follow_the_gait_and_the_chaser_walks_to_what_it_hears()
    {
        Play.Boot(3);
        Play.StartRound(1);
        Person open = Student(0), walled = Student(1), below = Student(2);
        // The open student stands 6 m straight ahead in z, the walled one 8 m west and 2 m south,
        // and the one below 4 m ahead at basement height.
        Play.Player.transform.position = new Vector3(-1f, 0f, -18f);
        walled.transform.position = new Vector3(-9f, 0f, -20f);
        below.transform.position = new Vector3(-1f, Scenes.Height(Scenes.Basement), -14f);
        open.transform.position = Play.Player.transform.position + new Vector3(0f, 0f, 6f);
        Play.Do("wait 0.05");
        Host.TakeSounds();
        foreach (Person student in new[] { open, walled, below })
        {
            // NewEventMove(0) makes each student play the sound that is measured, and Heard takes
            // each student's last sound from its first source.
            student.NewEventMove(0);
        }
        List<PlayedSound> heard = Host.TakeSounds();
        PlayedSound Heard(Person student) => heard.Last(s => s.From == student.audioSource[0]);
        // Worked ranges: open 16, one wall 16 × 0.75 = 12, and floor plus wall 16 × 0.75 × 0.75 =
        // 9 at volume 0.001 × 0.75 = 0.00075.
        Assert.Equal(16f, Heard(open).MaxDistance);
        Assert.Equal(16f * 0.75f, Heard(walled).MaxDistance);
        Assert.Equal((0.001f * 0.75f, 16f * 0.75f * 0.75f), (Heard(below).Volume, Heard(below).MaxDistance));

        // Gaits checked in turn: walking gives volume 0.002 and range 16, running 0.008 and 32
        // (four times the volume, twice the range), and crouching 0.0005 and 4.
        Assert.All(Steps("axis MoveZ 1"), s => Assert.Equal((0.002f, 16f), (s.Volume, s.MaxDistance)));
        // Run is pressed while already moving, so Steps only needs "wait 0" for the running steps.
        Play.Do("axis MoveZ 1", "wait 0.1");
        Walk.Press("Run");
        Assert.All(Steps("wait 0"), s => Assert.Equal((0.008f, 32f), (s.Volume, s.MaxDistance)));
        Walk.Press("Crouch");
        Assert.All(Steps("axis MoveZ 1"), s => Assert.Equal((0.0005f, 4f), (s.Volume, s.MaxDistance)));
        Walk.Press("Crouch");

        // Upstairs out of the way, and back down before the chaser stops resisting alerts.
        Walk.Upstairs();
        // While upstairs the test waits up to 90 s for alertResistTimer to fall to 8 or below. The
        // second wait allows only 8 s for it to reach 0, so the return trip must fit in that time.
        Until(() => Play.Get<float>(Chaser, "alertResistTimer") <= 8f, 90f);
        Walk.Downstairs();
        Until(() => Play.Get<float>(Chaser, "alertResistTimer") <= 0f, 8f);
        // The player starts 6 m to the chaser's right and faces the way it faces. Walking backward
        // for 0.7 s then makes footsteps from the side rather than in front.
        Vector3 beside = Chaser.transform.position + Chaser.transform.right * 6f;
        Play.Player.transform.position = beside;
        Play.Player.transform.rotation = Chaser.transform.rotation;
        Play.Do("axis MoveZ -1", "wait 0.7", "axis MoveZ 0");
        // Patrol rather than Chase, with the player noted as the person, shows the chaser reacts
        // to the sound and not to sight.
        Assert.Equal(Person.State.Patrol, Chaser.state);
        Assert.Equal(Play.Player, Chaser.personData.person);
        Vector3 target = Chaser.GetComponent<NavMeshAgent>().destination;
        // The destination must lie within 2 m of where the steps began.
        Assert.True((target - beside).magnitude < 2f);
        float away = (Chaser.transform.position - target).magnitude;
        Play.Do("wait 1");
        // One more second must bring the chaser more than 1 m closer to that destination.
        Assert.True((Chaser.transform.position - target).magnitude < away - 1f);
        Play.NoErrors();
    }

    [Fact]
    public void AI_idles_then_patrols_linked_paths_students_wander_stored_spots_sight_starts_a_chase_and_a_lost_prey_is_searched_for()
    {
        Play.Boot(3);
        Play.StartRound(1);
        Person chaser = Chaser;
        Assert.Equal(Person.State.Idle, chaser.state);
        // The player stands 6 m directly behind the chaser; after 1.5 s no person is noted, so
        // someone behind is not seen.
        Play.Player.transform.position = chaser.transform.position - chaser.transform.forward * 6f;
        Play.Do("wait 1.5");
        Assert.Null(chaser.personData.person);
        Before(chaser, 6f);
        // Moved 6 m in front instead, the player must start a chase within 0.9 s.
        Play.Do("wait 0.9");
        Assert.Equal(Person.State.Chase, chaser.state);
        Assert.Equal(Play.Player, chaser.personData.person);

        // A spot in a side room behind its wall, far enough that the chaser coming straight at it
        // does not pass the wall before the sight it has left runs out.
        Vector3 hidden = Enumerable.Range(0, 20).Select(i => new Vector3((i % 2) * 18f - 9f, 0f, (i / 4) * 20f - 40f + (i / 2 % 2) * 6f - 3f))
            .Where(spot => (spot - chaser.transform.position).magnitude < 30f && Physics.Raycast(chaser.HeadPosition, spot + Vector3.up * 1.4f - chaser.HeadPosition, 60f, 1))
            .OrderBy(spot => (spot - chaser.transform.position).magnitude).Last();
        Play.Player.transform.position = hidden;
        Play.Do("wait 1.5");
        Assert.Equal(hidden, Play.Get<Vector3>(chaser, "positionTargetLast"));
        // Precision 1 compares the x values rounded to one decimal place.
        Assert.Equal(hidden.x, chaser.GetComponent<NavMeshAgent>().destination.x, 1);
        // Gone behind the flight up at the south end, where its steps hide the player from the hall.
        Play.Player.transform.position = Scenes.FlightUp.lower + new Vector3(6f, 0f, -3.5f);
        // Losing the player must clear the noted person within 20 s. By then the chaser stands
        // within 1 m of the last seen spot, and positionTargetLast is reset to zero.
        Until(() => chaser.personData.person == null, 20f);
        Assert.True((chaser.transform.position - hidden).magnitude < 1f);
        Assert.Equal(Vector3.zero, Play.Get<Vector3>(chaser, "positionTargetLast"));

        Until(() => chaser.state == Person.State.Patrol, 60f);
        Play.Do("wait 1");
        List<PatrolPath> route = chaser.patrolPathsDestination;
        // The route holds at least two paths, and the second is among those linked from the first.
        Assert.True(route.Count >= 2);
        Assert.Contains(route[1], route[0].pathsLinked);
        Vector3 goal = chaser.GetComponent<NavMeshAgent>().destination, area = route[0].transform.position;
        // The goal must lie inside the first path's box: half its localScale.x in x and half its
        // localScale.y in z, plus 0.01 of slack.
        Assert.InRange(Mathf.Abs(goal.x - area.x), 0f, route[0].transform.localScale.x / 2f + 0.01f);
        Assert.InRange(Mathf.Abs(goal.z - area.z), 0f, route[0].transform.localScale.y / 2f + 0.01f);
        Person wanderer = Play.Level.preys.First(p => !p.player && p.state == Person.State.Patrol);
        // Contains compares exactly, so the wanderer's destination must be one of the stored
        // positions itself.
        Assert.Contains(wanderer.GetComponent<NavMeshAgent>().destination, Play.Level.positionsStored);

        // Seen upstairs from the foot of the flight, the player is followed up it and caught there.
        Play.NoErrors();
        // A fresh boot on the same seed resets the round for the stair chase.
        Play.Boot(3);
        Play.StartRound(1);
        Walk.Upstairs();
        // Euler yaw 90 points the chaser along +x from the foot of the flight.
        Chaser.transform.SetPositionAndRotation(Scenes.FlightUp.lower, Quaternion.Euler(0f, 90f, 0f));
        // With a step of 0.25 s and a limit of 15 s, at most 60 steps are run.
        Until(() => Play.Player.state == Person.State.Trapped, 15f, 0.25f);
        // Being caught at upstairs height, to 2 decimals, shows the chaser followed up the flight.
        Assert.Equal(Scenes.Height(Scenes.Upstairs), Chaser.transform.position.y, 2);

        // A hungry named student sees a plain student before her, chases and swallows that one.
        Play.NoErrors();
        // The test relies on this save giving a prey whose personName is not Person; First below
        // throws otherwise.
        Play.Boot(3, saveFolder: Play.Saved(("predator_2_cleared_amount", 1), ("predator_3_cleared_amount", 1), ("predator_4_cleared_amount", 1)));
        Play.StartRound(1);
        Person eater = Play.Level.preys.First(p => p.personName != Person.PersonName.Person);
        Person meal = Play.Level.preys.First(p => !p.player && p.personName == Person.PersonName.Person);
        // hungerTimer is set to 0.01, and 0.1 s is stepped before the meal is placed, so the eater
        // is hungry when the meal appears.
        eater.body.belly.hungerTimer = 0.01f;
        Play.Do("wait 0.1");
        Before(eater, 4f, meal);
        // A step of 0.5 s with a limit of 15 s allows at most 30 steps.
        Until(() => eater.body.belly.contains.Contains(meal.gameObject), 15f, 0.5f);
        Assert.Equal(Person.State.Trapped, meal.state);
        Play.NoErrors();
    }

    [Fact]
    public void Ligeska_influences_a_student_who_then_points_the_player_out_even_when_she_is_full()
    {
        Play.Boot(3);
        // Round 4's first predator must be Ligeska.
        Play.StartRound(4);
        Person ligeska = Chaser, student = Student(0);
        Assert.Equal(Person.PersonName.Ligeska, ligeska.personName);
        // Stepping one frame at a time stops the wait within a frame of effectTimer dropping below
        // 0.2. The student is then placed 5 m ahead of her.
        Until(() => Play.Get<float>(ligeska, "effectTimer") < 0.2f, 25f, Host.FrameLength);
        student.transform.position = ligeska.transform.position + ligeska.transform.forward * 5f;
        Until(() => student.personData.relation == Person.PersonOther.Relation.Influencer, 25f);
        // The link runs both ways: each names the other as its person, with the student's relation
        // Influencer and hers Effected.
        Assert.Equal(ligeska, student.personData.person);
        Assert.Equal(student, ligeska.personData.person);
        Assert.Equal(Person.PersonOther.Relation.Effected, ligeska.personData.relation);
        Play.Do("wait 5");
        // A full Ligeska still has room: past 40% prey, only the new prey's size counts.
        ligeska.body.belly.preyAmount = 200;
        ligeska.body.belly.capacityCurrent = ligeska.body.belly.capacity;
        // The student's sightTimer is waited on frame by frame until it is nearly zero, before the
        // player is put 4 m in front of the student.
        Until(() => Play.Get<float>(student, "sightTimer") < 0.05f, 4f, Host.FrameLength);
        Host.TakeSounds();
        Before(student, 4f);
        // Each check takes sounds again, and the call must come from the student's first audio
        // source within 1 s.
        Until(() => Host.TakeSounds().Any(s => s.Clip == "there they are" && s.From == student.audioSource[0]), 1f, Host.FrameLength);
        Play.NoErrors();
    }

    [Fact]
    public void Witnesses_near_or_facing_a_swallowing_panic_and_flee_to_a_far_stored_spot()
    {
        Person near = null, away = null;
        Person[] facing = null;
        Swallowed(1, () =>
        {
            near = Student(0);
            // The near student stands 3 m from the player along the chaser's right.
            near.transform.position = Play.Player.transform.position + Chaser.transform.right * 3f;
            Vector3 chaser = Chaser.transform.position;
            facing = new[] { Student(1), Student(2) };
            for (int i = 0; i < facing.Length; i++)
            {
                // The two facing students stand 14 m ahead in z at x offsets -2 and +2, turned
                // toward the chaser.
                facing[i].transform.position = chaser + new Vector3(i * 4f - 2f, 0f, 14f);
                facing[i].transform.rotation = Quaternion.LookRotation(chaser - facing[i].transform.position);
            }
            away = Student(3);
            away.transform.position = chaser + new Vector3(6f, 0f, 12f);
            // The away student is 6 m east and 12 m north, turned to look away from the chaser.
            away.transform.rotation = Quaternion.LookRotation(away.transform.position - chaser);
        });
        Assert.True(Play.Get<bool>(near, "panic"));
        Assert.Contains(Play.Get<Vector3>(near, "positionDestination"), Play.Level.positionsStored);
        // This passes if at least one of the two facing students panics.
        Assert.Contains(facing, witness => Play.Get<bool>(witness, "panic"));
        Assert.False(Play.Get<bool>(away, "panic"));
        Play.NoErrors();
    }

    [Fact]
    public void Eating_swallows_the_prey_digests_it_to_bones_and_the_fed_chaser_throws_them_up_at_its_spot_before_the_menu()
    {
        Person.Body.Belly belly = Swallowed(1);
        // Single throws unless the player is the only thing in the belly.
        Assert.Equal(Play.Player.gameObject, belly.contains.Single());
        Assert.Equal(100, belly.capacityCurrent);
        // Right after the swallow, process is between 0 and 0.1.
        Assert.InRange(belly.process, 0f, 0.1f);
        Host.TakeSounds();
        // Up to 220 s are allowed for digestion, after which the player is Dead and the HUD's
        // third child is shown.
        Until(() => Play.Player.digested, 220f);
        Assert.Equal(Person.State.Dead, Play.Player.state);
        Assert.True(GameManager.userInterfaceData.game.transform.GetChild(2).gameObject.activeSelf);
        // A process of -1 marks that digestion has finished. The belly then holds only the
        // player's bone capacity.
        Until(() => belly.process == -1f, 70f);
        Assert.Equal(Play.Player.body.bone.capacity, belly.capacityCurrent);
        List<PlayedSound> sounds = Host.TakeSounds();
        Assert.Contains(sounds, s => s.Clip.StartsWith("belly gurgle"));
        Assert.Contains(sounds, s => s.Clip == "belly digest");

        Until(() => !Play.Player.predatorTrappedMe, 90f);
        // Only x and z are compared, so the chaser must be within 2 m of FedPredatorSpot
        // horizontally.
        Assert.True(new Vector3(Chaser.transform.position.x - Scenes.FedPredatorSpot.x, 0f, Chaser.transform.position.z - Scenes.FedPredatorSpot.z).magnitude < 2f);
        Assert.Empty(belly.contains);
        // Precision 0 compares hungerTimer rounded to whole numbers.
        Assert.Equal(200f, belly.hungerTimer, 0);
        Assert.True(Play.Player.body.bone.gameObject.activeInHierarchy);
        Assert.Contains(Host.TakeSounds(), s => s.Clip == "burp");
        Play.Do("wait 0.1");
        // The camera must follow the thrown-up bones, matching their x to 2 decimals and staying
        // above them.
        Assert.Equal(Play.Player.body.bone.transform.position.x, Camera.main.transform.position.x, 2);
        Assert.True(Camera.main.transform.position.y > Play.Player.body.bone.transform.position.y);
        // At 3.6 s after the burp check, scene 1 is still active; one more second brings back
        // scene 0.
        Play.Do("wait 3.5");
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Play.Do("wait 1");
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Play.NoErrors();
    }

    [Fact]
    public void Caught_shows_the_trapped_HUD_and_struggling_shortens_the_gurgle_until_the_player_is_thrown_up()
    {
        Person.Body.Belly belly = Swallowed(3);
        Transform hud = GameManager.userInterfaceData.game.transform;
        // While trapped, the HUD's second child is shown and its first is hidden.
        Assert.True(hud.GetChild(1).gameObject.activeSelf && !hud.GetChild(0).gameObject.activeSelf);
        Until(() => GameManager.userInterfaceData.gameplayText.gameObject.activeSelf, 12f);
        Assert.Equal("[F]: Struggle!", GameManager.userInterfaceData.gameplayText.text);
        // The struggle bar's y scale must equal belly.process to 3 decimals.
        Assert.Equal(belly.process, GameManager.userInterfaceData.itemUIImage2[0].rectTransform.localScale.y, 3);

        float before = belly.gurgleTimer;
        Play.Do("wait 1.2");
        // This is the gurgle timer's drop over 1.2 s without struggling. The same span with
        // Interact held must drop it further.
        float still = before - belly.gurgleTimer;
        before = belly.gurgleTimer;
        Play.Do("axis Interact 1", "wait 1.2");
        Assert.True(before - belly.gurgleTimer > still);
        // Up to 30 s of struggling must end the trapped state.
        Until(() => Play.Player.state != Person.State.Trapped, 30f);
        Play.Do("axis Interact 0");
        Assert.False(Play.Player.predatorTrappedMe);
        Assert.Empty(belly.contains);
        // A height below 0.5 shows the player landed on the ground floor, and the first HUD child
        // is shown again.
        Assert.True(Play.Player.transform.position.y < 0.5f);
        Assert.True(hud.GetChild(0).gameObject.activeSelf);
        Play.NoErrors();
    }

    [Fact]
    public void Game_over_holds_a_digested_player_inside_until_Menu_or_Interact_ends_the_round()
    {
        // digestTimer is set to 0.5 on the belly returned right after the swallow.
        Swallowed(1).digestTimer = 0.5f;
        Until(() => Play.Player.digested, 90f);
        Play.Do("wait 6");
        // Six seconds after digestion, the game is still in scene 1 with the player held inside.
        // Only the Menu press that follows ends the round.
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.True(Play.Player.predatorTrappedMe);
        Walk.Press("Menu");
        Play.Do("wait 0.1");
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Play.NoErrors();
        }

    private static Item Named(string name)
    {
        return Object.FindObjectsByType<Item>(FindObjectsSortMode.None).First(i => i.name == name);
    }

    [Fact]
    public void Escape_through_the_unlocked_entrance_wins_credits_the_predator_saves_and_returns_to_the_menu()
    {
        // A layout where the first unlocked door brings the exit key out on the ground floor.
        Item exitKey = null;
        Play.StartRoundWhere(() =>
        {
            (Item key, Item door) = Play.LooseKey();
            // A layout without a loose key is rejected by returning false.
            if (key == null)
            {
                return false;
            }
            // Setting doorsToUnlockForKey to 1 makes the first unlocked door count toward the exit
            // key.
            Play.Level.doorsToUnlockForKey = 1;
            Walk.PickUp(key);
            Walk.Approach(door);
            Walk.Press("Interact");
            Play.Do("wait 0.5");
            exitKey = Object.FindObjectsByType<Item>(FindObjectsSortMode.None).FirstOrDefault(i => i.name == "Exit Key");
            // A layout is kept only when the exit key appears within 1 m of ground level and the
            // player is still active in play.
            return exitKey != null && Mathf.Abs(exitKey.transform.position.y) < 1f && Play.Player.IsActiveInPlay;
        }, 32);
        Walk.PickUp(exitKey);
        Assert.Equal(exitKey, Play.Player.inventory[0]);
        // The entrance may have more than one door leaf, and every one must stop being
        // interactable once it is unlocked.
        Item[] entrance = Object.FindObjectsByType<Item>(FindObjectsSortMode.None).Where(i => i.itemtype == Item.ItemType.Door && i.itemIndex == Item.ItemIndex.Entrance).ToArray();
        Walk.Approach(entrance[0]);
        Walk.Press("Interact");
        Play.Do("wait 1.5");
        Assert.False(Play.Level.roomsLocked[Item.ItemIndex.Entrance].locked);
        Assert.All(entrance, leaf => Assert.False(leaf.interactable));
        Walk.Face(Play.Level.finish[0].position);
        Play.Do("axis MoveZ 1");
        // The walk toward the first finish point is stepped frame by frame, for at most 10 s,
        // until the escape text shows.
        Until(() => GameManager.userInterfaceData.displayScreenText.text == "You Have Escaped", 10f, Host.FrameLength);
        Play.Do("axis MoveZ 0");
        Assert.True(GameManager.userInterfaceData.displayScreenText.gameObject.activeInHierarchy);
        Assert.Contains(Host.TakeSounds(), s => s.Clip == "escaped");
        Play.Do("wait 1");
        Assert.True(Play.Manager.audioSource.isPlaying);
        // Scene 1 is still active 3.5 s after the music check; one more second returns to scene 0.
        Play.Do("wait 2.5");
        Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Play.Do("wait 1");
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        GameManager.GameProgress progress = Play.Manager.gameProgress[1];
        // Escaping as the default student gives one clear with clearedBySomeStudent set, and
        // neither the book nor a hard clear.
        Assert.Equal((1, true, false, false), (progress.cleared, progress.clearedBySomeStudent, progress.escapedWithBook, progress.clearedHard));
        TigerForge.EasyFileSave save = new TigerForge.EasyFileSave("game_data");
        Assert.True(save.Load());
        // The clear count must also reach the "game_data" save under predator_1_cleared_amount.
        Assert.Equal(1, save.GetInt("predator_1_cleared_amount", 0));
        Play.NoErrors();
    }

    [Fact]
    public void Escape_credits_the_book_a_hard_clear_and_another_student_capped_at_99_and_digesting_every_chaser_wins()
    {
        Play.Boot(2);
        Play.StartRound(1);
        // This first check runs with the chaser undigested, and the game must still be running
        // afterwards.
        Play.Level.CheckPredatorStatus();
        Assert.True(Play.Manager.start);
        Play.Level.collectedBook = true;
        GameManager.hard = true;
        GameManager.playerIndex = 1;
        Play.Manager.gameProgress[1].cleared = 99;
        Chaser.digested = true;
        // The second check comes after the book, the hard mode, the other student and 99 clears
        // are set, and with every chaser digested, so it must end in escape.
        Play.Level.CheckPredatorStatus();
        Assert.Equal("You Have Escaped", GameManager.userInterfaceData.displayScreenText.text);
        GameManager.GameProgress progress = Play.Manager.gameProgress[1];
        // A cleared count still at 99 shows the cap. playerIndex 1 sets clearedByOtherStudent and
        // leaves clearedBySomeStudent false.
        Assert.Equal((99, true, true, true, false), (progress.cleared, progress.escapedWithBook, progress.clearedHard, progress.clearedByOtherStudent, progress.clearedBySomeStudent));
        // Escaping clears the collected book flag.
        Assert.False(Play.Level.collectedBook);
        Play.NoErrors();
    }

    [Fact]
    public void A_player_predator_swallows_food_from_the_hand_rubs_the_belly_and_gains_energy_from_the_meal()
    {
        Play.Boot(5, saveFolder: Play.Saved(("predator_1_book", true)));
        // The menu handlers are clicked by name with their arguments, and the run must end with
        // the player as Bella, as checked below.
        Play.Do("click UserInterfaceManager.StartGame 0", "click UserInterfaceManager.ModelSelectType true", "click UserInterfaceManager.ModelSelectUpdate 100",
            "click UserInterfaceManager.ModelSelect 1", "click UserInterfaceManager.ModelSelectType false", "click UserInterfaceManager.ModelSelectUpdate 100",
            "click UserInterfaceManager.ModelSelect 1", "wait 0.3", "click UserInterfaceManager.StartGame 1", "wait 1.5");
        Person player = Play.Player;
        Person.Body.Belly belly = player.body.belly;
        Assert.Equal(Person.PersonName.Bella, player.personName);
        Assert.True(GameManager.userInterfaceData.itemUIImage[2].transform.parent.gameObject.activeSelf);
        // The third item slot is shown as a percentage.
        Assert.EndsWith("%", GameManager.userInterfaceData.itemUIText[2].text);

        // Picks the nearest food item at ground level whose imageIndex is not 2; First throws if
        // there is none.
        Item apple = Object.FindObjectsByType<Item>(FindObjectsSortMode.None).Where(i => i.itemtype == Item.ItemType.Food && i.imageIndex != 2 && Mathf.Abs(i.transform.position.y) < 1f)
            .OrderBy(i => (i.transform.position - player.transform.position).magnitude).First();
        Walk.PickUp(apple);
        Assert.Equal(apple, player.inventory[1]);
        Walk.Press("Toggle");
        // Two Toggle presses move the selection from the picked-up item to slot 2.
        Walk.Press("Toggle");
        Assert.Equal(2, player.inventorySelection);
        Play.Do("wait 0.2");
        Assert.Equal("[F]: Swallow whole", GameManager.userInterfaceData.gameplayText.text);
        Walk.Press("Interact");
        // Swallowing moves the apple from inventory slot 1 into the belly, leaving that slot null.
        Assert.Equal(apple.gameObject, belly.contains.Single());
        Assert.Null(player.inventory[1]);
        Play.Do("wait 2.5", "axis Interact 1", "wait 0.5");
        Assert.Equal("[F]: Rub belly", GameManager.userInterfaceData.gameplayText.text);
        // Holding Interact for 0.5 s must set BellyAction to exactly 1.
        Assert.Equal(1f, player.GetComponent<Animator>().GetFloat(Animator.StringToHash("BellyAction")));
        // Letting go of the rub stops the player for one frame, which also drops that frame's turn.
        Play.Do("axis Interact 0", "wait 0.05");

        Walk.Upstairs();
        // Up to 150 s upstairs are allowed for the belly to finish processing the apple.
        Until(() => belly.process == -1f, 150f);
        Assert.True(belly.energyGain > 0f);
        Assert.Equal(Item.ItemType.Null, apple.itemtype);
        // After the meal the apple has the Null item type, the belly has gained energy, and
        // hungerTimer is above 200.
        Assert.True(belly.hungerTimer > 200f);
        Play.NoErrors();
    }
}
