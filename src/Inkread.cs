/*
 * A component whose Start and Update are empty, so it does nothing at runtime.
 */
using UnityEngine;
using Ink.Runtime;
using TMPro;

public class Inkread : MonoBehaviour
{
    
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
