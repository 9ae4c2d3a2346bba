using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An object of a DB item that can be shown and hidden; Reset gives it back the state it had at
/// start.
/// </summary>
[Serializable]
public class IVE_Activate
{
    public GameObject g;
    private bool initialState;

    public IVE_Activate(GameObject g)
    {
        this.g = g;
        Init();
    }

    public void Init()
    {
        initialState = g && g.activeSelf;
    }

    public bool IsValid()
    {
        return g != null;
    }

    public void Activate(bool active)
    {
        g.SetActive(active);
    }

    public void Switch()
    {
        g.SetActive(!g.activeSelf);
    }

    public void Reset()
    {
        g.SetActive(initialState);
    }
}

/// <summary>
/// On a DB item: the objects of the item that can be shown and hidden.
/// </summary>
public class IVE_ActivateManager : MonoBehaviour
{
    public List<IVE_Activate> ActivableList = new List<IVE_Activate>();

    void Awake()
    {
        foreach (IVE_Activate a in ActivableList)
        {
            a.Init();
        }
    }
}
