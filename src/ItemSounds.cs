/*
 * Plays the impact sound of the Item on the same object whenever it collides, once game time
 * reaches 4. The collider is passed as the listener when it is tagged Prey.
 */
using UnityEngine;

public class ItemSounds : MonoBehaviour
{
    Item item;



    private void Awake()
    {
        item = GetComponent<Item>();
    }

    // Used for any item that may make noise on impact
    private void OnCollisionEnter(Collision collision)
    {
        if (!(GameManager.instance.sceneData.gameTime < 4f))
        {
            Person person = null;

            if (collision.transform.CompareTag("Prey"))
            {
                person = collision.transform.GetComponent<Person>();
            }
            
            item.SoundImpact(person);
        }
    }
}
