/*
 * When the player holds the Hasplyonka item, shows three objects; the item isn't spent and the
 * objects are never hidden here.
 */
using UnityEngine;

public class crazyPlyonka : MonoBehaviour
{
    public GameObject Lightse;
    public GameObject Text;
    public GameObject plonk;
    public Inventroy player;
   
   public void TurnOn()
   {
       if(player.Hasplyonka)
       {
           Lightse.SetActive(true);
           Text.SetActive(true);
           plonk.SetActive(true);
       }
   }
}
