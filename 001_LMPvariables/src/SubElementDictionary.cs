using System.Collections.Generic;


/// <summary>
/// Data class that holds SubElements.
/// </summary>
public class SubElementDictionary
{
    private Dictionary<string, Constants.SubElement> SubElement;
    public SubElementDictionary()
    {
        SubElement = new Dictionary<string, Constants.SubElement>();
    }

    /// <summary>
    /// Add a value to the data.
    /// </summary>
    /// <param name="id">Id of the element</param>
    /// <param name="subElement">Value of the element</param>
    public bool Add(string id, Constants.SubElement subElement)
    {
        // Duplicate ids are rejected, and the existing entry is kept; the return value is false in
        // that case.
        return SubElement.TryAdd(id, subElement);
    }
    /// <summary>
    /// Clears every value.
    /// </summary>
    public void Clear()
    {
        SubElement.Clear();
    }

    public void ChangeName(string id, string newId)
    {

    }
    /// <summary>
    /// Change the IsChecked value.
    /// </summary>
    /// <param name="id">The id of the element</param>
    /// <param name="newValue">The new value</param>
    public bool ChangeIsChecked(string id, bool newValue)
    {
        // For an unknown id, nothing is changed and false is returned.
        if(!SubElement.ContainsKey(id))
        {
            return false;
        }

        // SubElement is replaced as a whole value rather than edited in place. Only the text after
        // the last '/' is kept as id, so "menu/sub/item" stores "item" while the dictionary key
        // stays the full path.
        Constants.SubElement tempSubElement = new Constants.SubElement
        {
            id = id.Substring(id.LastIndexOf('/') + 1),
            path = SubElement[id].path,
            hasSubMenu = SubElement[id].hasSubMenu,
            isCheckable = SubElement[id].isCheckable,
            isChecked = newValue,
        };

        SubElement[id] = tempSubElement;

        return true;
    }

    public void ChangeIsCheckable(string id, bool newValue)
    {

    }

    /// <summary>
    /// Collect a specific element by id.
    /// </summary>
    /// <param name="id">The id of the element you want to collect.</param>
    /// <returns>The specified element, an element with id "null" if the element is not found.</returns>
    public Constants.SubElement GetSubElement(string id)
    {
        // For an unknown id, a placeholder with id "null" is returned instead of throwing; callers
        // compare the id to detect the miss.
        if (SubElement.ContainsKey(id))
        {
            return SubElement[id];
        }

        return new Constants.SubElement
        {
            id = "null",
            hasSubMenu = false,
            isCheckable = false,
            isChecked = false,
        };
    }
    /// <summary>
    /// Collect ALL elements in an array.
    /// </summary>
    /// <returns>Array of elements.</returns>
    public Constants.SubElement[] GetSubElements()
    {
        // The order follows the dictionary's enumeration order, which is not guaranteed to be
        // insertion order.
        Constants.SubElement[] temp = new Constants.SubElement[SubElement.Count];

        int index = 0;

        foreach (var subEle in SubElement)
        {
            temp[index] = subEle.Value;
            index++;
        }

        return temp;
    }
}
