/*
 * Logs a message and closes the application when Quit is called.
 */
using UnityEngine;

public class ExitGame : MonoBehaviour
{
    public void Quit()
    {
        Debug.Log("Игра закрывается...");
        Application.Quit();
    }
}
