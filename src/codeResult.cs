/*
 * Succ hides Chain and fakeBat and shows RealBat. All three references must be assigned.
 */
using UnityEngine;

public class codeResult : MonoBehaviour
{
	public GameObject Chain;
	public GameObject fakeBat;
	public GameObject RealBat;
    
      public void Succ(){
		  fakeBat.SetActive(false);
		  RealBat.SetActive(true);
		  Chain.SetActive(false); 
	  }
}
