using System;
using System.IO;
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
        Do("click UserInterfaceManager.StartGame 0", "wait 0.3", "click UserInterfaceManager.ModelSelect " + predator, "click UserInterfaceManager.StartGame 1", "wait 0.5");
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
