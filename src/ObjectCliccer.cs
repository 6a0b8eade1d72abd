/*
 * Hides the assigned panel at start and shows it when this object's collider receives a mouse
 * click.
 */
using UnityEngine;

public class ObjectCliccer : MonoBehaviour
{
    [SerializeField]
    private GameObject uiPanel;

    private void Start()
    {
        if (uiPanel != null)
        {
            uiPanel.SetActive(false);
        }
    }

    private void OnMouseDown()
    {
        if (uiPanel != null)
        {
            uiPanel.SetActive(true);
        }
    }
}
