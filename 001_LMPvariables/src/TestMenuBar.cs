/*
 * Test harness for a UI Toolkit menu bar. On Start it finds a text field and a set of buttons in
 * the sibling UIDocument, builds fixed id lists, and registers a click callback on each button
 * that forwards the text field's current value to the MenuBarController. Add-style buttons split
 * that value on '/' into a path list and pass along a list of voice ids to insert. The other
 * buttons pass the raw text. StampaMessaggio matches the UnityEvent<Constants.SubElement>
 * signature, so it can act as a listener that logs the clicked entry's id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class TestMenuBar : MonoBehaviour
{
    /// <summary>
    /// Taken from this GameObject in Start, so a UIDocument component must be on the same object.
    /// </summary>
    private UIDocument document;
    [SerializeField]
    private MenuBarController controller;
    [SerializeField]
    private UnityEvent<Constants.SubElement> evento;
    private TextField text;
    private Button add;
    private Button remove;
    private Button disable;
    private Button enable;
    private Button addSubMenu;
    private Button noSubMenu;
    private Button yesSubMenu;
    private Button notChecked;
    private Button yesChecked;
    private Button notCheckable;
    private Button yesCheckable;
    private Button addVoices;
    private Button addEvent;
    private Button removeEvent;

    // Start is called before the first frame update
    void Start()
    {
        document = GetComponent<UIDocument>();
        
        // Q returns null when no element has that name and type, and a null here would throw
        // inside the callbacks when they read text.value.
        text = document.rootVisualElement.Q<TextField>("textF");
        
        // Each name must match an element in the UXML; a missing button makes its RegisterCallback
        // call below throw and stops the rest of Start.
        add = document.rootVisualElement.Q<Button>("add");
        remove = document.rootVisualElement.Q<Button>("remove");
        disable = document.rootVisualElement.Q<Button>("disable");
        enable = document.rootVisualElement.Q<Button>("enable");
        addSubMenu = document.rootVisualElement.Q<Button>("addSub");
        noSubMenu = document.rootVisualElement.Q<Button>("noSubmenu");
        yesSubMenu = document.rootVisualElement.Q<Button>("yesSubmenu");
        notChecked = document.rootVisualElement.Q<Button>("notChecked");
        yesChecked = document.rootVisualElement.Q<Button>("yesChecked");
        notCheckable = document.rootVisualElement.Q<Button>("notCheckable");
        yesCheckable = document.rootVisualElement.Q<Button>("yesCheckable");
        addVoices = document.rootVisualElement.Q<Button>("addvoices");
        addEvent = document.rootVisualElement.Q<Button>("addEvent");
        removeEvent = document.rootVisualElement.Q<Button>("removeEvent");


        List<string> listaMenuVoice = new List<string>();
        List<string> listaSubMenuVoice = new List<string>();
        List<string> listaElementId = new List<string>();

        // The ids of these three entries become the voices added by the add and addVoices buttons.
        Constants.SubElement[] subMenuVoices =
        {
            new ()
            {
                id = "ProvaUno",
                hasSubMenu = false,
                isCheckable = true,
                isChecked = true,
                isDisabled = false
            },
            new ()
            {
                id = "ProvaDue",
                hasSubMenu = false,
                isCheckable = false,
                isChecked = false,
                isDisabled = false
            },
            new ()
            {
                id = "ProvaTre",
                hasSubMenu = true,
                isCheckable = true,
                isChecked = true,
                isDisabled = false
            }
        };
             
        // The ids of these four entries become the voices added by the addSubMenu button.
        Constants.SubElement[] subMenuVoices2 =
        {
            new ()
            {
                id = "ProvaQuattro",
                hasSubMenu = false,
                isCheckable = true,
                isChecked = true,
                isDisabled = false
            },
            new ()
            {
                id = "ProvaCinque",
                hasSubMenu = false,
                isCheckable = true,
                isChecked = true,
                isDisabled = false
            },
            new ()
            {
                id = "ProvaSei",
                hasSubMenu = false,
                isCheckable = true,
                isChecked = true,
                isDisabled = false
            },
            new ()
            {
                id = "ProvaSette",
                hasSubMenu = false,
                isCheckable = true,
                isChecked = true,
                isDisabled = false
            }
        };
        
        // Four top-level elements with empty paths and no sub-elements; only their ids are copied,
        // into listaElementId.
        Constants.Element[] subMenus =
        {
            new ()
            {
                id = "altro1",
                isDisabled = false,
                path = "",
                subElements = null
            },
            new ()
            {
                id = "altro2",
                isDisabled = false,
                path = "",
                subElements =  null
            },
            new ()
            {
                id = "altro3",
                isDisabled = false,
                path = "",
                subElements =  null
            },
            new ()
            {
                id = "altro4",
                isDisabled = false,
                path = "",
                subElements =  null
            },
        };

        // Only the id strings go to the controller, so the other flags set above never reach it
        // through these lists.
        foreach (var element in subMenuVoices)
        {
            listaMenuVoice.Add(element.id);
        }
        
        foreach (var element in subMenuVoices2)
        {
            listaSubMenuVoice.Add(element.id);
        }

        foreach (var element in subMenus)
        {
            listaElementId.Add(element.id);
        }

      // text.value is read when the click happens, not when Start runs, so each press uses
      // whatever is typed at that moment.
      remove.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.Remove(ConvertToList(text.value));
      });
        
      add.RegisterCallback<ClickEvent>((evt) => 
      {
          // Typing "File/Edit" sends the path ["File", "Edit"] together with ProvaUno, ProvaDue
          // and ProvaTre.
          controller.Add(ConvertToList(text.value), listaMenuVoice);
      });
      
      addSubMenu.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.Add(ConvertToList(text.value), listaSubMenuVoice);
      });
      
       disable.RegisterCallback<ClickEvent>((evt) => 
      {
          // Unlike the add and remove buttons, the toggle buttons pass the text unsplit, so any
          // '/' stays inside the single string.
          controller.DisableVoice(text.value);
      });
      
      enable.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.EnableVoice(text.value);
      });
      
       noSubMenu.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.DisableSubMenu(text.value);
      });
      
      yesSubMenu.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.EnableSubMenu(text.value);
      });
      
     notChecked.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.DisableIsChecked(text.value);
      });
      
      yesChecked.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.EnableIsChecked(text.value);
      });
      
      notCheckable.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.DisableIsCheckable(text.value);
      });
      
      yesCheckable.RegisterCallback<ClickEvent>((evt) => 
      {
          controller.EnableIsCheckable(text.value);
      });
      
      addVoices.RegisterCallback<ClickEvent>((evt) => 
      {
          // Sends the same path and voice list as the add button.
          controller.Add(ConvertToList(text.value), listaMenuVoice);
      });

      addEvent.RegisterCallback<ClickEvent>((evt) =>
      {
          // Passes the serialized event as a whole, so the listeners it carries are the ones set
          // on this component.
          controller.AddEventOnClick(text.value,evento);
      });
      
      removeEvent.RegisterCallback<ClickEvent>((evt) =>
      {
          controller.RemoveEventOnClick(text.value);
      });
    }

    /// <summary>
    /// Splits on every '/' and keeps empty pieces: "A/B" gives ["A", "B"], "A" gives ["A"], and
    /// "A/" gives ["A", ""].
    /// </summary>
    private List<string> ConvertToList(string text)
    {
       return text.Split('/').ToList();
    }

   /// <summary>
   /// Logs the id of the entry passed in, for example "hai cliccato: ProvaUno".
   /// </summary>
   public void StampaMessaggio(Constants.SubElement subElement)
   {
       Debug.Log("hai cliccato: " + subElement.id);
   }
}
