using UnityEngine;
using UnityEngine.SceneManagement;

public class StartOptions : MonoBehaviour
{
   public void StartLevel(int Kakoi)
   {
       // Kakoi is a build index.
       SceneManager.LoadScene(Kakoi);
   }

   public void OpenSettings()
   {
   }

   public void CloseSettings()
   {
   }

   public void ExitApp()
   {
       Application.Quit();
   }

}
