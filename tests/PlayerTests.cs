/*
 * Drives a booted scene through the Play, Walk and Host helpers and checks what the game shows
 * after each step: positions, inventory slots, interface text, material colours, recorded sounds
 * and animator flags. Each test boots with a number, starts a round, acts through commands and key
 * presses, and ends with Play.NoErrors. The private helpers find items in the scene at call time,
 * and Moved turns a command sequence into flat distance so speed checks read as units per second.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>Moving and looking, interacting, the items, the touch controls and the procedural sway.</summary>
public class PlayerTests
{
    private static Item Named(string name)
    {
        // First throws when no item has this object name, so a renamed item fails the test at
        // lookup rather than later.
        return Object.FindObjectsByType<Item>(FindObjectsSortMode.None).First(i => i.name == name);
    }

    private static Item DoorOf(Item.ItemIndex room)
    {
        return Object.FindObjectsByType<Item>(FindObjectsSortMode.None).First(i => i.itemtype == Item.ItemType.Door && i.itemIndex == room);
    }

    /// <summary>The nearest loose item on the ground floor that goes in the second hand.</summary>
    private static Item NearestLoose()
    {
        // Keeps paper or food that can still be interacted with and lies within 1 unit of height
        // zero, so upstairs items are never chosen, then takes the one closest to the player;
        // First throws if nothing qualifies.
        return Object.FindObjectsByType<Item>(FindObjectsSortMode.None).Where(i => i.itemtype is Item.ItemType.Paper or Item.ItemType.Food && i.interactable && Mathf.Abs(i.transform.position.y) < 1f)
            .OrderBy(i => (i.transform.position - Play.Player.transform.position).magnitude).First();
    }

    /// <summary>
    /// Runs the commands, waits the given seconds, then releases the move axis and the stick and
    /// waits one short frame before reading the end position; y is dropped so only ground distance
    /// counts, giving about 3 for a one-second walk at 3 per second.
    /// </summary>
    private static float Moved(string commands, float seconds)
    {
        Vector3 from = Play.Player.transform.position;
        // Invariant formatting keeps a dot as the decimal mark in the wait command under any
        // system culture.
        Play.Do(commands, "wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture), "axis MoveZ 0", "stick 0 0 0", "wait 0.02");
        Vector3 to = Play.Player.transform.position;
        return new Vector3(to.x - from.x, 0f, to.z - from.z).magnitude;
    }

    [Fact]
    public void Move_walks_runs_and_crouches_and_the_mouse_turns_and_tilts_the_view_by_the_sensitivity()
    {
        Play.Boot(3);
        // The yaw check further down expects 120 degrees per second of full mouse input, scaled by
        // one frame length, with this sensitivity set.
        Play.Do("click GameManager.SensitivityAdjust 6");
        Play.StartRound(1);
        // One second of forward input is expected to cover 3 units, compared to two decimals.
        Assert.Equal(3f, Moved("axis MoveZ 1", 1f), 2);
        Play.Do("axis MoveZ 1", "wait 0.1");
        // Running multiplies the walk speed by 1.8, so with the carried frame the expected
        // distance below is 3 × 1.8 × 61 / 60, about 5.49.
        Walk.Press("Run");
        Assert.True(Play.Player.IsRunning);
        // Already moving, the body carries the last frame's velocity one frame longer.
        Assert.Equal(3f * 1.8f * 61f / 60f, Moved("wait 0", 1f), 2);
        // Moved released the move axis, and running is expected to end with it.
        Assert.False(Play.Player.IsRunning);
        Walk.Press("Crouch");
        Assert.True(Play.Player.IsCrouchActive);
        // Crouching scales the 1.6 collider height to 0.96 and the walking speed to 60%, 1.8 units
        // in the one-second walk below.
        Assert.Equal(1.6f * 0.6f, Play.Player.GetComponent<CapsuleCollider>().height, 3);
        Assert.Equal(3f * 0.6f, Moved("axis MoveZ 1", 1f), 2);
        Walk.Press("Crouch");
        Assert.False(Play.Player.IsCrouchActive);

        float yaw = Play.Player.transform.eulerAngles.y;
        // Mouse X is zeroed before the reading, so only about one frame of input turns the body.
        Play.Do("axis Mouse X 1", "wait 0.01", "axis Mouse X 0", "wait 0.01");
        Assert.Equal(yaw + 120f * Host.FrameLength, Play.Player.transform.eulerAngles.y, 2);
        // Looking down 30 degrees makes the camera's forward y equal to -sin 30°, which is -0.5,
        // while the camera stays exactly at the body's view point.
        Walk.LookDown(30f);
        Transform camera = Camera.main.transform;
        Assert.Equal(Play.Player.body.view.position, camera.position);
        Assert.Equal(-0.5f, camera.forward.y, 2);
        Play.NoErrors();
    }

    [Fact]
    public void Interact_picks_up_switches_drops_takes_from_a_student_and_unlocks_the_door_that_brings_the_exit_key()
    {
        // The round must offer a loose key, and Play.LooseKey also returns the door that key
        // opens.
        Play.StartRoundWhere(() => Play.LooseKey().key != null);
        (Item key, Item door) = Play.LooseKey();
        Walk.To(key.transform.position);
        // Looking down 45 degrees brings the key into view, and the short wait lets the prompt
        // text update.
        Walk.LookDown(45f);
        Play.Do("wait 0.05");
        Assert.Equal("[F]: Pick up", GameManager.userInterfaceData.gameplayText.text);
        Walk.Press("Interact");
        // Looking back up leaves the view level for the approaches that follow.
        Walk.LookDown(-45f);
        // Keys go to slot 0, and its name is shown in the first item label.
        Assert.Equal(key, Play.Player.inventory[0]);
        Assert.Equal(key.name, GameManager.userInterfaceData.itemUIText[0].text);
        Play.Do("wait 0.1");
        // After a tenth of a second the held key is expected to sit exactly at the first hand's
        // position.
        Assert.Equal(Play.Player.body.handTransform[0].position, key.transform.position);

        Walk.PickUp(NearestLoose());
        Item paper = Play.Player.inventory[1];
        Assert.NotNull(paper);
        // Toggle alternates the selection between slots 0 and 1, so the third press leaves slot 1
        // selected and the next Interact drops the paper.
        Walk.Press("Toggle");
        Assert.Equal(1, Play.Player.inventorySelection);
        Walk.Press("Toggle");
        Assert.Equal(0, Play.Player.inventorySelection);
        Walk.Press("Toggle");
        Play.Do("wait 0.2");
        Walk.Press("Interact");
        Assert.Null(Play.Player.inventory[1]);
        Assert.True(paper.interactable);

        Person student = Play.Level.preys.First(p => !p.player);
        // The paper is put straight into the student's slot 1, and the student is placed 1 unit in
        // front of the player so Interact reaches them.
        paper.Pickup(student, 1);
        Play.Do("wait 0.3");
        student.transform.position = Play.Player.transform.position + Play.Player.transform.forward * 1f;
        Play.Do("wait 0.05");
        Walk.Press("Interact");
        Assert.Equal(paper, Play.Player.inventory[1]);
        Assert.Null(student.inventory[1]);

        // Selecting slot 0 again makes the key the held item for the door.
        Walk.Press("Toggle");
        Assert.Equal(0, Play.Player.inventorySelection);
        // With only one door needed, this single unlock should be enough to bring out the exit
        // key.
        Play.Level.doorsToUnlockForKey = 1;
        Walk.Approach(door);
        Assert.Equal("[F]: Unlock door", GameManager.userInterfaceData.gameplayText.text);
        Walk.Press("Interact");
        Play.Do("wait 1.5");
        Assert.False(Play.Level.roomsLocked[key.itemIndex].locked);
        Assert.Equal(1, Play.Level.doorsUnlocked);
        // The unlocked door is expected to swing to 85 degrees about z, or 275 when it opens the
        // other way, compared to one decimal.
        Assert.Equal(door.negativeRotation ? 360f - 85f : 85f, door.transform.eulerAngles.z, 1);
        Item exitKey = Named("Exit Key");
        Assert.True(exitKey.gameObject.activeInHierarchy);
        // The exit key appears in the scene while the room it lies in stays locked.
        Assert.True(Play.Level.roomsLocked[exitKey.inroomIndex].locked);
        Play.NoErrors();
    }

    [Fact]
    public void Items_mark_locked_keys_purple_come_as_four_apples_and_land_with_a_sound_from_who_dropped_them()
    {
        Play.Boot(8);
        Play.StartRound(1);
        // A key's material blend is 1 only when the room it opens is locked, and only then is its
        // colour set to the purple (0.4, 0, 0.65).
        foreach (Item key in Object.FindObjectsByType<Item>(FindObjectsSortMode.None).Where(i => i.itemtype == Item.ItemType.Key))
        {
            Material material = key.GetComponent<MeshRenderer>().material;
            bool locked = Play.Level.roomsLocked[key.itemIndex].locked;
            Assert.Equal(locked ? 1f : 0f, material.GetFloat("_Color_Blend"));
            if (locked)
            {
                Assert.Equal(new Color(0.4f, 0f, 0.65f), material.GetColor("_Color"));
            }
        }

        // Eighty apples in a row at x = 30, one per unit of z, are expected to produce all four
        // variants and no other name.
        Item[] apples = Enumerable.Range(0, 80).Select(i => Object.Instantiate(Play.Manager.apple, new Vector3(30f, 0.1f, i), Quaternion.identity).GetComponent<Item>()).ToArray();
        Assert.Equal(new[] { "Apple(Clone)", "Crazy Apple", "Green Apple", "Small Apple" }, apples.Select(a => a.name).Distinct().OrderBy(n => n));
        Item small = apples.First(a => a.name == "Small Apple");
        // The small apple is expected to hold 1 unit of capacity, use image 3 and be scaled to
        // 0.75.
        Assert.Equal((1, 3, 0.75f), (small.capacity, small.imageIndex, small.transform.localScale.x));
        Item green = apples.First(a => a.name == "Green Apple");
        Assert.Equal(new Color(0.2f, 0.8f, 0.2f), green.GetComponent<SkinnedMeshRenderer>().material.GetColor("_Color"));
        Item crazy = apples.First(a => a.name == "Crazy Apple");
        Play.Do("wait 0.2");
        // After 0.2 s the crazy apple's scale has moved away from 1.
        Assert.NotEqual(1f, crazy.transform.localScale.x);

        Play.Do("wait 4");
        // Its jittering size does not drop it through the floor it lies on.
        Assert.InRange(crazy.transform.position.y, 0f, 0.1f);
        Walk.PickUp(NearestLoose());
        Item held = Play.Player.inventory[1];
        Walk.Press("Toggle");
        Play.Do("wait 0.2");
        // Taken here so that the later TakeSounds is expected to hold only what followed the drop.
        Host.TakeSounds();
        Walk.Press("Interact");
        Play.Do("wait 1");
        Assert.Null(Play.Player.inventory[1]);
        // The landing sound must come from the dropped item's own object and use one of that
        // item's impact clips.
        Assert.Contains(Host.TakeSounds(), s => s.Source == held.gameObject.name && held.audio.impacts.Any(c => c.name == s.Clip));
        Assert.True(held.transform.position.y < 0.1f);
        Play.NoErrors();
    }

    [Fact]
    public void An_item_on_the_floor_is_no_step_the_player_walks_over_it_at_floor_height_and_picks_it_up()
    {
        Play.Boot(37);
        Play.StartRound(1);
        Item key = Named("Classroom4 Key");
        Assert.InRange(key.transform.position.y, 0f, 0.1f);
        Walk.To(key.transform.position, 0f);
        // The player is expected to stay at height 0 over the key, so the item is not climbed as a
        // step.
        Assert.Equal(0f, Play.Player.transform.position.y, 3);
        Walk.LookDown(45f);
        Walk.Press("Interact");
        Assert.Equal(key, Play.Player.inventory[0]);
        Play.NoErrors();
    }

    [Fact]
    public void Touch_sticks_move_and_look_and_the_buttons_act_once_per_press_and_light_up()
    {
        Play.Boot(3, touch: true);
        Play.StartRound(1);
        // In touch mode the joystick's parent panel is shown.
        Assert.True(GameManager.joystick[0].transform.parent.gameObject.activeInHierarchy);
        // Full forward on stick 0 is expected to walk 3 units in one second, compared to one
        // decimal.
        Assert.Equal(3f, Moved("stick 0 0 1", 1f), 1);
        float yaw = Play.Player.transform.eulerAngles.y;
        // Stick 1 held at half deflection for one second is expected to turn the body by 30
        // degrees; the modulo handles a yaw that wraps past 360.
        Play.Do("stick 1 0.5 0", "wait 1", "stick 1 0 0", "wait 0.02");
        Assert.Equal((yaw + 30f) % 360f, Play.Player.transform.eulerAngles.y, 1);

        // Touch action 0 toggles crouch and lights touch button 1, and inputActions[0] is back at
        // 0 afterwards, so one press acts only once.
        Play.Do("click GameManager.TouchButtonAction 0", "wait 0.1");
        Assert.True(Play.Player.IsCrouchActive);
        Assert.Equal(Play.Manager.colorSelected, GameManager.userInterfaceData.touchButton[1].color);
        Assert.Equal(0f, Play.Manager.inputActions[0]);
        Play.Do("click GameManager.TouchButtonAction 0", "wait 0.1");
        Assert.False(Play.Player.IsCrouchActive);
        Assert.Equal(Color.white, GameManager.userInterfaceData.touchButton[1].color);

        // Touch action 1 starts a run while the move stick is held and lights touch button 2.
        Play.Do("stick 0 0 1", "click GameManager.TouchButtonAction 1", "wait 0.1");
        Assert.True(Play.Player.IsRunning);
        Assert.Equal(Play.Manager.colorSelected, GameManager.userInterfaceData.touchButton[2].color);
        Play.Do("stick 0 0 0", "wait 0.05");
        // The inventory button selects slot 1 and lights that slot's image container.
        Play.Do("click GameManager.InventoryButtonSelect 1");
        Assert.Equal(1, Play.Player.inventorySelection);
        Assert.Equal(Play.Manager.colorSelected, GameManager.userInterfaceData.itemUIImageContainer[1].color);
        Play.NoErrors();
    }

    [Fact]
    public void Sway_swings_the_parts_of_a_person_who_has_it_and_makes_its_soft_step()
    {
        Play.Boot(3);
        Play.StartRound(2);
        Person tulpy = Play.Level.predators.Single();
        PersonAnimationExtras sway = tulpy.GetComponent<PersonAnimationExtras>();
        Transform ear = sway.animateObject[0].transform, otherEar = sway.animateObject[1].transform;
        Host.TakeSounds();
        // Thirty samples 0.05 s apart cover 1.5 s, and the ear's z angle is expected to swing more
        // than 10 degrees in that span.
        float[] angles = Enumerable.Range(0, 30).Select(_ => { Play.Do("wait 0.05"); return ear.localEulerAngles.z; }).ToArray();
        Assert.True(angles.Max() - angles.Min() > 10f);
        // The other ear's y, mapped from 0 to 360 into -180 to 180, is expected to equal the first
        // ear's y negated, so the two ears mirror each other.
        Assert.Equal(-ear.localEulerAngles.y, otherEar.localEulerAngles.y - 360f * (otherEar.localEulerAngles.y > 180f ? 1 : 0), 2);
        // The swaying predator's step is expected to be played as a soft step sourced from its own
        // object.
        Assert.Contains(Host.TakeSounds(), s => s.Clip == "soft step" && s.Source == tulpy.name);
        Play.NoErrors();
    }

    [Fact]
    public void Standing_still_for_16_seconds_strikes_the_long_idle_pose_and_starts_the_count_again()
    {
        Play.Boot(3);
        Play.StartRound(1);
        Walk.Upstairs();
        Animator animator = Play.Player.GetComponent<Animator>();
        // The animator flag is read by hash.
        int idleWait = Animator.StringToHash("IdleWait");
        // The count runs only while the player stands still.
        Play.Do("wait " + (Play.Get<float>(Play.Player, "idlePoseTimer") - 0.5f).ToString(System.Globalization.CultureInfo.InvariantCulture));
        // Half a second before the private idle timer runs out the long idle pose is not set yet,
        // and 0.6 s later it is.
        Assert.False(animator.GetBool(idleWait));
        Play.Do("wait 0.6");
        Assert.True(animator.GetBool(idleWait));
        // After the pose the timer is expected to be set back to between 15 and 16 s, so the count
        // starts again.
        Assert.InRange(Play.Get<float>(Play.Player, "idlePoseTimer"), 15f, 16f);
        Play.NoErrors();
    }
}
