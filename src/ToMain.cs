/*
 * Loads scene build index 1 after a fixed delay counted from Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;

public class ToMain : MonoBehaviour
{
    public VideoPlayer player;
    void Start()
    {
        // Invoke looks up NextScene by its name string, so renaming that method stops the scene
        // change without any error.
        Invoke("NextScene", 14.1f);
    }
    public void NextScene()
    {
        SceneManager.LoadScene(1);
    }
}
