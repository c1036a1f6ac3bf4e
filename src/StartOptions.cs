/*
 * Menu button handlers that load a scene by build index, show or hide the settings panel, and quit
 * the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartOptions : MonoBehaviour
{
   public GameObject SettingsPanel;

   public void StartLevel(int Kakoi)
   {
       SceneManager.LoadScene(Kakoi);
   }

   public void OpenSettings()
   {
       SettingsPanel.SetActive(true);
   }

   public void CloseSettings()
   {
       SettingsPanel.SetActive(false);
   }

   public void ExitApp()
   {
       // Has no effect when running inside the editor.
       Application.Quit();
   }

}
