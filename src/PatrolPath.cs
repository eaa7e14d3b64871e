/*
 * Keeps a shared static list of patrol areas for characters to walk between. At scene start each
 * area may also add a random point inside itself to SceneData's stored positions. The static
 * helpers find the nearest area, manage a character's destination queue and pick random points
 * within an area.
 */
using System.Collections.Generic;
using UnityEngine;

public class PatrolPath : MonoBehaviour
{
    public static List<PatrolPath> patrolPaths = new List<PatrolPath>(); // Static version of the list for quick access
    public static SceneData sceneManager;

    public PatrolPath[] pathsLinked = null;
    public Item.ItemIndex room = Item.ItemIndex.Null;

    public bool pathOther = false;

    private void Awake()
    {
        if (sceneManager == null)
        {
            sceneManager = GameObject.FindAnyObjectByType<SceneData>();
        }

		// Unity runs every Awake before any Start among the objects loaded with a scene. Clearing
		// here therefore drops the previous scene's paths without removing the paths that register
		// in Start.
		if (patrolPaths.Count > 0)
		{
			patrolPaths.Clear();
		}
	}

	void Start()
    {
        // PATROL PATH LIST
        patrolPaths.Add(this); // Adds this path into the known path lists

        // PATH STORING FOR THICC WALK
        if (sceneManager && sceneManager.positionsStored.Count < 8 && !sceneManager.roomsLocked[room].locked)
        { // Only some areas, not more than eight, and only in unlocked areas
            if (Random.Range(0, 4) == 0)
            { // 1/4 chance of a position being stored from this position
                sceneManager.positionsStored.Add(PathPositionRandom(this));
            }
        }
    }

    public static void FindClosest(Person character)
    {
        GameManager.instance.timeBreak = 0f;

        // A linear scan that needs at least one registered path. It leaves the character with just
        // the closest path as its only destination.
        PatrolPath pathClosest = patrolPaths[0];
        float lengthClosest = (character.transform.position - pathClosest.transform.position).magnitude;

        for (int i = 1; i < patrolPaths.Count; i++)
        {
            float lengthTemp = (character.transform.position - patrolPaths[i].transform.position).magnitude;

            if (lengthTemp < lengthClosest)
            {
                pathClosest = patrolPaths[i];
                lengthClosest = lengthTemp;
            }
        }

        character.patrolPathsDestination.Clear();
        character.patrolPathsDestination.Add(pathClosest);
    }

    public static void InsertCheck(int index, PatrolPath path, Person character)
    {
        character.patrolPathsDestination.Insert(index, path);

        // The destination queue is trimmed to three entries, so inserting at index 0 pushes the
        // oldest entry out.
        while (character.patrolPathsDestination.Count > 3)
        {
            character.patrolPathsDestination.RemoveAt(3);
        }
    }

    public static Vector3 PathPositionRandom(PatrolPath path)
    {
        // The point is picked within the rectangle that the path's X and Y scale span, on the
        // plane of its right and up axes. For example, an X scale of 4 gives an offset from -2 to
        // 2.
        float sideLengthHalfX = path.transform.localScale.x / 2f;
        float sideLengthHalfY = path.transform.localScale.y / 2f;

        sideLengthHalfX = Random.Range(-sideLengthHalfX, sideLengthHalfX);
        sideLengthHalfY = Random.Range(-sideLengthHalfY, sideLengthHalfY);

        return path.transform.position + path.transform.right * sideLengthHalfX + path.transform.up * sideLengthHalfY;
    }
}
