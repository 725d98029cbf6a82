/*
 * Entry object whose Start loads the scene named "PlayScene" straight away.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Setup : MonoBehaviour
{
    void Awake ()
    {
    }

    void Start ()
    {
        GoToPlayScene();
    }

    void GoToPlayScene()
    {
        SceneManager.LoadScene("PlayScene");
    }

    void Update ()
    {
        
    }
}
