/*
 * Teleports the player between two waypoints and shows or hides a group of interactable objects.
 * EnterD moves the player to whichever waypoint is farther away, and OpenUp and CloseDown toggle
 * the interactibles object.
 */
using UnityEngine;

public class doors : MonoBehaviour
{
    public GameObject player;
    public Transform way1;
    public Transform way2;
    public Transform nextWay;
    public GameObject interactibles;

    void Start()
     {
		nextWay=way1;
	 }
	 public void EnterD(){
        Transform entityTransform = player.transform;
        float distToWay1 = (way1.position - entityTransform.position).sqrMagnitude;
        float distToWay2 = (way2.position - entityTransform.position).sqrMagnitude;
        // The farther waypoint is chosen, so a player next to way1 arrives at way2 and the other
        // way round. Equal distances pick way2.
        Transform targetWay = (distToWay1 > distToWay2) ? way1 : way2;
        if (player.TryGetComponent<CharacterController>(out var playerCC))
        {
            // The CharacterController is disabled during the move because an enabled controller
            // would override the direct position change. SyncTransforms updates physics before the
            // controller is turned back on.
            playerCC.enabled = false;
            RestrictedZone.ClearAllPlayerZones();
            entityTransform.SetPositionAndRotation(targetWay.position, targetWay.rotation);
            Physics.SyncTransforms();
            playerCC.enabled = true;
        }
        else
        {
            entityTransform.SetPositionAndRotation(targetWay.position, targetWay.rotation);
        }
    }
	 
	 public void OpenUp(){
		interactibles.SetActive(true);
	 }
	  public void CloseDown(){
		interactibles.SetActive(false);
	 }
}
