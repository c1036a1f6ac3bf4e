/*
 * Destroys its own GameObject one second after Realbye is called.
 */
using UnityEngine;

public class audioboom12 : MonoBehaviour
{
    public void Realbye()
    {
        Invoke("buyBuy", 1f);
    }
    public void buyBuy() 
    { 
        Destroy(gameObject); 
    }
}
