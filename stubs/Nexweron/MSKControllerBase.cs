// Stand-in for Nexweron MSK (chroma key): the base of the project's MSKController.
using UnityEngine;

namespace Nexweron.Core.MSK
{
    public abstract class MSKControllerBase : MonoBehaviour { }
}
