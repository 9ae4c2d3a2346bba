/*
 * An empty component; IVE_Main declares a static field of this type.
 */
using UnityEngine;

public class IVE_Menu : MonoBehaviour
{
}
