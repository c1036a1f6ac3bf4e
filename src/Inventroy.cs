/*
 * Holds the player's item flags and health. Get methods set a flag, show its icon and play the
 * collect animation, while Use methods clear the flag and hide the icon. Other scripts read and
 * clear these public flags directly. Damage and Heal keep Health between 0 and 3, and reaching
 * zero loads scene 3.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Inventroy : MonoBehaviour
{
    public GameObject RashodnikIcon;
    public bool HasRashodnik;
    public bool HasBatareya;
    public GameObject BatareyaIcon;
    public bool Hasplyonka;
    public GameObject PlyonkaIcon;
    public bool isi1;
    public bool isi2;
    public bool isi3;
    /// <summary>
    /// Three Damage calls kill from full health: 3 goes to 2, then to 1, and the third call sets 0
    /// and calls Death.
    /// </summary>
    public int Health = 3;

   
    /// <summary>
    /// Guarded so that a second pickup while one is already held neither replays the animation nor
    /// changes anything. Only one consumable can be carried.
    /// </summary>
    public void GetRashodnik()
    {
        if(HasRashodnik == false)
        {
            
            RashodnikIcon.SetActive(true);
            HasRashodnik = true;
            gameObject.GetComponent<PlayerController>().TriggerAnimation("collect");
            
        }
    }
    
    /// <summary>
    /// Unlike the other pickups, this one has no guard, so each call replays the collect animation.
    /// </summary>
    public void GetPlyonka()
    {
        PlyonkaIcon.SetActive(true);
        Hasplyonka = true;
        gameObject.GetComponent<PlayerController>().TriggerAnimation("collect");
    }
    public void GetBatareya()
    {
        if(HasBatareya == false)
        {
            BatareyaIcon.SetActive(true);
            HasBatareya = true;
            gameObject.GetComponent<PlayerController>().TriggerAnimation("collect");
        }
       
    }
    /// <summary>
    /// The isi flags are read and cleared by parts.Install when a part is installed.
    /// </summary>
    public void GetIsi1()
    {
        if(isi1 == false)
        {
            isi1 = true;
            gameObject.GetComponent<PlayerController>().TriggerAnimation("collect");
        }
    }
    public void GetIsi2()
    {
        if(isi2 == false)
        {
            isi2 = true;
            gameObject.GetComponent<PlayerController>().TriggerAnimation("collect");
        }
    }
    public void GetIsi3()
    {
        if(isi3 == false)
        {
            isi3 = true;
            gameObject.GetComponent<PlayerController>().TriggerAnimation("collect");
        }
    }
    /// <summary>
    /// Use methods don't check the flag themselves; Hungry.Feed and batareyke.Insert check it
    /// before calling.
    /// </summary>
    public void UseRashodnik()
    {
        RashodnikIcon.SetActive(false);
        HasRashodnik = false;
    }
    public void UsePlyonka()
    {
        PlyonkaIcon.SetActive(false);
        Hasplyonka = false;
    }
    public void UseBatareya()
    {
        BatareyaIcon.SetActive(false);
        HasBatareya = false;
    }
    public void Heal()
    {
        // Heals a wounded player (2 health or less) by one, so health never passes the starting 3.
        if (Health <= 2)
        {
            Health = Health + 1;
        }
    }
     /// <summary>
     /// At 2 or more, a hit costs one point and plays the pain animation. At 1 or less, Health
     /// drops to 0 and the scene changes. The AudioSource on this object plays in both cases.
     /// </summary>
     public void Damage()
    {
        if (Health >= 2)
        {
            Health = Health - 1;
            gameObject.GetComponent<PlayerController>().TriggerAnimation("pain");
            gameObject.GetComponent<AudioSource>().Play();
        }
        else
        {


            Health = 0;
            gameObject.GetComponent<AudioSource>().Play();
            Death();
        }
    }
    public void Death()
    {
        // Loads by build index, so reordering scenes in the build settings changes where death
        // leads.
        SceneManager.LoadScene(3);
    }
}
