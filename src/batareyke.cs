/*
 * A battery socket with three slots filled in order. Each Insert spends the player's held battery
 * on the next empty slot. The first insert also hides four gate objects and plays their sound, and
 * the third loads scene 4. Hungry reads firs to begin draining.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class batareyke : MonoBehaviour
{
    public GameObject[] Slots;
    public bool firs;
    public bool secn;
    public bool thir;
    public Inventroy player;
    public GameObject[] Vorota;
    public AudioSource VorotaGromk;

    public void Insert()
    {
        if(player.HasBatareya)
        {
            player.gameObject.GetComponent<PlayerController>().TriggerAnimation("collect");
            // Slots fill strictly in the order first, second, third. The code needs at least three
            // Slots and four Vorota entries.
            if(firs == false)
            {
                firs = true;
                Slots[0].SetActive(true);
                player.UseBatareya();
                Vorota[0].SetActive(false);
                Vorota[1].SetActive(false);
                Vorota[2].SetActive(false);
                Vorota[3].SetActive(false);
                VorotaGromk.Play();
            }
             else if(secn == false)
            {
                
                secn = true;
                Slots[1].SetActive(true);
                player.UseBatareya();
            }
            else if(thir == false)
            {
                
                thir = true;
                Slots[2].SetActive(true);
                player.UseBatareya();
                DONE();
            }


        }

    }
    public void DONE()
    {
        
        SceneManager.LoadScene(4);
    }
}
