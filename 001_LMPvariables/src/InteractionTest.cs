/*
 * Unity component whose only method, Start, has an empty body.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InteractionTest : MonoBehaviour
{
    void Start()
    {
        
    }
}
