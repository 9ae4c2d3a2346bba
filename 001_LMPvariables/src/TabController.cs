/*
 * Manages tabs, each a button paired with a container. Only the selected tab's container is
 * displayed, and its button carries CustomTabButton--selected instead of CustomTabButton. Clicks
 * and OpenTab both go through TriggerTab, which matches tabs by button name and records the index
 * in LastTabTrigged. Other methods hide, show, enable or query buttons and containers by index;
 * indices at or beyond the tab count log a warning and are ignored.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class TabController
{
    #region Varibles
    public int LastTabTrigged { get; protected set; }

    private readonly (Button btn, VisualElement container)[]tabs;
    #endregion

    #region Constructors

    public TabController(params (Button btn, VisualElement container)[] tabs)
    {
        this.tabs = tabs;

        // With no tabs, no callbacks are registered and the tabs[0] setup below is skipped.
        if (tabs.Length == 0)
            return;

        foreach (var tab in tabs)
        {
            var b = tab.btn;

            tab.container.style.display = DisplayStyle.None;

            b.RegisterCallback<ClickEvent>(evt =>
            {
                Button target = evt.target as Button;

                TriggerTab(ref target);
            });
        }

        // The first tab starts open, which agrees with LastTabTrigged's default of 0.
        tabs[0].container.style.display = DisplayStyle.Flex;

        tabs[0].btn.RemoveFromClassList("CustomTabButton");
        tabs[0].btn.AddToClassList("CustomTabButton--selected");
    }
    #endregion

    public void OpenTab(int index)
    {
        if (index >= tabs.Length)
        {
            Debug.LogWarning($"Tab con indice {index} non trovato");
            return;
        }

        var btn = tabs[index].btn;
        TriggerTab(ref btn);
    }

    public void DisableTab(int index)
    {
        if (index >= tabs.Length)
        {
            Debug.LogWarning($"Tab con indice {index} non trovato");
            return;
        }

        // Only the button is hidden; its container keeps its current display state.
        tabs[index].btn.style.display = DisplayStyle.None;
    }

    public void EnableTab(int index)
    {
        if (index >= tabs.Length)
        {
            Debug.LogWarning($"Tab con indice {index} non trovato");
            return;
        }

        tabs[index].btn.style.display = DisplayStyle.Flex;
    }

    public void SetEnabledTab(int index, bool mode)
    {
        if(index >= tabs.Length)
        {
            Debug.LogWarning($"Tab con indice {index} non trovato");
            return;
        }

        tabs[index].btn.SetEnabled(mode);
    }

    public bool GetEnabledTab(int index)
    {
        if (index >= tabs.Length)
        {
            Debug.LogWarning($"Tab con indice {index} non trovato");
            return false;
        }

        return tabs[index].btn.enabledSelf;
    }

    /// <summary>
    /// Returns the index of the first tab whose button is itself enabled, or -1 if none is.
    /// </summary>
    public int GetEnabledTab()
    {
        for (int i = 0;i< tabs.Length;i++)
        {
            if (tabs[i].btn.enabledSelf)
                return i;
        }

        return -1;
    }

    public void HideTabContainers()
    {
        foreach (var tab in tabs)
        {
            tab.container.style.display = DisplayStyle.None;
        }
    }

    public void ShowTabContainers()
    {
        foreach (var tab in tabs)
        {
            tab.container.style.display = DisplayStyle.Flex;
        }

        // Re-hides every container except the last selected one, so the net result is that tab
        // shown again, not all of them.
        OpenTab(LastTabTrigged);
    }

    public bool TabButtonsHide => tabButtonsHide();
    /// <summary>
    /// Reads the inline style, not the resolved one, and is true only when no button's inline
    /// visibility is Visible.
    /// </summary>
    private bool tabButtonsHide()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            if (tabs[i].btn.style.visibility == Visibility.Visible)
                return false;
        }

        return true;
    }

    public void HideTabButtons()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].btn.style.visibility = Visibility.Hidden;
        }
    }

    public void ShowTabButtons()
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].btn.style.visibility = Visibility.Visible;
        }
    }

    private void TriggerTab(ref Button btn)
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            // Matching is by button name, so buttons sharing a name open together and
            // LastTabTrigged takes the last match.
            tabs[i].container.style.display = btn.name == tabs[i].btn.name ? DisplayStyle.Flex : DisplayStyle.None;

            tabs[i].btn.RemoveFromClassList("CustomTabButton--selected");
            tabs[i].btn.AddToClassList("CustomTabButton");

            if (btn.name == tabs[i].btn.name)
                LastTabTrigged = i;
        }

        // Runs after the loop has reset every button, so only the triggered one ends up selected.
        btn.RemoveFromClassList("CustomTabButton");
        btn.AddToClassList("CustomTabButton--selected");
    }
}
