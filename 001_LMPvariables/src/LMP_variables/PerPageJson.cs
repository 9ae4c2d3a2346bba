/*
 * Wraps a records array of page numbers so that JsonUtility can read a paging reply.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class PerPageGroup
{
    public int pagenum;
}

[System.Serializable]
public class PerPageJson
{
    public List<PerPageGroup> records;
}

}
