using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

public class parts : MonoBehaviour
{
    public Inventroy Player;
    public GameObject itm1;
    bool is1 = false;
    public GameObject itm3;
    bool is2 = false;
    public GameObject itm2;
    bool is3 = false;

    public void Install()
    {
        // Only the first true flag is used per call, so one install colours one item.
        if(Player.isi1)
        {
            itm1.GetComponent<Renderer>().material.color = new Color(0f, 1f, 0f);
            CheckAll();
        }
         else if(Player.isi2)
        {
            itm2.GetComponent<Renderer>().material.color = new Color(0f, 1f, 0f);
            CheckAll();
        }
         else if(Player.isi3)
        {
            itm3.GetComponent<Renderer>().material.color = new Color(0f, 1f, 0f);
            CheckAll();
        }

    }

    public void CheckAll()
    {
        // is1, is2 and is3 are never set in this class, so this check stays false.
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
