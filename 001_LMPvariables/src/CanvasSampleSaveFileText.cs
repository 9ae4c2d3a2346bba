using UnityEngine;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
	// Public reference to the UI text component so we can assign it in the inspector
	public Text output;
	public void OnPointerDown (PointerEventData eventData)
	{
	}

	void Start()
	{
		// OnClick is added here in code, so also wiring it in the inspector would run it twice per
		// click.
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	// Attach this function to the UI Buttons OnClick() event in the inspector.
	public void OnClick()
	{
		var path = SFB.StandaloneFileBrowser.SaveFilePanel("Title", "", "sample", "txt");
		// A null or empty result from the panel skips the write.
		if (!string.IsNullOrEmpty (path)) {
			File.WriteAllText (path, _data);
		}
    }

	private string _data = "Example text created by StandaloneFileBrowser";
}
