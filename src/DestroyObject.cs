using UnityEngine;

public class DestroyObject : MonoBehaviour
{
   public Inventroy player;
   /// <summary>
   /// Hides this pickup only while the player has no supply yet, so a second one stays in the
   /// world.
   /// </summary>
   public void DestroyRashodnik()
   {
       if(player.HasRashodnik == false)
       {
           gameObject.SetActive(false);
       }
   }
   public void DestroyBatareyka()
   {
       if(player.HasBatareya == false)
       {
           gameObject.SetActive(false);
       }
   }
   
}
