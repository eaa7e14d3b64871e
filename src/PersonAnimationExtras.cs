/*
 * Swings the objects in animateObject back and forth by adding a scaled rotation to their starting
 * local angles every frame. A time value runs between 0 and 1, reversing at each end through the
 * sign of timeMultiplier, and resets to 0 while the Person is crouching or out of play. While
 * active and its first audio source is silent, it asks the Person for move event 2.
 */
using UnityEngine;

public class PersonAnimationExtras : MonoBehaviour
{
    private Person person;
    public GameObject[] animateObject;
    private Vector3[] eulerAnglesFixed;

    public Vector3 rotationAngles = Vector3.zero;
    public float timeMultiplier = 1f;

    private float time = 0f;

    private void Awake()
    {
        person = TryGetComponent<Person>(out person) ? person : null;

        // Starting angles are captured once; LateUpdate restores them each frame so offsets never
        // build up.
        eulerAnglesFixed = new Vector3[animateObject.Length];
        for (int i= 0; i < eulerAnglesFixed.Length; i++)
        {
            eulerAnglesFixed[i] = animateObject[i].transform.localEulerAngles;
        }
    }

    private void LateUpdate()
    {
        bool skip = false;
        if (person.IsCrouchActive || !person.IsActiveInPlay)
        {
            skip = true;
        }
        else
        if (!person.audioSource[0].isPlaying)
        {
            person.NewEventMove(2);
        }

        time += Time.deltaTime * timeMultiplier;

        if (skip)
        {
            time = 0f;
        }
        else
        if (time >= 1f)
        {
            time = 1f;
            // A negative multiplier makes time fall back toward 0, where Negate(false) turns it
            // positive again.
            Negate(true);
        }
        else
        if (time <= 0f)
        {
            time = 0f;
            Negate(false);
        }
        

        for (int i = 0; i < animateObject.Length; i++)
        {
            float timeSpecific = time;
            // The second object gets mirrored y and z offsets, e.g. rotationAngles.y 30 at time
            // 0.5 gives +15 and -15.
            if (i == 1)
            {
                timeSpecific = -timeSpecific;
            }

            animateObject[i].transform.localEulerAngles = eulerAnglesFixed[i];
            animateObject[i].transform.localEulerAngles = new Vector3(
            animateObject[i].transform.localEulerAngles.x + (rotationAngles.x * time),
            animateObject[i].transform.localEulerAngles.y + (rotationAngles.y * timeSpecific),
            animateObject[i].transform.localEulerAngles.z + (rotationAngles.z * timeSpecific)
                );
        }
    }

    // used to easily change the Sign for 'timeMultiplier' value
    private void Negate(bool negate = false)
    {
        // Zero is never flipped, so the swing stays stopped.
        if ((!negate && timeMultiplier < 0)
        || (negate && timeMultiplier > 0))
        {
            timeMultiplier = -timeMultiplier;
        }
    }
}
