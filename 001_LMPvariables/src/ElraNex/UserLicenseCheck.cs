/*
 * Gates entry to the app behind an online license check and loads the target scene once a license
 * is accepted. Start reads the cached license state from PlayerPrefs and decides whether the
 * stored key is still before its subscription end. It then takes one of four paths: revalidate
 * online, show the error panel, load the game, or show the login form. Both online routines post
 * the form fields through CreateCheckUserLicenseRequest, parse a semicolon-separated reply,
 * persist timestamps to PlayerPrefs and hand off to LoadGameRoutine. A thread-pool spinner loop
 * runs during a request and stops when the shared CancellationTokenSource is cancelled; its isBusy
 * flag makes a second check started meanwhile return at once.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace ElraNex
{
    public class UserLicenseCheck : MonoBehaviour
    {
        /// <summary>
        /// Used only to ask for the yes/no confirmation before a reset.
        /// </summary>
        private readonly WinMessageBox wmb = new();

        /// <summary>
        /// Base URL: "checkuserlicense.php" is appended by plain concatenation, and its host is
        /// also what IsApiReachable probes.
        /// </summary>
        [Header("Your Site Info")] public string SiteToPostURL;

        public string hiddenKey;
        /// <summary>
        /// Holds the split reply of the most recent check, refreshed by both routines.
        /// </summary>
        public string[] debugText;
        [HideInInspector] public string LicenseKey;

        /// <summary>
        /// Start maps each mode to seconds in checklicensetimer; with None, the online routines
        /// skip all time bookkeeping after a valid reply.
        /// </summary>
        public enum SubscriptionEnum
        {
            None,
            CheckDaily,
            CheckEveryWeek,
            CheckEveryMonth,
            CheckEveryHour,
            CheckEveryMin
        }

        [Tooltip(
            "Use in offline mode ( This will check the license once online before only checking offline )")]
        public bool UseOfflineSubscription;

        /// <summary>
        /// False at the start of each run; Start's expired branch and the first
        /// CheckUserSubscription with UseOfflineSubscription on set it, after which the guards
        /// testing it for false no longer pass.
        /// </summary>
        private bool UseOfflineMode;

        [Tooltip("This can be used on all License Types!!")]
        public SubscriptionEnum subscriptionCheck;

        /// <summary>
        /// Unix seconds captured once in Start and not refreshed, so later comparisons against
        /// subendtime use the start time.
        /// </summary>
        public long subtimenow;
        /// <summary>
        /// Subscription end in Unix seconds, taken from the third reply field; 0 when never stored,
        /// which makes subtimenow &gt;= subendtime true.
        /// </summary>
        public int subendtime;
        public int productID;
        /// <summary>
        /// Unix seconds of the last successful check; 0 means never checked and disables the
        /// reachability clause in Start.
        /// </summary>
        public int licenseLastChecked;
        /// <summary>
        /// Unix seconds at which the next check is due; 0 disables the due-time clause in Start.
        /// </summary>
        public int licenseNextChecked;
        /// <summary>
        /// 1 when a key is cached and its end time is still ahead, else 0; CheckUserLicenseRoutine
        /// also sets it to 1 on success.
        /// </summary>
        [HideInInspector] public int licensevalid;

        [Header("Main Camera")] [SerializeField]
        private GameObject MainCamera;

        [Header("UI Documents")] public UIDocument FormDocument;
        public UIDocument ErrorDocument;

        [Header("Redirect Option")] public bool LoadScene;
        public string LoadSceneName;

        /// <summary>
        /// Seconds accumulated by Update since the last periodic check.
        /// </summary>
        [HideInInspector] public float mytimer;
        /// <summary>
        /// Check interval in seconds, for example CheckDaily gives 24*60*60 = 86400; it stays 0
        /// when subscriptionCheck is None.
        /// </summary>
        [HideInInspector] public int checklicensetimer;

        private VisualElement FormRootContainer;
        private TextField UsernameField;
        private TextField PasswordField;
        private TextField LicenseField;
        private Button ValidateButton;
        private Label ValidateButtonSpinner;
        /// <summary>
        /// Original caption, restored when the spinner stops.
        /// </summary>
        private string ValidateButtonTemplate;

        private VisualElement ErrorRootContainer;
        private Label ValidationErrorLabel;
        private Button RetryValidationButton;
        private Button ExitApplicationButton;

        #region Validation Busy
        /// <summary>
        /// Cancelling it ends the spinner loop, which then disposes and replaces it so the next
        /// request gets a fresh token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Set while a spinner run is active; both check routines return at once when it is true.
        /// </summary>
        private bool isBusy;
        #endregion

        /// <summary>
        /// Opens a TCP connection to the URL's host on port 443 with one-second send and receive
        /// timeouts; Connect runs synchronously on the calling thread, and any exception, including
        /// a malformed URL, gives false.
        /// </summary>
        public bool IsApiReachable
        {
            get
            {
                TcpClient tcpClient = new()
                {
                    SendTimeout = 1000,
                    ReceiveTimeout = 1000
                };
                try
                {
                    tcpClient.Connect(new Uri(SiteToPostURL).DnsSafeHost, 443);
                    return tcpClient.Connected;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    // Disposed whether or not the connection succeeded.
                    tcpClient.Dispose();
                }
            }
        }

        private void Start()
        {
            Application.targetFrameRate = 120;
            cancellationTokenSource = new CancellationTokenSource();
            // UQuery returns null for a missing name, so each of these element names must exist in
            // the UXML or the calls after them throw.
            FormRootContainer = FormDocument.rootVisualElement.Q<VisualElement>("root");
            UsernameField = FormDocument.rootVisualElement.Q<TextField>("username_field");
            PasswordField = FormDocument.rootVisualElement.Q<TextField>("password_field");
            LicenseField = FormDocument.rootVisualElement.Q<TextField>("license_field");
            ValidateButton = FormDocument.rootVisualElement.Q<Button>("validate_btn");
            ValidateButton.RegisterCallback<ClickEvent>(
                evt => { ValidateLicense(); },
                TrickleDown.NoTrickleDown
                );
            ValidateButtonSpinner = FormDocument.rootVisualElement.Q<Label>("validate_spinner");
            ValidateButtonSpinner.style.display = DisplayStyle.None;
            // Captured before the spinner ever clears the text so it can be put back.
            ValidateButtonTemplate = ValidateButton.text;

            ErrorRootContainer = ErrorDocument.rootVisualElement.Q<VisualElement>("root");
            ValidationErrorLabel = ErrorDocument.rootVisualElement.Q<Label>("validation-error_label");
            RetryValidationButton = ErrorDocument.rootVisualElement.Q<Button>("retry_btn");
            RetryValidationButton.RegisterCallback<ClickEvent>(OnRetryValidationButtonClicked, TrickleDown.NoTrickleDown);
            ExitApplicationButton = ErrorDocument.rootVisualElement.Q<Button>("close_btn");
            ExitApplicationButton.RegisterCallback<ClickEvent>(OnExitApplicationButtonClicked, TrickleDown.NoTrickleDown);

            // Both panels stay hidden until the branch at the end of Start picks one.
            ErrorRootContainer.style.display = DisplayStyle.None;
            FormRootContainer.style.display = DisplayStyle.None;

            // Overrides any value set in the Inspector.
            LoadSceneName = "IVE_PLAYER_2";

            // GetInt yields 0 for a missing key, which the checks below read as never checked.
            licenseLastChecked = PlayerPrefs.GetInt("licenseLastChecked");
            licenseNextChecked = PlayerPrefs.GetInt("licenseNextChecked");
            UsernameField.value = PlayerPrefs.GetString("licenseUsername");
            PasswordField.value = PlayerPrefs.GetString("licensePassword");
            // The form is prefilled from the raw stored key while LicenseKey comes from
            // "licensekey"; SaveUserLicense writes the same text to both.
            LicenseField.value = PlayerPrefs.GetString("NoEnCodelicensekey");
            LicenseKey = PlayerPrefs.GetString("licensekey");

            subtimenow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            subendtime = PlayerPrefs.GetInt("licensesubendtime");

            if (subscriptionCheck != SubscriptionEnum.None)
            {
                // Example: CheckEveryWeek gives 7*24*60*60 = 604800 seconds.
                checklicensetimer = subscriptionCheck switch
                {
                    SubscriptionEnum.CheckEveryMin => 60,
                    SubscriptionEnum.CheckEveryHour => 3600,
                    SubscriptionEnum.CheckDaily => 24 * 60 * 60,
                    SubscriptionEnum.CheckEveryWeek => 7 * 24 * 60 * 60,
                    SubscriptionEnum.CheckEveryMonth => 30 * 24 * 60 * 60,
                    _ => 0,
                };

                _ = subscriptionCheck switch
                {
                    SubscriptionEnum.CheckEveryMin => licenseLastChecked + checklicensetimer,
                    SubscriptionEnum.CheckEveryHour => licenseLastChecked + checklicensetimer,
                    SubscriptionEnum.CheckDaily => licenseLastChecked + (24 * 60 * 60),
                    SubscriptionEnum.CheckEveryWeek => licenseLastChecked + (7 * 24 * 60 * 60),
                    SubscriptionEnum.CheckEveryMonth => licenseLastChecked + (30 * 24 * 60 * 60),
                    _ => 0,
                };
            }

            // Example: a stored key with subendtime 5000 and subtimenow 4000 gives 1; an empty
            // key, or subtimenow at or past 5000, gives 0.
            licensevalid = string.IsNullOrEmpty(LicenseKey) || subtimenow >= subendtime ? 0 : 1;
            PlayerPrefs.SetInt("licensekeyValid", licensevalid);

            Debug.Log($"LastChecked -> {DateTimeOffset.FromUnixTimeSeconds(licenseLastChecked).ToLocalTime()}, " +
                $"NextCheck -> {DateTimeOffset.FromUnixTimeSeconds(licenseNextChecked).ToLocalTime()}, " +
                $"Now -> {DateTimeOffset.FromUnixTimeSeconds(subtimenow).ToLocalTime()}"
            );

            // && binds tighter than ||, so any one of the three clauses triggers online
            // revalidation; IsApiReachable is tested first and opens a TCP connection on every
            // start.
            if (IsApiReachable && licenseLastChecked != 0 ||
                licenseNextChecked != 0 && subtimenow >= licenseNextChecked ||
                UseOfflineSubscription == false && subtimenow >= subendtime && licensevalid == 1)
            {
                ValidateLicense(); // need to be revalidated online
            }
            else if (subtimenow >= subendtime && licensevalid == 1 && UseOfflineMode == false)
            {
                ErrorRootContainer.style.display = DisplayStyle.Flex;
                UseOfflineMode = true; // using offline only
            }
            else if (licensevalid > 0)
            {
                _ = StartCoroutine(LoadGameRoutine());
            }
            else
            {
                // No usable cached license: the form is shown and its validate button starts the
                // online check.
                FormRootContainer.style.display = DisplayStyle.Flex;
            }
        }

        #region Event Listener

        void OnRetryValidationButtonClicked(ClickEvent evt)
        {
            // Only a YES result goes on to the reset; any other answer leaves all state unchanged.
            if(wmb.Message_Box("Con questa azione sara' necessario eseguire di nuovo il login. Continuare comunque?", "Attenzione", WinMessageBox.Type.YESNO) != WinMessageBox.Result.YES)
            {
                return;
            }
            ResetLicense();
        }

        void OnExitApplicationButtonClicked(ClickEvent evt)
        {
            Application.Quit();
        }

        #endregion

        void Update()
        {
            // Only minute and hour modes are timed here; other modes are checked when Start runs.
            if (subscriptionCheck == SubscriptionEnum.CheckEveryHour ||
                subscriptionCheck == SubscriptionEnum.CheckEveryMin)
            {
                if (licensevalid == 1)
                {
                    // Example: with CheckEveryMin and frames of about 0.016 s, the check fires
                    // after roughly 3750 frames; the timer only advances while licensevalid is 1.
                    if ((mytimer += Time.deltaTime) >= checklicensetimer)
                    {
                        CheckUserSubscription();
                        // Reset after the call, so the next interval counts from when this check
                        // was started.
                        mytimer = 0;
                    }
                }
            }
        }

        public void ResetLicense()
        {
            if (SceneManager.GetActiveScene().name != "LicenseValidation")
            {
                // SetActiveScene only changes which loaded scene is active; it loads nothing.
                _ = SceneManager.SetActiveScene(SceneManager.GetSceneByName("LicenseValidation"));
            }
            // DeleteAll clears every key, not just the license ones.
            PlayerPrefs.DeleteAll();
            // Explicit zeros match what GetInt would return for the deleted keys.
            PlayerPrefs.SetInt("licenseLastChecked", 0);
            PlayerPrefs.SetInt("licenseNextChecked", 0);
            subendtime = 0;
            licensevalid = 0;
            licenseLastChecked = 0;
            LicenseKey = string.Empty;
            UsernameField.value = string.Empty;
            PasswordField.value = string.Empty;
            LicenseField.value = string.Empty;
            FormRootContainer.style.display = DisplayStyle.Flex;
            ErrorRootContainer.style.display = DisplayStyle.None;
        }

        //Use This calls to the routine to check if the user subscription is still valid
        public void CheckUserSubscription()
        {
            // On the first call with offline subscription allowed, switches to offline mode and
            // shows the error panel if the end time has passed; the online routine starts either
            // way.
            if (UseOfflineSubscription == true && UseOfflineMode == false)
            {
                UseOfflineMode = true;
                if (subtimenow >= subendtime && licensevalid == 1 && UseOfflineMode == true)
                {
                    ErrorRootContainer.style.display = DisplayStyle.Flex;
                }
            }
            _ = StartCoroutine(CheckUserSubscriptionRoutine());
        }

        async UniTask StartSpinnerRotationAsync(CancellationToken token)
        {
            // With the form hidden this returns at once, so isBusy is not set and no spinner shows
            // for checks started from Start or the error panel.
            if (FormRootContainer.style.display == DisplayStyle.None)
            {
                return;
            }
            isBusy = true;

            // UI elements are only touched after switching to the main thread; the loop itself
            // runs on the thread pool.
            await UniTask.SwitchToMainThread();
            ValidateButton.text = string.Empty;
            ValidateButtonSpinner.style.display = DisplayStyle.Flex;

            await UniTask.SwitchToThreadPool();
            // Each pass queues a one-degree rotation on the main thread and waits about 4 ms,
            // until the token is cancelled.
            while (!token.IsCancellationRequested)
            {
                // this should be enough time to give the spinner the right animation effect
                RotateSpinnerAsync().Forget();
                await System.Threading.Tasks.Task.Delay(4);
            }

            await UniTask.SwitchToMainThread();
            ValidateButtonSpinner.style.display = DisplayStyle.None;
            ValidateButton.text = ValidateButtonTemplate;

            // reset the task
            cancellationTokenSource.Dispose();
            // Replaced only after the loop has seen cancellation, so a caller's Cancel always hits
            // the source this run was started with.
            cancellationTokenSource = new CancellationTokenSource();

            await UniTask.SwitchToThreadPool();
            // Cleared last, so a new check cannot pass the busy guard before the fresh source
            // exists.
            isBusy = false;
        }

        async UniTaskVoid RotateSpinnerAsync()
        {
            // Rotates the spinner one degree about Z each call, on the main thread.
            await UniTask.SwitchToMainThread();
            ValidateButtonSpinner.transform.rotation *= Quaternion.Euler(0f, 0f, 1f);
            await UniTask.SwitchToThreadPool();
        }

        /// <summary>
        /// Sends the same request as the license check, but on success refreshes only timestamps
        /// and the end time; licensevalid and the stored credentials are untouched.
        /// </summary>
        IEnumerator CheckUserSubscriptionRoutine()
        {
            // A call made during a spinner run is dropped, not queued.
            if (isBusy)
            {
                yield break;
            }
            // Fire-and-forget; each exit below stops it through Cancel, directly or via
            // LoadGameRoutine.
            _ = UniTask.RunOnThreadPool(RunSubscriptionSpinner, true, default);

            using UnityWebRequest www = CreateCheckUserLicenseRequest();
            yield return www.SendWebRequest();

            Debug.Log("Checking user subscription");
            bool isRequestHasError = false;
            // Results not listed here count as no error.
            switch (www.result)
            {
                case UnityWebRequest.Result.Success:
                    isRequestHasError = false;
                    break;
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(" Error: " + www.error);
                    isRequestHasError = true;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(" HTTP Error: " + www.error);
                    isRequestHasError = true;
                    break;
                default:
                    break;
            }

            if (isRequestHasError)
            {
                Debug.Log(www.error);
                ErrorRootContainer.style.display = DisplayStyle.Flex;
                cancellationTokenSource.Cancel();
                yield break;
            }

            // Reply fields are split on ';', field 0 must be "licensevalid" and field 2 is parsed
            // as the end time; for example "licensevalid;x;5000" gives subendtime 5000. Fewer than
            // three fields or a non-number in field 2 throws and ends the coroutine.
            string result = www.downloadHandler.text;
            debugText = result.Split(";"[0]);
            string[] info = result.Split(";"[0]);
            Debug.Log(result);

            // Any other first field, including an empty body, is a rejection: after half a second
            // the error panel shows.
            if (info[0] != "licensevalid")
            {
                yield return new WaitForSeconds(0.5f);
                ErrorRootContainer.style.display = DisplayStyle.Flex;
                cancellationTokenSource.Cancel();
                yield break;
            }

            // With no subscription mode the spinner stops here and no scene load follows.
            if (subscriptionCheck == SubscriptionEnum.None)
            {
                cancellationTokenSource.Cancel();
                yield break;
            }

            subendtime = int.Parse(info[2]);
            licenseLastChecked = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Uses the interval from before the recompute below; for minute and hour modes it is
            // the same value.
            licenseNextChecked = licenseLastChecked + checklicensetimer;
            // Only minute and hour modes keep a nonzero interval from here on; any other mode gets
            // 0.
            checklicensetimer = subscriptionCheck switch
            {
                SubscriptionEnum.CheckEveryMin => 60,
                SubscriptionEnum.CheckEveryHour => 3600,
                _ => 0,
            };

            _ = subscriptionCheck switch
            {
                SubscriptionEnum.CheckEveryMin => licenseLastChecked + checklicensetimer,
                SubscriptionEnum.CheckEveryHour => licenseLastChecked + checklicensetimer,
                _ => 0,
            };
            Debug.Log($"LastChecked -> {DateTimeOffset.FromUnixTimeSeconds(licenseLastChecked).ToLocalTime()}, " +
                $"NextCheck -> {DateTimeOffset.FromUnixTimeSeconds(licenseNextChecked).ToLocalTime()}"
            );

            // Persisted so Start can choose its path on the next launch.
            PlayerPrefs.SetInt("licensesubendtime", subendtime);
            PlayerPrefs.SetInt("licenseLastChecked", licenseLastChecked);
            PlayerPrefs.SetInt("licenseNextChecked", licenseNextChecked);
            // A short pause before the handoff; LoadGameRoutine then stops the spinner and hides
            // both panels.
            yield return new WaitForSeconds(0.5f);
            _ = StartCoroutine(LoadGameRoutine());
        }

        #region Validation

        /// <summary>
        /// Called by the validate button and by Start's revalidation branch.
        /// </summary>
        public void ValidateLicense()
        {
            _ = StartCoroutine(CheckUserLicenseRoutine());
        }

        /// <summary>
        /// On success marks the license valid, saves the typed credentials and loads the game,
        /// whatever the subscription mode.
        /// </summary>
        IEnumerator CheckUserLicenseRoutine()
        {
            if (isBusy)
            {
                yield break;
            }
            _ = UniTask.RunOnThreadPool(RunLicenseSpinner, true, default);

            using var www = CreateCheckUserLicenseRequest();
            yield return www.SendWebRequest();

            Debug.Log("Checking user license");
            bool isRequestHasError = false;
            switch (www.result)
            {
                case UnityWebRequest.Result.Success:
                    isRequestHasError = false;
                    break;
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(" Error: " + www.error);
                    isRequestHasError = true;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(" HTTP Error: " + www.error);
                    isRequestHasError = true;
                    break;
            }

            if (isRequestHasError)
            {
                Debug.Log(www.error);
                ErrorRootContainer.style.display = DisplayStyle.Flex;
                cancellationTokenSource.Cancel();
                yield break;
            }

            string result = www.downloadHandler.text;
            debugText = result.Split(";"[0]);
            string[] info = result.Split(";"[0]);
            Debug.Log(result);

            if (info[0] != "licensevalid")
            {
                yield return new WaitForSeconds(0.5f);
                ErrorRootContainer.style.display = DisplayStyle.Flex;
                cancellationTokenSource.Cancel();
                yield break;
            }

            // With no subscription mode the timestamps and end time keep their loaded values,
            // which the log below then shows.
            if (subscriptionCheck != SubscriptionEnum.None)
            {
                licenseLastChecked = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                licenseNextChecked = licenseLastChecked + checklicensetimer;

                PlayerPrefs.SetInt("licenseLastChecked", licenseLastChecked);
                PlayerPrefs.SetInt("licenseNextChecked", licenseNextChecked);
                subendtime = int.Parse(info[2]);
                PlayerPrefs.SetInt("licensesubendtime", subendtime);
            }
            Debug.Log($"LastChecked -> {DateTimeOffset.FromUnixTimeSeconds(licenseLastChecked).ToLocalTime()}, " +
                $"NextCheck -> {DateTimeOffset.FromUnixTimeSeconds(licenseNextChecked).ToLocalTime()}, ",
                this);
            // Set before saving so Update's timer runs for minute and hour modes.
            licensevalid = 1;
            SaveUserLicense();
            yield return new WaitForSeconds(0.5f);
            _ = StartCoroutine(LoadGameRoutine());
        }

        /// <summary>
        /// Reads the current field text, so it has to run while the form still holds what the
        /// server just accepted; the next-check time is recomputed as last check plus interval.
        /// </summary>
        void SaveUserLicense()
        {
            PlayerPrefs.SetString("licenseUsername", UsernameField.text);
            PlayerPrefs.SetString("licensePassword", PasswordField.text);
            PlayerPrefs.SetString("licensekey", LicenseField.text);
            PlayerPrefs.SetString("NoEnCodelicensekey", LicenseField.text);
            PlayerPrefs.SetInt("licensekeyValid", 1);
            PlayerPrefs.SetInt("licenseLastChecked", licenseLastChecked);
            PlayerPrefs.SetInt("licenseNextChecked", licenseLastChecked + checklicensetimer);
        }
        #endregion

        UnityWebRequest CreateCheckUserLicenseRequest()
        {
            // Built from the current field text and the stored last-check time, plus the device
            // identifier from SystemInfo.
            WWWForm form = new();
            form.AddField("hiddenKey", hiddenKey);
            form.AddField("productID", productID);
            form.AddField("LastChecked", licenseLastChecked);
            form.AddField("Username", UsernameField.text);
            form.AddField("UserPassword", PasswordField.text);
            form.AddField("UserLicense", LicenseField.text);
            form.AddField("DeviceIdentifier", SystemInfo.deviceUniqueIdentifier);

            UnityWebRequest www = UnityWebRequest.Post(SiteToPostURL + "checkuserlicense.php", form);
            return www;
        }

        IEnumerator LoadGameRoutine()
        {
            // The scene is loaded additively only when LoadScene is set and it is not already
            // loaded; this scene's camera is then disabled.
            if (LoadScene)
            {
                if (!SceneManager.GetSceneByName(LoadSceneName).isLoaded)
                {
                    AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(LoadSceneName, LoadSceneMode.Additive);
                    // Waits frame by frame until the asynchronous load finishes.
                    yield return new WaitUntil(() => { return asyncOperation.isDone; });
                    MainCamera.SetActive(false);
                }
            }

            // Reached on every successful path, so this is where a spinner started by either
            // routine is stopped.
            cancellationTokenSource.Cancel();
            FormRootContainer.style.display = DisplayStyle.None;
            ErrorRootContainer.style.display = DisplayStyle.None;
            ActionManager.Instance.ResettingLicense = false;
            LogoController.Instance.RestoreVisibility();
        }

        #region Remote Caller Wrapper

        /// <summary>
        /// Both wrappers read cancellationTokenSource when they run, so each spinner gets the
        /// source current at that moment.
        /// </summary>
        private UniTask RunSubscriptionSpinner() => StartSpinnerRotationAsync(cancellationTokenSource.Token);
        private UniTask RunLicenseSpinner() => StartSpinnerRotationAsync(cancellationTokenSource.Token);

        #endregion
    }
}
