using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Empty MonoBehaviour with no behaviour of its own.
/// </summary>
public class UI_WindowController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
