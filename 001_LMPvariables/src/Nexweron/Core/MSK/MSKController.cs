/*
 * Declares a concrete controller that adds no members, inheriting everything from
 * MSKControllerBase.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Nexweron.Core.MSK
{
    public class MSKController : MSKControllerBase
    {

    }

}
