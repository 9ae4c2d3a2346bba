/*
 * Shows a panel near the mouse with the given text for DisplayForSecs seconds and ignores empty
 * text. Overlapping calls each hide the panel when their own wait ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SoltaBex{

 public class ToolTip : MonoBehaviour
 {

  public int DisplayForSecs = 3;
  public Text ToolTipText;
  public GameObject ToolPanel;
  public Vector3 offset;


  void Start()
  {
   ToolPanel.SetActive(false);
  }

  public void ToolTipInfo(string text){
   if(text != ""){
    StartCoroutine(ShowToolTip(text));
   }
  }

  private IEnumerator ShowToolTip(string text){
   ToolPanel.transform.position = Input.mousePosition + offset;
   ToolPanel.SetActive(true);
   ToolTipText.text = text;
   yield return new WaitForSeconds(DisplayForSecs);
   ToolPanel.SetActive(false);
  }

 }
}
