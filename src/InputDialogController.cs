/*
 * Runs a modal dialog that asks the player for a new nick, rejects names shorter than 3 characters
 * or caught by a bad-word filter, then queries Parse for a user already holding that nick and, if
 * none does, saves it on the current user. askPlayer sets isRunning and waits on
 * showWindowUntilAction, which polls that flag each frame. A successful save or the negative
 * button clears it, after which the window hides and okAction receives nameChangeSuccess. While a
 * check is in flight, input and the OK button are disabled, and each rejection turns them back on.
 */
using System.Collections;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class InputDialogController : MonoBehaviour {
    public UIButton okButton;
    public UILabel messageLabel;
    public UIInput inputField;
    public GameObject window;
    public UITweener windowTween;
    public bool isRunning;
    public UITweener inputFieldTween;
    public bool inputEnabled = true;
    /// <summary>
    /// Set to true only after a successful save and set to false by the negative button, then
    /// passed to okAction when the dialog closes.
    /// </summary>
    private bool nameChangeSuccess;

    public IEnumerator hideWindow() {
        windowTween.PlayReverse();
        yield return new WaitForSeconds(0.2f);
        // The success path leaves input disabled, so it is re-enabled here so that the next
        // askPlayer opens with a working OK button.
        enableInput(true);
        window.SetActive(false);
    }

    public IEnumerator showWindowUntilAction() {
        window.SetActive(true);
        windowTween.PlayForward();
        yield return new WaitForSeconds(0.2f);
        // Ends only when negativeexitOKButtonClicked or a successful save clears isRunning.
        while(isRunning) {
            yield return null;
        }
        yield return StartCoroutine(hideWindow());
    }

    public IEnumerator askPlayer(string message = "Please type a new nick", System.Action<bool> okAction = null) {
        // A second call while the dialog is open returns at once, and its okAction is never
        // invoked.
        if(isRunning) yield break;
        isRunning = true;
        messageLabel.text = message;
        inputField.value = UserData.Instance.nick;
        yield return StartCoroutine(showWindowUntilAction());
        if(okAction != null) {
            okAction(nameChangeSuccess);
        }
    }

    public void negativeexitOKButtonClicked() {
        nameChangeSuccess = false;
        isRunning = false;
    }

    private void enableInput(bool enabled) {
        okButton.isEnabled = enabled;
        inputEnabled = enabled;
    }

    public void okButtonClicked() {
        if(!inputEnabled) return;
        enableInput(false);

        string input = inputField.value;
        // For example, "ab" has length 2 and is rejected before any network call.
        if(input.Length < 3) {
            messageLabel.text = "Name has to be at least 3 characters long.";
            StartCoroutine(animateInputShake());
            enableInput(true);
            return;
        }
        messageLabel.text = "Please wait...";
        StartCoroutine(checkIfNameContainsCurseWords(input));
    }

    private IEnumerator checkIfNameContainsCurseWords(string input) {
        bool isDirty = Crosstales.BadWord.BadWordFilter.Contains(input);
        if(isDirty) {
            messageLabel.text = "Please select another nick.";
            StartCoroutine(animateInputShake());
            enableInput(true);
            yield break;
        }
        var query = Parse.ParseUser.Query.WhereEqualTo("nick", input);

        Task inTask = null;
        // The lambda starts the query with the token it is given and stores the running task in
        // inTask, which is read once the coroutine finishes.
        yield return Tools.instance.StartCoroutine(H.callParseFunction(token => inTask = query.FirstOrDefaultAsync(token), 5f, 10f));
        var nickQueryTask = (Task<Parse.ParseUser>)inTask;

        if(!nickQueryTask.IsCanceled && !nickQueryTask.IsFaulted && nickQueryTask.IsCompleted) {
            // A null result means no user has this nick.
            if(nickQueryTask.Result == null) {
                //Name not in use
                string oldNick = UserData.Instance.nick;
                // The nick is written before saving so that SaveAsync sends it, and oldNick allows
                // a rollback if the save fails.
                Parse.ParseUser.CurrentUser["nick"] = input;
                UserData.Instance.nick = input;
                inTask = null;

                yield return Tools.instance.StartCoroutine(H.callParseFunction(token => inTask = Parse.ParseUser.CurrentUser.SaveAsync(token), 5f, 20f));
                var saveFailed = !H.isTaskCompleted(inTask);
                nameChangeSuccess = !saveFailed;
                if(saveFailed) {
                    Parse.ParseUser.CurrentUser["nick"] = oldNick;
                    UserData.Instance.nick = oldNick;
                    messageLabel.text = "Network error. Please try again later.";
                    StartCoroutine(animateInputShake());
                    enableInput(true);
                } else {
                    //succeeded
                    isRunning = false;
                    // Clearing isRunning lets showWindowUntilAction hide the window, after which
                    // askPlayer reports true to okAction.
                    UserData.Instance.cacheSaveDataLocally();
                }
            } else {
                messageLabel.text = "That nick is already taken. Please select another nick.";
                StartCoroutine(animateInputShake());
                enableInput(true);
            }
        } else {
            // Unlike the other rejections, this one does not shake the input field.
            messageLabel.text = "Network error. Please try again later.";
            enableInput(true);
        }
    }

    private IEnumerator animateInputShake() {
        inputFieldTween.enabled = true;
        inputFieldTween.PlayForward();
        yield return new WaitForSeconds(0.3f);
        inputFieldTween.enabled = false;
        // Resets x to 0 so the shake tween leaves the field at its resting position.
        inputField.transform.localPosition = new Vector3(0, inputField.transform.localPosition.y, inputField.transform.localPosition.z);
    }

    public void OnSubmit() {
        // Submitting from the field passes through the same guard, so pressing Enter during a
        // check is ignored.
        if(!inputEnabled) return;
        okButtonClicked();
    }
}
