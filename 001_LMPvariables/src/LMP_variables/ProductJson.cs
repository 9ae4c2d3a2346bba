/*
 * Serializable shape for reading a product list with JsonUtility; each ProductsGroup is one
 * product, with price and discount read as floats.
 */
using System.Collections.Generic;
using UnityEngine;
using LMP_Settings;

namespace LMP_variables{
[System.Serializable]
public class ProductsGroup
{
    public int id;
    public string product;
    public string description;
    public int active;
    public int isSub;
    public int SubT;
    public float price;
    public float discount;
}

[System.Serializable]
public class ProductJson
{
    public List<ProductsGroup> records;
}

}
