// Stand-in for the Simple Helvetica asset (Pepwuper): 3D text; holds its text, builds no letters.
using UnityEngine;

public class SimpleHelvetica : MonoBehaviour
{
    public string Text = "";
}
