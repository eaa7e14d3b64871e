using System;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game through the example's scenes as a person would: typed commands, frames stepped
/// by the stand-in, a save folder of the test's own and seeded random numbers.
/// </summary>
internal static class Play
{
    public static string SaveFolder { get; private set; }

    public static void Boot(int seed = 1, bool demo = false, bool touch = false, string saveFolder = null)
    {
        SaveFolder = saveFolder ?? Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Host.SaveFolder = SaveFolder;
        Host.Seed(seed);
        GameManager.hard = false;
        Scenes.Boot(demo, touch);
    }

    /// <summary>Writes a save file as an earlier run of the game would have left it; gives its folder.</summary>
    public static string Saved(params (string key, object value)[] values)
    {
        Host.SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        TigerForge.EasyFileSave save = new TigerForge.EasyFileSave("game_data");
        foreach ((string key, object value) in values)
        {
            if (value is bool flag)
            {
                save.Add(key, flag);
            }
            else
            {
                save.Add(key, (int)value);
            }
        }
        save.Save();
        return Host.SaveFolder;
    }

    /// <summary>Starts rounds from the seed on until the level is laid out as the test needs it.</summary>
    public static void StartRoundWhere(Func<bool> layout, int seed = 1, int predator = 1, string saveFolder = null)
    {
        for (; ; seed++)
        {
            Assert.True(seed < 100, "no such layout");
            Boot(seed, saveFolder: saveFolder);
            StartRound(predator);
            if (layout())
            {
                return;
            }
        }
    }

    /// <summary>A ground-floor key lying in the open whose ground-floor door is locked, with that door; or nulls.</summary>
    public static (Item key, Item door) LooseKey()
    {
        Item[] items = UnityEngine.Object.FindObjectsByType<Item>(FindObjectsSortMode.None);
        foreach (Item key in items.Where(i => i.itemtype == Item.ItemType.Key && Mathf.Abs(i.transform.position.y) < 1f)
            .OrderBy(i => (i.transform.position - Player.transform.position).magnitude))
        {
            Item door = items.FirstOrDefault(d => d.itemtype == Item.ItemType.Door && d.itemIndex == key.itemIndex && Mathf.Abs(d.transform.position.y) < 1f);
            if (door != null && Level.roomsLocked[key.itemIndex].locked && !Level.roomsLocked[key.inroomIndex].locked)
            {
                return (key, door);
            }
        }
        return (null, null);
    }

    /// <summary>Runs typed commands, one a line, and gives back what they printed.</summary>
    public static string Do(params string[] lines)
    {
        string printed = "";
        foreach (string line in lines)
        {
            printed += Commands.Execute(line);
        }
        return printed;
    }

    /// <summary>Opens predator select, picks a predator and starts the round.</summary>
    public static void StartRound(int predator = 1)
    {
        Do("click UserInterfaceManager.StartGame 0", "wait 0.3", "click UserInterfaceManager.ModelSelect " + predator, "click UserInterfaceManager.StartGame 1", "wait 1.5");
    }

    public static GameManager Manager { get { return GameManager.instance; } }
    public static SceneData Level { get { return GameManager.instance.sceneData; } }
    public static Person Player { get { return GameManager.instance.personUserInterface; } }

    public static T Get<T>(object target, string field)
    {
        return (T)Find(target.GetType(), field).GetValue(target);
    }

    public static void Set(object target, string field, object value)
    {
        Find(target.GetType(), field).SetValue(target, value);
    }

    private static FieldInfo Find(Type type, string field)
    {
        return type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    /// <summary>A person or item off-scene, as its prefab holds it: inactive, so no message runs.</summary>
    public static T Loose<T>(string name) where T : Component
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject.AddComponent<T>();
    }

    public static void NoErrors()
    {
        Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));
    }
}

/// <summary>Moving the player as a person would: mouse to turn and look, keys to walk.</summary>
internal static class Walk
{
    /// <summary>Turns by this many degrees in one frame (mouse X scaled by the sensitivity).</summary>
    public static void Turn(float degrees)
    {
        float perUnit = GameManager.sensitivityLook * Host.FrameLength;
        Play.Do("axis Mouse X " + (degrees / perUnit).ToString(System.Globalization.CultureInfo.InvariantCulture), "wait 0.01", "axis Mouse X 0");
    }

    /// <summary>Tilts the view down (negative: up) by this many degrees.</summary>
    public static void LookDown(float degrees)
    {
        float perUnit = GameManager.sensitivityLook * Host.FrameLength;
        Play.Do("axis Mouse Y " + (-degrees / perUnit).ToString(System.Globalization.CultureInfo.InvariantCulture), "wait 0.01", "axis Mouse Y 0");
    }

    public static void Face(Vector3 target)
    {
        Vector3 from = Play.Player.transform.position;
        float yaw = (float)(System.Math.Atan2(target.x - from.x, target.z - from.z) * 180.0 / System.Math.PI) - Play.Player.transform.eulerAngles.y;
        Turn(((yaw % 360f) + 540f) % 360f - 180f);
    }

    /// <summary>Faces the target and walks until it is this far away.</summary>
    public static void To(Vector3 target, float stopAt = 0.5f)
    {
        Face(target);
        Vector3 from = Play.Player.transform.position;
        float distance = new Vector3(target.x - from.x, 0f, target.z - from.z).magnitude - stopAt;
        if (distance > 0f)
        {
            Play.Do("axis MoveZ 1", "wait " + (distance / Play.Player.speed.@base).ToString(System.Globalization.CultureInfo.InvariantCulture), "axis MoveZ 0", "wait 0.05");
        }
    }

    /// <summary>Walks to the foot of the flight up, up it and a few steps on over the upstairs floor.</summary>
    public static void Upstairs()
    {
        To(Scenes.FlightUp.lower, 0f);
        To(Scenes.FlightUp.upper + Vector3.right * 3f, 0f);
        Assert.Equal(Scenes.FlightUp.upper.y, Play.Player.transform.position.y, 2);
    }

    /// <summary>Walks from the upstairs floor down the flight to its foot.</summary>
    public static void Downstairs()
    {
        To(Scenes.FlightUp.upper, 0f);
        To(Scenes.FlightUp.lower, 0f);
    }

    /// <summary>Walks up to an item on the floor, looks down at it and picks it up.</summary>
    public static void PickUp(Item item)
    {
        To(item.transform.position);
        LookDown(45f);
        Press("Interact");
        LookDown(-45f);
    }

    /// <summary>Walks up to a door from where the player stands and faces its handle.</summary>
    public static void Approach(Item door)
    {
        Vector3 handle = door.transform.GetChild(0).GetChild(1).position;
        To(handle + (Play.Player.transform.position - handle).normalized * 1f, 0f);
        Face(handle);
        Play.Do("wait 0.05");
    }

    /// <summary>Holds an axis for one frame, as a key pressed and let go.</summary>
    public static void Press(string axis)
    {
        Play.Do("axis " + axis + " 1", "wait 0.02", "axis " + axis + " 0", "wait 0.02");
    }
}
