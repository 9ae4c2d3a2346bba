using UnityEngine;

/// <summary>
/// The scene's 3D title ("TextController"): the Simple Helvetica text on the same object, placed by its
/// transform.
/// </summary>
public class SimpleHelveticaController : MonoBehaviour
{
    public SimpleHelvetica SimpleHelvetica => GetComponent<SimpleHelvetica>();

    public void Text(string text) => SimpleHelvetica.Text = text;

    public void Position(Vector3 position) => transform.position = position;

    public void Rotation(Vector3 eulerAngles) => transform.eulerAngles = eulerAngles;

    public void Scale(Vector3 scale) => transform.localScale = scale;
}
