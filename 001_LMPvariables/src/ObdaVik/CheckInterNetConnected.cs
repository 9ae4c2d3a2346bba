/*
 * Polls the settings' site URL in a loop. Each pass sends one request and sets newstatus and
 * newisDone both true when there is no error, or both false otherwise. It then waits CheckTimer
 * seconds and starts the next pass.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Net.Sockets;
using UnityEngine.Networking;

namespace ObdaVik{
    public class CheckInterNetConnected : MonoBehaviour
    {
     public float CheckTimer = 5.0f;
     public static CheckInterNetConnected Instance;

     public bool newstatus = false;
     public bool newisDone = false;

     public GameObject noInternetConnection;

     /// <summary>
     /// Keeps the first instance across scene loads and destroys any later copy, so Instance refers
     /// to one surviving object.
     /// </summary>
     void Awake()
     {
      if(Instance == null)
      {
       DontDestroyOnLoad(gameObject);
       Instance = this;
      }
      else if(Instance != this)
      {
       Destroy(gameObject);
      }
     }

     void Start()
     {
      CheckConnection();
     }

     void CheckConnection()
     {
      StartCoroutine(CheckInternetConnection());
     }

     private IEnumerator CheckInternetConnection()
     {
      UnityWebRequest request = new UnityWebRequest(LMP_Settings.Default_Settings.Instance.SiteToPostURL);
      yield return request.SendWebRequest();
      if(request.error != null)
      {
       newstatus = false;
       newisDone = false;
      }
      else
      {
       newstatus = true;
       newisDone = true;
      }
      yield return new WaitForSeconds(CheckTimer);
      CheckConnection();
     }
    }
}
