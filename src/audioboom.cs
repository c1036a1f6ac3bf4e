/*
 * Each method plays the AudeioS prefab only when the player's HasRashodnik or HasBatareya flag
 * matches that method's condition. The instance is spawned under this object's parent and asked to
 * remove itself.
 */
using UnityEngine;

public class audioboom : MonoBehaviour
{
    public GameObject AudeioS;
    public Inventroy player;
    public GameObject shit;

    public void doSound()
    {
        if (!player.HasRashodnik)
        {
            // The field holds only the latest instance, and each instance removes itself through
            // audioboom12.
            shit=Instantiate(AudeioS,transform.parent.gameObject.transform);
            shit.GetComponent<audioboom12>().Realbye();
        }
       
    }
    public void doSound2()
    {
        if (player.HasRashodnik)
        {
            shit = Instantiate(AudeioS, transform.parent.gameObject.transform);
            shit.GetComponent<audioboom12>().Realbye();

        }
    }
    public void BatdoSound()
    {
        if (!player.HasBatareya)
        {
            shit = Instantiate(AudeioS, transform.parent.gameObject.transform);
            shit.GetComponent<audioboom12>().Realbye();
        }

    }
    public void BatdoSound2()
    {
        if (player.HasBatareya)
        {
            shit = Instantiate(AudeioS, transform.parent.gameObject.transform);
            shit.GetComponent<audioboom12>().Realbye();
        }
    }

}
