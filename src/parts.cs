/*
 * Each Install places one collected part, checking isi1, isi2 and isi3 in that order, colours its
 * object green and clears the player's flag. Once all three local flags are set, it loads scene 4.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class parts : MonoBehaviour
{
    public Inventroy Player;
    public GameObject itm1;
    bool is1 = false;
    public GameObject itm3;
    bool is2 = false;
    public GameObject itm2;
    bool is3 = false;

    /// <summary>
    /// Only one part is installed per call, even when several are held, so repeated interactions
    /// install the rest.
    /// </summary>
    public void Install()
    {
        if(Player.isi1)
        {
            // Reading .material gives this renderer its own material instance, so other objects
            // that share the material keep their colour.
            itm1.GetComponent<Renderer>().material.color = new Color(0f, 1f, 0f);
            is1 = true;
            Player.isi1 = false;
            CheckAll();
        }
         else if(Player.isi2)
        {
            itm2.GetComponent<Renderer>().material.color = new Color(0f, 1f, 0f);
            is2 = true;
            Player.isi2 = false;
            CheckAll();
        }
         else if(Player.isi3)
        {
            itm3.GetComponent<Renderer>().material.color = new Color(0f, 1f, 0f);
            is3 = true;
            Player.isi3 = false;
            CheckAll();
        }

    }

    public void CheckAll()
    {
        if(is1 && is2 && is3)
        {
            FinishM();
        }
    }
    public void FinishM()
    {
        SceneManager.LoadScene(4);
    }
}
