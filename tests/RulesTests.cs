/*
 * Tests game rules on loose objects without a loaded scene: input edge detection, belly space,
 * digest timing and capacity counts, path insertion and check intervals. The constructor resets
 * the host, and because xUnit builds a new instance for each test, every test starts from that
 * reset. Eater, Prey and Thing build loose persons and items with just the fields these tests
 * vary, and Eater also gives the person an Animator through its private field.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>The scripts' own rules that need no scene, run off-scene through the stand-in.</summary>
public class RulesTests
{
    public RulesTests()
    {
        Host.Reset();
    }

    private static Person Eater(Person.PersonName name, int bellyCapacity)
    {
        Person eater = Play.Loose<Person>(name.ToString());
        eater.personName = name;
        eater.body.belly.capacity = bellyCapacity;
        Play.Set(eater, "animator", eater.gameObject.AddComponent<Animator>());
        return eater;
    }

    private static Person Prey(int capacity)
    {
        Person prey = Play.Loose<Person>("Prey");
        prey.body.capacity = capacity;
        return prey;
    }

    private static Item Thing(Item.ItemType type, int capacity, int imageIndex = 0)
    {
        Item item = Play.Loose<Item>(type.ToString());
        item.itemtype = type;
        item.capacity = capacity;
        item.imageIndex = imageIndex;
        return item;
    }

    [Fact]
    public void InputsExtra_presses_on_the_first_frame_and_toggles_once_per_push()
    {
        // The first 1 sets pressed, held and toggle; a repeated 1 clears only pressed; 0 clears
        // pressed and held but keeps toggle; 0.5 counts as a new push, setting pressed and
        // flipping toggle off; SetFalse clears all three.
        Person.InputsExtra input = new Person.InputsExtra(true);
        input.SetValue(1f);
        Assert.True(input.pressed && input.held && input.toggle);
        input.SetValue(1f);
        Assert.False(input.pressed);
        Assert.True(input.held && input.toggle);
        input.SetValue(0f);
        Assert.False(input.pressed || input.held);
        Assert.True(input.toggle);
        input.SetValue(0.5f);
        Assert.True(input.pressed);
        Assert.False(input.toggle);
        input.SetFalse();
        Assert.False(input.pressed || input.held || input.toggle);
    }

    [Fact]
    public void HasSpaceForPrey_counts_the_prey_its_load_and_the_contents_with_the_Tulpy_and_Ligeska_rules()
    {
        Person prey = Prey(100);
        // The prey counts as its 100 plus the 1 of the key it carries, 101 in all.
        prey.inventory[0] = Thing(Item.ItemType.Key, 1);

        Person bella = Eater(Person.PersonName.Bella, 300);
        bella.body.belly.capacityCurrent = 199;
        // For a belly of 300, 199 + 101 = 300 fits and 200 + 101 = 301 does not.
        Assert.True(bella.body.belly.HasSpaceForPrey(bella, prey));
        bella.body.belly.capacityCurrent = 200;
        Assert.False(bella.body.belly.HasSpaceForPrey(bella, prey));

        Person tulpy = Eater(Person.PersonName.Tulpy, 300);
        tulpy.body.belly.capacityCurrent = 50;
        Assert.True(tulpy.body.belly.HasSpaceForPrey(tulpy, prey));
        // The same 50 used fits until preyAmount is 50, so for Tulpy the prey already held changes
        // the answer.
        tulpy.body.belly.preyAmount = 50;
        Assert.False(tulpy.body.belly.HasSpaceForPrey(tulpy, prey));

        Person ligeska = Eater(Person.PersonName.Ligeska, 300);
        ligeska.body.belly.preyAmount = 130;
        ligeska.body.belly.capacityCurrent = 250;
        // 250 + 101 is over 300, yet Ligeska is expected to fit while preyAmount is 130 and
        // belly_B is false; with belly_B set, or with preyAmount at 120, she is not.
        Assert.True(ligeska.body.belly.HasSpaceForPrey(ligeska, prey));
        ligeska.body.belly.belly_B = true;
        Assert.False(ligeska.body.belly.HasSpaceForPrey(ligeska, prey));
        ligeska.body.belly.belly_B = false;
        ligeska.body.belly.preyAmount = 120;
        Assert.False(ligeska.body.belly.HasSpaceForPrey(ligeska, prey));
    }

    [Fact]
    public void Process_takes_the_digest_time_from_the_contents_and_rescales_it_when_the_meal_grows()
    {
        Person eater = Eater(Person.PersonName.Bella, 300);
        Person.Body.Belly belly = eater.body.belly;
        for (int i = 0; i < 3; i++)
        {
            belly.contains.Add(Prey(100).gameObject);
        }
        belly.contains.Add(Thing(Item.ItemType.Food, 400).gameObject);
        belly.Process(700);
        // Prey count at most 200, items a tenth up to 32, plus 32; a meal fills 20-40% of the way.
        Assert.Equal(264f, belly.digestTimerMax, 3);
        // Three prey of 100 count 200 at most, food of 400 gives a tenth capped at 32, and 32 more
        // makes 264; 105.6 is 0.4 of that.
        Assert.Equal(105.6f, belly.digestTimer, 3);

        belly.contains.Clear();
        belly.ProcessingComplete();
        belly.contains.Add(Prey(100).gameObject);
        belly.Process(100);
        // One prey of 100 plus 32 gives 132; a food of 40 adds its tenth, 4, for 136, with the
        // timer expected at 81.6, 0.6 of 136, and process at 0.4.
        Assert.Equal(132f, belly.digestTimerMax, 3);
        belly.digestTimer = 66f;
        belly.contains.Add(Thing(Item.ItemType.Food, 40).gameObject);
        belly.Process(40, true);
        Assert.Equal(136f, belly.digestTimerMax, 3);
        Assert.Equal(81.6f, belly.digestTimer, 3);
        Assert.Equal(0.4f, belly.process, 3);
    }

    [Fact]
    public void CapacityCheck_rebuilds_the_counts_from_the_contents_and_closes_an_empty_process()
    {
        Person eater = Eater(Person.PersonName.Bella, 20);
        Person.Body.Belly belly = eater.body.belly;
        Person digested = Prey(50);
        digested.digested = true;
        digested.body.bone = Thing(Item.ItemType.Bone, 3);
        foreach (Component content in new Component[]
        {
            Prey(10), digested, Thing(Item.ItemType.Food, 2, 1), Thing(Item.ItemType.Food, 2, 2), Thing(Item.ItemType.Food, 1, 3),
            Thing(Item.ItemType.Book, 5), Thing(Item.ItemType.Paper, 1)
        })
        {
            belly.contains.Add(content.gameObject);
        }
        belly.CapacityCheck(eater);
        // 24 is the live prey's 10, the digested prey's bone of 3 counted in place of its 50, and
        // the five items' 11; over a capacity of 20 the bulge is capped at 1.
        Assert.Equal(24, belly.capacityCurrent);
        Assert.Equal(10, belly.preyAmount);
        Assert.Equal(8, belly.foodAmount);
        Assert.Equal(5, belly.problem);
        Assert.True(belly.problemGreen && belly.problemCrazy);
        Assert.Equal(1f, belly.capacityBulgeAmount);

        // Removing indexes 2 to 6 and then index 0 leaves only the digested prey, counted as its
        // bone of 3.
        belly.contains.RemoveRange(2, 5);
        belly.contains.RemoveAt(0);
        belly.process = 0.5f;
        belly.CapacityCheck(eater);
        Assert.Equal(3, belly.capacityCurrent);
        Assert.False(belly.problemGreen || belly.problemCrazy);
        // The bulge is (3 − 0.8) / 19.2 of a belly of 20, and the process set to 0.5 is expected
        // to close at −1.
        Assert.Equal((3f - 0.8f) / 19.2f, belly.capacityBulgeAmount, 4);
        Assert.Equal(-1f, belly.process);
    }

    [Fact]
    public void InsertCheck_puts_the_path_in_place_and_keeps_the_first_three()
    {
        Person walker = Prey(100);
        List<PatrolPath> paths = new List<PatrolPath>();
        for (int i = 0; i < 5; i++)
        {
            paths.Add(Play.Loose<PatrolPath>("Path " + i));
        }
        walker.patrolPathsDestination.AddRange(paths.GetRange(0, 3));
        // The path is inserted at the given index and the list is cut back to three, so the last
        // one drops off each time.
        PatrolPath.InsertCheck(0, paths[3], walker);
        Assert.Equal(new[] { paths[3], paths[0], paths[1] }, walker.patrolPathsDestination);
        PatrolPath.InsertCheck(1, paths[4], walker);
        Assert.Equal(new[] { paths[3], paths[4], paths[0] }, walker.patrolPathsDestination);
    }

    [Fact]
    public void CheckTimeSet_shrinks_the_interval_as_the_belly_fills()
    {
        Host.Seed(5);
        // A belly of 20 holding 10 is half full.
        Person.Body.Belly belly = new Person.Body.Belly { capacity = 20, capacityCurrent = 10 };
        float[] half = Enumerable.Range(0, 200).Select(_ => belly.CheckTimeSet()).ToArray();
        // 32 s less the filled half is 16 s, give or take 80%, and never under 8 s.
        Assert.InRange(half.Min(), 8f, 8f);
        Assert.InRange(half.Max(), 20f, 16f * 1.8f);
        belly.capacityCurrent = 0;
        // An empty belly gives a base of 32 s, with the largest of 200 draws expected between 32
        // and 57.6.
        Assert.InRange(Enumerable.Range(0, 200).Select(_ => belly.CheckTimeSet()).Max(), 32f, 32f * 1.8f);
    }
}
