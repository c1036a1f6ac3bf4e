/*
 * Logs every collider entering this trigger and makes the spawner's current enemy emit a particle
 * burst when that enemy enters.
 */
using UnityEngine;

public class breakDoor : MonoBehaviour
{   public EnemySpawner spawner;
    void OnTriggerEnter(Collider other) {
        Debug.Log(other.name);
        if(other.gameObject == spawner.CurrentEnemy.gameObject){
            spawner.CurrentEnemy.EmitParticlesBurst();
        }
	}
}
