/*
 * Drives the sign-in and sign-up flow and the hand-off into the games as a single Unity component
 * that fades NGUI panels in and out. Each user action fades the current panel with its TweenAlpha
 * and schedules the next panel's opener through Invoke by name or an onFinished callback. That
 * opener assigns currPanel, which the Escape handler, the back button and the social login
 * callbacks branch on. The IsButtonPressed and IsEscapePressed flags block repeated taps until the
 * next opener clears them. Account handlers call ServiceCall, match the reply text for exception
 * names, keep the returned session token and fade the genie out before the play screen appears.
 * Game selection, game start and pause-time bookkeeping go through GameController,
 * LoadingIndicator and PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Awake stores the running component in the static instance field, so a second copy in the scene
/// would overwrite the first as the shared handle.
/// </summary>
public class UIController : MonoBehaviour
{
    /// <summary>
    /// Panel roots and widgets wired in the Inspector. The navigation code compares currPanel
    /// against these references by identity, so each must point at its own object or the back
    /// chains will take the wrong branch.
    /// </summary>
    public GameObject WelcomeScreen, SignUp, SignIn, DoIKnowYou, KnockKnock, Genie, ZZ, DOB, Gender, PlayScreen, IndiSelectionScreen, ParentSignUp, ChildSignUp, AddChildPanel, ForgotPasswordPanel, BackButton, PreSelectedLogin, OnlyPassword, SocialLogin, DoIKnowYouText, Answers, GameSelectScreen, StartGameText,PreselectedGrid,LoginPrefab,AfterFbChildSignup;
    /// <summary>
    /// Texture swapped onto the Genie widget by WakeUpGenie once the knock animation has faded out.
    /// </summary>
    public Texture2D WokeUpGenie;
    /// <summary>
    /// Day, month and year labels of the date picker. The date step and the gender handlers parse
    /// date and year with int.Parse and turn month into a number through DateHandler.getMonthIndex.
    /// </summary>
    public UILabel year, date, month;
    /// <summary>
    /// Per-game backgrounds applied to BG when a game is opened from game selection, started for
    /// the first time, or switched to the next game in SwitchGame.
    /// </summary>
    public Texture2D WhichWayBG, SpotMeBG, TotalRecallBG, ShappyBG;
    /// <summary>
    /// BG is the shared background widget that receives the per-game textures above.
    /// </summary>
    public UITexture BG, HomeBG ;

    #region Sign-Up

    /// <summary>
    /// Child sign-up fields plus the two sign-in fields. OnSignInPressed sends SignInEmail as an
    /// email when it passes IsValidEmail and as a username otherwise.
    /// </summary>
    public UIInput ChildUsername, ChildEmail, ChildPassword, ChildParentEmail, ChildConfirmPassword, ChildFirstName, ChildLastName, SignInEmail, SignInPassword;
    /// <summary>
    /// Parent sign-up fields. ParentChildCount is read with int.TryParse, so a blank or non-numeric
    /// entry counts as zero children and the parent is registered at once.
    /// </summary>
    public UIInput ParentUsername, ParentEmail, ParentPassword, ParentChildCount, ParentConfirmPassword, ParentDOBDate, ParentDOBMonth, ParentDOBYear, ParentFirstName, ParentLastName;
    /// <summary>
    /// Individual sign-up fields read by OnIndividualLogin; the names and email have their
    /// colliders re-enabled in ResetValues.
    /// </summary>
    public UIInput NormalUsername, NormalEmail, NormalPassword, NormalConfirmPassword, NormalFirstName, NormalLastname;
    /// <summary>
    /// Per-child form used during the add-child loop. OpenAddChildDateScreen, OpenAddChildScreen
    /// and ResetValues blank these fields so one child's values never carry over to the next.
    /// </summary>
    public UIInput AddChildUsername,AddChildEmail,AddChildPassword,AddChildConfirmPassword,AddChildDOBDate,AddChildDOBMonth,AddChildDOBYear,AddchildFirstName,AddchildLastName;
    /// <summary>
    /// Parent email asked for after a child logs in through Google or Facebook;
    /// OnAfterFbChildSignUpPressed refuses an empty value.
    /// </summary>
    public UIInput AfterFbChildPatentEmail;
    /// <summary>
    /// OnlyPassSignInPassword pairs with currentUsername for a saved profile; ForgotEmail feeds
    /// OnResetPasswordPressed.
    /// </summary>
    public UIInput OnlyPassSignInPassword, ForgotEmail;
    /// <summary>
    /// Shows Child N while the add-child loop runs; every back navigation sets it to empty text.
    /// </summary>
    public UILabel AddChildHeading;
    #endregion

    #region Public Variables


    /// <summary>
    /// Shared between IsValidEmail and DomainMapper: DomainMapper can only set it to true, so
    /// IsValidEmail must reset it before each check and read it right after the replace.
    /// </summary>
    bool invalid = false;
    /// <summary>
    /// currPanel is the panel navigation treats as on screen. Every opener assigns it, the back
    /// chains and social login callbacks branch on it, and null means the welcome flow has been
    /// left for the play screen.
    /// </summary>
    GameObject currPanel, prevPanel;

    [HideInInspector]
    public string currentUsername = string.Empty;
    [HideInInspector]
    public string currentSelectedGender = string.Empty;
    /// <summary>
    /// Replaced by month-day-year text in OnSetDatePressed and the gender handlers; this starting
    /// value is what a sign-up sends if no date step has run.
    /// </summary>
    string dateOfBirth = "1-1-1950";
    /// <summary>
    /// Picks PlayScreen over GameSelectScreen after a sign-in. OnPlayPressed sets it false, and
    /// CheckLoginTime sets it back to true on Awake, on resume and after sign-ups.
    /// </summary>
    bool ShowPlayScreen = true;
    /// <summary>
    /// Number of children the parent typed on the parent form; the add-child loop stops when
    /// ProcessedChildCount reaches it.
    /// </summary>
    int CurrentChildCount = 0;
    /// <summary>
    /// Children accepted so far in the add-child loop. It drives the Child N heading and is stepped
    /// back when RegisterParent fails.
    /// </summary>
    int ProcessedChildCount = 0;
    /// <summary>
    /// Parent details held during the add-child loop, since RegisterParent is only called after the
    /// last child has been accepted; ResetValues empties them.
    /// </summary>
    string CurrentParentEmail = string.Empty, CurrentParentUsername = string.Empty, CurrentParentDOB = string.Empty, CurrentParentPassword = string.Empty, CurrentParentFirstName = string.Empty, CurrentParentLastName = string.Empty;
    [HideInInspector]
    public bool IsAddingChild = false, IsParent = false,IsChild = false ;
    string childUsernameString = string.Empty, firstNameString = string.Empty, lastNameString = string.Empty, childEmailString = string.Empty, childPasswordString = string.Empty;
    public Font myriad_pro;
    [HideInInspector]
    public bool IsButtonPressed = false;
    /// <summary>
    /// Play-screen heading that shows Welcome and currName on two lines, or is hidden when currName
    /// is empty on the paths that test for it.
    /// </summary>
    public UILabel WelcomeHeading;
    /// <summary>
    /// Terms overlay shown by ShowInstruction; while its panel alpha is at least 1, the Escape key
    /// does nothing at all.
    /// </summary>
    public GameObject Instructions;
    public GoogleAnalyticsV3 GoogleTracking;
    /// <summary>
    /// HideInstruction keeps the terms overlay up until this toggle is on.
    /// </summary>
    public UIToggle termsToggle;
    /// <summary>
    /// Set while a back transition is running or the terms overlay is up. The opener at the end of
    /// each back transition clears it, so a second press cannot start another fade halfway through
    /// the first.
    /// </summary>
    bool IsEscapePressed = false;
    /// <summary>
    /// Static flag; while it is true, Escape on the home, game-select or game screens shows no exit
    /// prompt.
    /// </summary>
    public static bool IsPlayingGame = false;
    /// <summary>
    /// Set when the user is signing up through Facebook or Google. The date step then skips the age
    /// test, and the Parent and Individual handlers call the social sign-up service with values
    /// instead of opening a form.
    /// </summary>
    public bool IsSocialSignUp_fb = false, IsSocialSignUp_gp = false;
    /// <summary>
    /// Cleared together with the sign-up flags in ResetValues.
    /// </summary>
    public bool IsSocialSignIn_fb = false, IsSocialSignIn_gp = false;
    /// <summary>
    /// Chosen account type. OnSignUpPressed opens the parent form only when IsAParent is true, and
    /// the date and gender handlers set IsAChild when the year difference is 18 or less.
    /// </summary>
    bool IsAParent = false, IsANormal = false, IsAChild = false;
    [HideInInspector]
    public bool IsAddChildPressed = false;
    /// <summary>
    /// Social account data handed in through OpenSocialDOB; the Parent and Individual handlers read
    /// its AccessToken, email and firstName keys.
    /// </summary>
    Dictionary<string, string> values = new Dictionary<string, string>();
    /// <summary>
    /// Child account built from a social login: the provider id becomes the username and
    /// GenerateAccountPassword supplies the password, and OnAfterFbChildSignUpPressed sends them to
    /// RegisterChild.
    /// </summary>
    string currUsername = string.Empty, currEmail = string.Empty, currPassword = string.Empty, currFirstName = string.Empty, currLastName = string.Empty;
    [HideInInspector]
    public string currName = string.Empty;
    [HideInInspector]
    public string currEmailSocial = string.Empty;
    /// <summary>
    /// JSON array of pending children, each an object with Email, Firstname, Lastname, Username,
    /// Password and DOB, sent whole to RegisterParent; ResetValues replaces it with a new empty
    /// object.
    /// </summary>
    JSONObject childData = new JSONObject();
    #endregion

    #region Unity functions

    /// <summary>
    /// Static handle to the live controller, assigned in Awake.
    /// </summary>
    public static UIController instance = null;
    /// <summary>
    /// Runs CheckLoginTime before any sign-in so ShowPlayScreen starts true, and publishes this
    /// component as the shared instance.
    /// </summary>
    void Awake()
    {
        // Requests up to 100 frames per second for the UI fades.
        Application.targetFrameRate = 100;
        CheckLoginTime();
        instance = this;
    }

    /// <summary>
    /// Keeps the app running in the background during the login flow; OnPlayPressed turns this off
    /// when a game begins.
    /// </summary>
    void Start()
    {
        Application.runInBackground = true;
        ServiceCall.CheckVersion((result) =>
        {
        });
        // Opens the analytics session that the LogScreen calls throughout this class report into.
        GoogleTracking.StartSession();
    }

    /// <summary>
    /// Guards the argument-free InitGame so the first-time SpotMe start runs once;
    /// StartLoadingFirstTime resets it to false before scheduling that start.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// Handles the hardware Escape key. While no back transition is running it walks a panel chain
    /// like OnBackPressed, and afterwards, whatever that chain did, offers to quit if the user is
    /// on the question screen, the home screen, game selection or inside a game.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
           
                if (!IsEscapePressed)
                {

                    // While the terms overlay is fully visible, Escape returns here and skips the
                    // exit prompt below as well.
                    if (currPanel != null && Instructions.GetComponent<UIPanel>().alpha >= 1)
                    {
                        return;
                    }

                    // Escape is ignored while the activity loader is visible.
                    if (ActivityIndicator.instance.MainLoader.activeInHierarchy)
                    {
                        return;
                    }
                    // Each branch fades the current panel from 1 to 0, schedules the previous
                    // panel's opener after the fade's duration, empties the add-child heading and
                    // calls ResetValues. Unlike OnBackPressed, this chain has no branch for
                    // SignIn, PreSelectedLogin or OnlyPassword.
                    if (currPanel != null && currPanel == ForgotPasswordPanel)
                    {
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        // Clearing onFinished drops callbacks added earlier with AddOnFinished,
                        // which would otherwise run again when this fade-out ends.
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        // Invoke finds the method by name when it fires, so renaming OpenSignIn
                        // breaks this transition without a compile error.
                        Invoke("OpenSignIn", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsParent = false;
                        IsAddingChild = false;
                        // ResetValues also logs out of Facebook and Google Play Games, so backing
                        // out of any panel ends a social session.
                        ResetValues();
                    }
                    else if (currPanel != null && currPanel == AddChildPanel)
                    {
                        // Tested before the general IsAddingChild branch; both go back to the
                        // parent form, but this one leaves IsParent unchanged.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenParentSignIn", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && IsAddingChild)
                    {
                        // Catches any other panel reached during the add-child loop, such as the
                        // date picker, and returns it to the parent form instead of that panel's
                        // usual predecessor.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenParentSignIn", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && currPanel == SignUp)
                    {
                        // The individual sign-up form goes back to the Parent/Individual choice.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenIndiSelection", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsParent = false;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && currPanel == IndiSelectionScreen)
                    {
                        // The Parent/Individual choice goes back to the date picker.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenDOB", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsParent = false;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && currPanel == ParentSignUp)
                    {
                        // The parent form also returns to the choice screen but keeps IsParent
                        // set.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenIndiSelection", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && (currPanel == ChildSignUp || currPanel == AfterFbChildSignup))
                    {
                        // Both child forms, including the one shown after a social child login, go
                        // back to the date picker.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenDOB", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsParent = false;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && currPanel == Gender)
                    {
                        // The gender panel goes back to the date picker and leaves IsParent as it
                        // is.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenDOB", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && currPanel == DOB)
                    {
                        // The date picker goes back to the question screen, where OpenDoIKnowYou
                        // deactivates it.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenDoIKnowYou", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsParent = false;
                        IsAddingChild = false;
                        ResetValues();
                    }
                    else if (currPanel != null && currPanel == SocialLogin)
                    {
                        // The social login choice goes back to the Parent/Individual choice.
                        IsEscapePressed = true;
                        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                        _a.onFinished.Clear();
                        _a.from = 1;
                        _a.to = 0;
                        _a.ResetToBeginning();
                        _a.Play();
                        Invoke("OpenIndiSelection", _a.duration);
                        AddChildHeading.text = string.Empty;
                        IsParent = false;
                        IsAddingChild = false;
                        ResetValues();
                    }
                }

                // Runs on every Escape after the back chain; the question screen, the home screen,
                // game selection or an active GameController count as top level here.
                if (currPanel == DoIKnowYou || PlayScreen.activeInHierarchy || GameSelectScreen.activeInHierarchy||GameController.instance.gameObject.activeInHierarchy )
                {
                    
                    // No exit prompt while a game is being played; confirming the first option
                    // calls Application.Quit.
                    if (!IsPlayingGame)
                    {
                        PopupManager.inst.ShowPopupWithOptions("Do you really want to exit?", () =>
                        {
                            Application.Quit();
                        }, null);
                    }
                }
            


        }
    }
    #endregion

    #region UIFunctions

    /// <summary>
    /// Back target from Forgot Password: deactivates that panel, fades SignIn in from 0 and clears
    /// IsEscapePressed so Escape and the back button work again.
    /// </summary>
    public void OpenSignIn()
    {
        ForgotPasswordPanel.SetActive(false);
        SignIn.SetActive(true);
        currPanel = SignIn;
        TweenAlpha _a = SignIn.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 0;
        _a.to = 1;
        _a.ResetToBeginning();
        _a.Play();
        IsEscapePressed = false;
    }

    /// <summary>
    /// Returns the sign-up flow to a blank state after a back navigation: empties the add-child and
    /// sign-in inputs, the held parent details and the pending children, re-enables the name and
    /// email colliders, removes the saved-profile cells and signs out of both social providers.
    /// </summary>
    void ResetValues()
    {
        AddChildUsername.value = string.Empty;
        AddChildEmail.value = string.Empty;
        AddchildFirstName.value = string.Empty;
        AddchildLastName.value = string.Empty;
        AddChildPassword.value = string.Empty;
        AddChildConfirmPassword.value = string.Empty;
        SignInEmail.value = string.Empty;
        SignInPassword.value = string.Empty;
        // Emptying the held parent fields and replacing childData means a restarted add-child loop
        // begins again at Child 1 with no queued children.
        CurrentParentDOB = "";
        CurrentParentEmail = "";
        CurrentParentFirstName = "";
        CurrentParentLastName = "";
        CurrentParentPassword = "";
        CurrentParentUsername = "";
        childData = new JSONObject();
        ProcessedChildCount = 0;

        // Turns the colliders on the name and email inputs back on so these fields accept taps
        // again.
        ParentFirstName.GetComponent<BoxCollider>().enabled = true;
        ParentLastName.GetComponent<BoxCollider>().enabled = true;
        ParentEmail.GetComponent<BoxCollider>().enabled = true;
        ChildFirstName.GetComponent<BoxCollider>().enabled = true;
        ChildLastName.GetComponent<BoxCollider>().enabled = true;
        ChildEmail.GetComponent<BoxCollider>().enabled = true;

        NormalFirstName.GetComponent<BoxCollider>().enabled = true;
        NormalLastname.GetComponent<BoxCollider>().enabled = true;
        NormalEmail.GetComponent<BoxCollider>().enabled = true;
        currentUsername = string.Empty;
        // Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay stable
        // during this loop and every cell is removed; OpenPreLoginScreen builds the cells again on
        // the next visit.
        for (int i = 0; i < PreselectedGrid.transform.childCount; i++)
        {
            Destroy(PreselectedGrid.transform.GetChild(i).gameObject);
        }
        currentSelectedGender = string.Empty;
        IsSocialSignUp_fb = IsSocialSignUp_gp = IsSocialSignIn_fb = IsSocialSignIn_gp = false;
        // Signing out here means the next social button press starts a fresh login.
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Facebook.Unity.FB.LogOut();
        }
        if (GooglePlayGames.PlayGamesPlatform.Instance.IsAuthenticated())
        {
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
        }
    }

    /// <summary>
    /// Handler for the on-screen back button. It does nothing while a popup is open or a back fade
    /// is already running; otherwise it matches currPanel in order, fades that panel out and
    /// schedules the previous panel's opener, with branches for SignIn, PreSelectedLogin and
    /// OnlyPassword that the Escape chain lacks.
    /// </summary>
    public void OnBackPressed()
    {
        if (PopupManager.inst.IsPopupOpened())
            return;
        if (!IsEscapePressed)
        {
            // Order matters: the AddChildPanel and IsAddingChild tests come before the
            // panel-specific ones, so during the add-child loop every panel leads back to the
            // parent form.
            if (currPanel != null && currPanel == ForgotPasswordPanel)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                // The opener runs after the fade's duration and resets IsEscapePressed, which
                // re-enables back navigation.
                Invoke("OpenSignIn", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == AddChildPanel)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenParentSignIn", _a.duration);
                AddChildHeading.text = string.Empty;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && IsAddingChild)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenParentSignIn", _a.duration);
                AddChildHeading.text = string.Empty;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == SignUp)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenIndiSelection", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == SignIn)
            {
                // SignIn goes back to the question screen; OpenDoIKnowYou also fades the back
                // button out there.
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenDoIKnowYou", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == IndiSelectionScreen)
            {
                // The Parent/Individual choice returns to the date picker, as in the Escape chain.
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenDOB", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == ParentSignUp)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenIndiSelection", _a.duration);
                AddChildHeading.text = string.Empty;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && (currPanel == ChildSignUp || currPanel == AfterFbChildSignup))
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenDOB", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == Gender)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenDOB", _a.duration);
                AddChildHeading.text = string.Empty;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == DOB)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenDoIKnowYou", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == SocialLogin)
            {
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenIndiSelection", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == PreSelectedLogin)
            {
                // The saved-profile grid goes back to the question screen; ResetValues destroys
                // its cells so the next visit does not show them twice.
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenDoIKnowYou", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
            else if (currPanel != null && currPanel == OnlyPassword)
            {
                // The password-only screen also returns to the question screen, and ResetValues
                // discards the chosen username.
                IsEscapePressed = true;
                TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
                _a.onFinished.Clear();
                _a.from = 1;
                _a.to = 0;
                _a.ResetToBeginning();
                _a.Play();
                Invoke("OpenDoIKnowYou", _a.duration);
                AddChildHeading.text = string.Empty;
                IsParent = false;
                IsAddingChild = false;
                ResetValues();
            }
        }
    }

    /// <summary>
    /// Back target during the add-child loop: deactivates the add-child panel and fades the parent
    /// form in from 0. Only AddChildPanel is deactivated here; any other panel faded out by the
    /// back press stays active at alpha 0.
    /// </summary>
    void OpenParentSignIn()
    {
        AddChildPanel.SetActive(false);
        ParentSignUp.SetActive(true);
        currPanel = ParentSignUp;
        ParentSignUp.SetActive(true);
        TweenAlpha _a = ParentSignUp.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 0;
        _a.to = 1;
        _a.ResetToBeginning();
        _a.Play();
        IsEscapePressed = false;
    }

    /// <summary>
    /// Shows the date picker, deactivates the panels that lead back to it, and clears both the tap
    /// guard and the back guard.
    /// </summary>
    void OpenDOB()
    {
        // The gender panel, the three sign-up forms and the question screen can all precede the
        // picker, so each is deactivated whichever one was showing.
        Gender.SetActive(false);
        currPanel = DOB;
        DOB.SetActive(true);
        ChildSignUp.SetActive(false);
        SignUp.SetActive(false);
        ParentSignUp.SetActive(false);
        DoIKnowYou.SetActive(false);
        IsButtonPressed = false;
        TweenAlpha _a = DOB.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 0;
        _a.to = 1;
        _a.ResetToBeginning();
        _a.Play();
        IsEscapePressed = false;
    }

    /// <summary>
    /// Shows the gender panel after deactivating the three sign-up forms, and clears the back
    /// guard.
    /// </summary>
    void OpenMaleFemale()
    {
        ChildSignUp.SetActive(false);
        SignUp.SetActive(false);
        ParentSignUp.SetActive(false);
        Gender.SetActive(true);
        currPanel = Gender;
        TweenAlpha _a = Gender.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 0;
        _a.to = 1;
        _a.ResetToBeginning();
        _a.Play();
        IsEscapePressed = false;
    }

    /// <summary>
    /// Fades in the Parent/Individual choice and clears both guards; the social sign-up failure
    /// branches also call it directly so the user can choose again.
    /// </summary>
    void OpenIndiSelection()
    {
        DOB.SetActive(false);
        currPanel = IndiSelectionScreen;
        IndiSelectionScreen.SetActive(true);
        TweenAlpha _a = IndiSelectionScreen.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 0;
        _a.to = 1;
        _a.ResetToBeginning();
        _a.Play();
        IsEscapePressed = false;
        IsButtonPressed = false;
    }


    /// <summary>
    /// Entry point after a social login that still needs a date of birth. It keeps mValues for the
    /// later sign-up call, fades SignIn out and opens the date picker through OpenSocialDOBFinal
    /// when the fade ends; IsButtonPressed stays true until then.
    /// </summary>
    public void OpenSocialDOB(Dictionary<string, string> mValues)
    {
        IsButtonPressed = true;
        TweenAlpha _a = SignIn.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 1;
        _a.to = 0;
        _a.ResetToBeginning();
        _a.Play();
        Invoke("OpenSocialDOBFinal", _a.duration);
        // values now refers to the caller's dictionary itself, not a copy, so later changes to
        // that dictionary show up in the sign-up call.
        values = mValues;
    }
    /// <summary>
    /// Deactivates SignIn, fades the date picker in, and clears both guards so the date step can be
    /// confirmed.
    /// </summary>
    void OpenSocialDOBFinal()
    {
        SignIn.SetActive(false);
        currPanel = DOB;
        DOB.SetActive(true);
        TweenAlpha _a = DOB.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 0;
        _a.to = 1;
        _a.ResetToBeginning();
        _a.Play();
        IsEscapePressed = false;
        IsButtonPressed = false;
    }

    /// <summary>
    /// Returns true only for text that survives the IDN conversion of its domain and then matches
    /// the address pattern. Null or empty input, a domain IdnMapping rejects, and any exception
    /// from either regex call all give false.
    /// </summary>
    public bool IsValidEmail(string strIn)
    {
        invalid = false;
        if (String.IsNullOrEmpty(strIn))
            return false;
        try
        {
            // Rewrites everything from the @ to the end through DomainMapper, turning an
            // internationalized domain into its ASCII form before the pattern test.
            strIn = Regex.Replace(strIn, @"(@)(.+)$", DomainMapper, RegexOptions.None);
        }
        catch (Exception)
        {
            return false;
        }
        // Set by DomainMapper during the replace when the domain could not be converted.
        if (invalid)
            return false;

        try
        {
            // The local part is either quoted, or starts and ends with a letter or digit and has
            // no two dots in a row; the domain is either a bracketed dotted IPv4 form or dotted
            // labels whose last label is 2 to 24 characters. IgnoreCase lets capital letters pass.
            return Regex.IsMatch(strIn,
                @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                RegexOptions.IgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Replacement callback used by IsValidEmail: group 1 is the @ sign and group 2 the domain
    /// after it. It returns the @ followed by the ASCII domain, or the domain unchanged with
    /// invalid set when IdnMapping throws ArgumentException.
    /// </summary>
    private string DomainMapper(Match match)
    {
        // IdnMapping class with default property values.
        System.Globalization.IdnMapping idn = new System.Globalization.IdnMapping();

        string domainName = match.Groups[2].Value;
        try
        {
            domainName = idn.GetAscii(domainName);
        }
        catch (ArgumentException)
        {
            invalid = true;
        }
        return match.Groups[1].Value + domainName;
    }
    /// <summary>
    /// Back target for the first screens: shows the question screen, deactivates whatever currPanel
    /// was, fades the back button out and re-enables the credits collider. currPanel must not be
    /// null when this runs.
    /// </summary>
    void OpenDoIKnowYou()
    {
        DoIKnowYou.SetActive(true);
        currPanel.SetActive(false);
        // Clears onFinished on the tweens that may carry callbacks, including the one OnYesPressed
        // added to the question screen's own tween, which would otherwise fire again when this
        // fade-in finishes.
        SignIn.GetComponent<TweenAlpha>().onFinished.Clear();
        SignUp.GetComponent<TweenAlpha>().onFinished.Clear();
        ParentSignUp.GetComponent<TweenAlpha>().onFinished.Clear();
        ChildSignUp.GetComponent<TweenAlpha>().onFinished.Clear();
        IndiSelectionScreen.GetComponent<TweenAlpha>().onFinished.Clear();
        DOB.GetComponent<TweenAlpha>().onFinished.Clear();
        TweenAlpha _a = DoIKnowYou.GetComponent<TweenAlpha>();
        _a.onFinished.Clear();
        _a.from = 0;
        _a.to = 1;
        _a.ResetToBeginning();
        _a.Play();

        TweenAlpha _b = BackButton.GetComponent<TweenAlpha>();
        _b.from = 1;
        _b.to = 0;
        _b.ResetToBeginning();
        _b.Play();
        currPanel = DoIKnowYou;
        IsEscapePressed = false;
        // Credits taps only count on the question screen; OnYesPressed and OnNoPressed turn the
        // collider off again.
        creditsCollider.enabled = true;
    }

    /// <summary>
    /// First tap on the intro: stops the knock scale animation, fades the knock button out over 0.4
    /// seconds, hides ZZ and calls EnableGenie when the fade ends. currPanel becomes the question
    /// screen at once, so Escape offers the exit prompt from here on.
    /// </summary>
    public void OnKnockPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = KnockKnock.GetComponent<TweenAlpha>();
        // Style.Once makes the fade run a single time.
        _a.style = UITweener.Style.Once;
        KnockKnock.GetComponent<TweenScale>().enabled = false;

        _a.to = 0f;
        _a.duration = 0.4f;
        _a.Play();
        ZZ.SetActive(false);
        Invoke("EnableGenie", _a.duration);
        currPanel = DoIKnowYou;
    }

    /// <summary>
    /// Logs the knock screen, starts the genie wake-up, deactivates the knock button and releases
    /// the tap guard.
    /// </summary>
    void EnableGenie()
    {
        GoogleTracking.LogScreen("Knock Knock Screen");
        StartCoroutine(WakeUpGenie());
        KnockKnock.SetActive(false);
        IsButtonPressed = false;
    }

    /// <summary>
    /// Half a second after the knock fade, swaps in the awake genie texture, fades the question
    /// screen toward alpha 1, and scales the question text from 1 to 1.2; DoIKnowYouAfterAnimation
    /// is scheduled for when that scale finishes.
    /// </summary>
    IEnumerator WakeUpGenie()
    {
        yield return new WaitForSeconds(0.5f);
        Genie.GetComponent<UITexture>().mainTexture = WokeUpGenie;
        DoIKnowYou.SetActive(true);
        TweenAlpha _a = DoIKnowYou.GetComponent<TweenAlpha>();
        _a.to = 1f;
        _a.Play();
        _a.AddOnFinished(new EventDelegate(() =>
        {


        }));
        TweenScale _s = DoIKnowYouText.GetComponent<TweenScale>();
        _s.from = Vector3.one;
        _s.to = new Vector3(1.2f, 1.2f, 1.2f);
        _s.ResetToBeginning();
        _s.Play();
        Invoke("DoIKnowYouAfterAnimation", _s.duration);
    }

    /// <summary>
    /// Scales the question text back from 1.2 to 1, then fades the answer buttons in from 0 and
    /// logs the screen. Clearing onFinished first keeps this callback from piling up on later
    /// visits.
    /// </summary>
    void DoIKnowYouAfterAnimation()
    {
        TweenScale _s = DoIKnowYouText.GetComponent<TweenScale>();
        _s.onFinished.Clear();
        _s.from = new Vector3(1.2f, 1.2f, 1.2f);
        _s.to = Vector3.one;
        _s.ResetToBeginning();
        _s.Play();
        _s.AddOnFinished(new EventDelegate(() =>
        {
            TweenAlpha _a = Answers.GetComponent<TweenAlpha>();

            _a.from = 0;
            _a.to = 1;
            _a.ResetToBeginning();
            _a.Play();
            GoogleTracking.LogScreen("Do I Know You");
        }));
    }

    /// <summary>
    /// The user has an account: fades the question screen out, then opens SignIn when PlayerPrefs
    /// holds no LoginData, or the saved-profile grid when it does. The back button fades in and
    /// credits taps are turned off.
    /// </summary>
    public void OnYesPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = DoIKnowYou.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        if (!PlayerPrefs.HasKey ("LoginData"))
        {
            // Attached as an onFinished callback, so it runs when the fade ends; OpenDoIKnowYou
            // clears it before this tween is played again.
            _a.AddOnFinished(new EventDelegate(() =>
            {

                SignIn.SetActive(true);
                currPanel = SignIn;
                DoIKnowYou.SetActive(false);
                TweenAlpha _b = SignIn.GetComponent<TweenAlpha>();
                _b.from = 0f;
                _b.to = 1f;
                _b.ResetToBeginning();
                _b.Play();
                IsButtonPressed = false;
                GoogleTracking.LogScreen("Sign In Screen");
            }));
        }
        else
        {
            // Invoke after the tween's duration gives the same timing without attaching a callback
            // to the tween.
            Invoke("OpenPreLoginScreen", _a.duration);
        }
        BackButton.SetActive(true);
        TweenAlpha _c = BackButton.GetComponent<TweenAlpha>();
        _c.from = 0f;
        _c.to = 1f;
        _c.ResetToBeginning();
        _c.Play();
        creditsCollider.enabled = false;
    }

    /// <summary>
    /// Builds one grid cell per saved profile plus a final Other cell from the LoginData JSON
    /// array. Each entry's Data string is split on colons: two parts give first name and username,
    /// the form the sign-up handlers here write; more parts give first name, email and a provider
    /// tag where fb marks Facebook and anything else Google. Data First:user01 labels the cell
    /// First and sets Username to user01.
    /// </summary>
    public void OpenPreLoginScreen()
    {
        
        PreSelectedLogin.SetActive(true);
        currPanel = PreSelectedLogin;
        TweenAlpha _a = PreSelectedLogin.GetComponent<TweenAlpha>();
        DoIKnowYou.SetActive(false);
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
        IsButtonPressed = false;
        // LoginData is stored as a JSON array string; each element carries a single Data field.
        JSONObject LoggedInProfiles = new JSONObject(PlayerPrefs.GetString("LoginData"));
        Debug.LogError(LoggedInProfiles.ToString());
        // Runs Count+1 times; the extra pass makes the Other cell. An empty array still yields
        // that one cell.
        for (int i = 0; i < LoggedInProfiles.Count+1; i++)
        {
            
            GameObject _g = NGUITools.AddChild(PreselectedGrid, LoginPrefab);
            if (i < LoggedInProfiles.Count)
            {
                _g.GetComponentInChildren<UILabel>().text = LoggedInProfiles[i].GetField("Data").str.Split(new string[]{ ":" }, System.StringSplitOptions.None)[0];
                Profile _p = _g.GetComponent<Profile>();
                if (LoggedInProfiles[i].GetField("Data").str.Split(new string[] { ":" }, System.StringSplitOptions.None).Length == 2)
                {
                    _p.FirstName = LoggedInProfiles[i].GetField("Data").str.Split(new string[] { ":" }, System.StringSplitOptions.None)[0];
                    _p.Username = LoggedInProfiles[i].GetField("Data").str.Split(new string[] { ":" }, System.StringSplitOptions.None)[1];
                }
                else
                {
                    _p.FirstName = LoggedInProfiles[i].GetField("Data").str.Split(new string[] { ":" }, System.StringSplitOptions.None)[0];
                    _p.Email = LoggedInProfiles[i].GetField("Data").str.Split(new string[] { ":" }, System.StringSplitOptions.None)[1];
                    if (LoggedInProfiles[i].GetField("Data").str.Split(new string[] { ":" }, System.StringSplitOptions.None)[2] == "fb")
                    {
                        _p.IsSocial_fb = true;
                    }
                    else
                    {
                        _p.IsSocial_gp = true;
                    }
                }
            }
            else
            {
                _g.GetComponentInChildren<UILabel>().text = "Other";
            }
        }
        GoogleTracking.LogScreen("Saved Profiles Screen");
        // Lays out the newly added cells in the grid.
        PreselectedGrid.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Loads a local image file through WWW, applies it to mTex and rotates the texture widget by
    /// -90 degrees about z.
    /// </summary>
    IEnumerator FetchImage(string path, UITexture mTex)
    {
        var www = new WWW("file://" + path);
        yield return www;
        mTex.mainTexture = www.texture;
        mTex.transform.localEulerAngles -= new Vector3(0, 0, 90);
    }

    /// <summary>
    /// isOther true opens the full sign-in form, false the password-only form for a saved profile.
    /// The fade starts from the panel's current alpha, so an interrupted fade continues from where
    /// it was instead of jumping.
    /// </summary>
    public void OpenOnlyPass(bool isOther)
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = PreSelectedLogin.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = _a.GetComponent<UIWidget>().alpha;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        if(isOther)
        {
            
            Invoke("OpenSignInWindow", _a.duration);
        }
        else
        {
            Invoke("OpenOnlyPassWindow", _a.duration);
        }
    }

    /// <summary>
    /// Deactivates the grid and fades the password-only panel in from its current alpha; the tap
    /// guard is released.
    /// </summary>
    void OpenOnlyPassWindow()
    {
        
        PreSelectedLogin.SetActive(false);
        OnlyPassword.SetActive(true);
        currPanel = OnlyPassword;
        TweenAlpha _a = OnlyPassword.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = _a.GetComponent<UIWidget>().alpha;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
        IsButtonPressed = false;
    }
    /// <summary>
    /// Deactivates the grid, fades the full sign-in form in from its current alpha and logs the
    /// screen.
    /// </summary>
    void OpenSignInWindow()
    {
        PreSelectedLogin.SetActive(false);
        SignIn.SetActive(true);
        currPanel = SignIn;
        TweenAlpha _a = SignIn.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = _a.GetComponent<UIWidget>().alpha;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
        IsButtonPressed = false;
        GoogleTracking.LogScreen("Sign In Screen");
    }

    /// <summary>
    /// Fades both SignIn and OnlyPassword out, whichever one is showing, then opens the reset panel
    /// after SignIn's fade duration.
    /// </summary>
    public void OnForgotPasswordPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = SignIn.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = _a.GetComponent<UIWidget>().alpha;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();

        TweenAlpha _b = OnlyPassword.GetComponent<TweenAlpha>();
        _b.style = UITweener.Style.Once;
        _b.from = _b.GetComponent<UIWidget>().alpha;
        _b.to = 0f;
        _b.ResetToBeginning();
        _b.Play();
        Invoke("OpenForgotPassword", _a.duration);
        GoogleTracking.LogScreen("Forgot Password Screen");
    }

    /// <summary>
    /// Deactivates only SignIn; if the reset was reached from OnlyPassword, that panel stays active
    /// at alpha 0.
    /// </summary>
    public void OpenForgotPassword()
    {
        IsButtonPressed = false;
        SignIn.SetActive(false);
        ForgotPasswordPanel.SetActive(true);
        currPanel = ForgotPasswordPanel;
        TweenAlpha _a = ForgotPasswordPanel.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Checks the email locally, then asks the service to send a reset message. The reply is
    /// matched as text: ObjectNotFoundException means no such account, other lowercase exception
    /// text a generic error, and anything else success, which fades the panel out and reopens
    /// SignIn.
    /// </summary>
    public void OnResetPasswordPressed()
    {
        if (ForgotEmail.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter email!");
        }
        else if (!IsValidEmail(ForgotEmail.value))
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter a valid email!");
        }
        else
        {
            ServiceCall.ResetPassword(ForgotEmail.value, (result) =>
            {
                Debug.Log(result);
                // String.Contains is case-sensitive, so the lowercase test below does not match
                // ObjectNotFoundException; the specific name is tested separately and first.
                if (result.Contains("ObjectNotFoundException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Email not found!");
                }
                else if (result.Contains("exception"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Error occured!");
                }
                else
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Please check your email!");
                    TweenAlpha _a = ForgotPasswordPanel.GetComponent<TweenAlpha>();
                    _a.style = UITweener.Style.Once;
                    _a.from = _a.GetComponent<UIWidget>().alpha;
                    _a.to = 0f;
                    _a.ResetToBeginning();
                    _a.Play();
                    Invoke("OpenSignInPanel", _a.duration);
                }
            });
        }
    }

    /// <summary>
    /// Deactivates the reset panel, fades SignIn in from 0 and makes it currPanel again.
    /// </summary>
    public void OpenSignInPanel()
    {
        ForgotPasswordPanel.SetActive(false);
        SignIn.SetActive(true);
        currPanel = SignIn;
        TweenAlpha _a = SignIn.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Email-or-username sign-in. A reply containing Invalid carries a JSON message shown as is,
    /// ObjectNotFoundException means the user does not exist, and any other reply is the session
    /// token. On success it registers the token, loads the profile, then sets the welcome heading
    /// and fetches a server message, while the genie fades out and PlayScreen or GameSelectScreen
    /// opens as ShowPlayScreen says.
    /// </summary>
    public void OnSignInPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        // Both fields must be filled; otherwise a popup asks for details and the guard is
        // released.
        if (SignInEmail.value != string.Empty && SignInPassword.value != string.Empty)
        {
            string username = string.Empty;
            string email = string.Empty;
            // Input that passes IsValidEmail is sent as the email with an empty username, anything
            // else as the username with an empty email, so the service gets exactly one
            // identifier.
            if (IsValidEmail(SignInEmail.value))
            {
                email = SignInEmail.value;
            }
            else
            {
                username = SignInEmail.value;
            }
            ServiceCall.SignIn(email, SignInPassword.value, username, (response) =>
            {
                Debug.LogError(response);
                if (response.Contains("Invalid"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    IsButtonPressed = false;
                }
                else if (response.Contains("ObjectNotFoundException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("User not found!");
                    IsButtonPressed = false;
                }
                else
                {
                    // The token arrives as a JSON string, so its double quotes are stripped: a
                    // reply of "abc" in quotes becomes abc.
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    // The heading and the server message wait for GetUserData to call back.
                    ProfileUIManager.instance.GetUserData(() =>
                    {
                        if (currName == string.Empty)
                        {
                            WelcomeHeading.gameObject.SetActive(false);
                            WelcomeHeading.text = string.Empty;
                        }
                        else
                        {
                            WelcomeHeading.gameObject.SetActive(true);
                            WelcomeHeading.text = "Welcome \n" + currName;
                        }
                        try
                        {
                            // The reply is parsed as JSON; a non-empty message field is shown in a
                            // popup, and an exception while reading it is caught and logged.
                            ServiceCall.GetMessage((mresult) =>
                            {
                                JSONObject _j = new JSONObject(mresult);
                                try
                                {
                                    if (!string.IsNullOrEmpty(_j["message"].str))
                                    {
                                        PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                    }
                                }
                                catch (Exception _e)
                                {
                                    Debug.LogError(_e.Message);
                                }

                                // The guard is also cleared at once further down; this second
                                // clear runs when the message arrives.
                                IsButtonPressed = false;
                            });
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }

                    });
              
                    GoogleTracking.LogScreen("Home Screen");
                    IsButtonPressed = false;
                    // Fading the genie out ends the welcome flow on every success path.
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    // AddOnFinished adds to the genie tween's callbacks; this one deactivates the
                    // whole welcome screen and sets currPanel to null, which leaves every back
                    // branch unmatched.
                    _b.AddOnFinished(new EventDelegate(() =>
                    {
                        IsButtonPressed = false;
                        WelcomeScreen.SetActive(false);
                        currPanel = null;
                        // ShowPlayScreen is false only after OnPlayPressed in this run, until
                        // CheckLoginTime sets it true again.
                        if (ShowPlayScreen)
                        {
                            PlayScreen.SetActive(true);
                            TweenAlpha _c = PlayScreen.GetComponent<TweenAlpha>();
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                        }
                        else
                        {
                            GameSelectScreen.SetActive(true);
                            TweenAlpha _c = GameSelectScreen.GetComponent<TweenAlpha>();
                            _c.style = UITweener.Style.Once;
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                        }
                    }));
                }
            });

        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please fill the details!");
            IsButtonPressed = false;
        }

    }

    /// <summary>
    /// Password-only sign-in for the saved profile in currentUsername: sends an empty email with
    /// that username and, on success, follows the token, profile and genie steps of
    /// OnSignInPressed, setting the heading and fetching the server message inside the fade
    /// callback.
    /// </summary>
    public void OnOnlyPassSignInPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        if (currentUsername != string.Empty && OnlyPassSignInPassword.value != string.Empty)
        {
            string email = string.Empty;
            ServiceCall.SignIn(email, OnlyPassSignInPassword.value, currentUsername, (response) =>
            {
                Debug.LogError(response);
                if (response.Contains("Invalid"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    IsButtonPressed = false;
                }
                else if (response.Contains("ObjectNotFoundException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("User not found!");
                    IsButtonPressed = false;
                }
                else
                {
                    // Quotes are stripped from the token reply as in OnSignInPressed.
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    // GetUserData gets no callback here; the heading is set in the fade callback
                    // instead.
                    ProfileUIManager.instance.GetUserData(null);
                    IsButtonPressed = false;
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    _b.AddOnFinished(new EventDelegate(() =>
                    {
                        IsButtonPressed = false;
                        WelcomeScreen.SetActive(false);
                        currPanel = null;
                        // ShowPlayScreen is forced true just before the test, so this path always
                        // opens PlayScreen.
                        ShowPlayScreen = true;
                        if (ShowPlayScreen)
                        {
                            PlayScreen.SetActive(true);
                            if (currName == string.Empty)
                            {
                                WelcomeHeading.gameObject.SetActive(false);
                                WelcomeHeading.text = string.Empty;
                            }
                            else
                            {
                                WelcomeHeading.gameObject.SetActive(true);
                                WelcomeHeading.text = "Welcome \n" + currName;
                            }
                            try
                            {
                                ServiceCall.GetMessage((mresult) =>
                                {
                                    Debug.Log(mresult);
                                    JSONObject _j = new JSONObject(mresult);
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(_j["message"].str))
                                        {
                                            PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    IsButtonPressed = false;
                                });
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e.Message);
                            }
                            TweenAlpha _c = PlayScreen.GetComponent<TweenAlpha>();
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                        }
                        else
                        {
                            GameSelectScreen.SetActive(true);
                            TweenAlpha _c = GameSelectScreen.GetComponent<TweenAlpha>();
                            _c.style = UITweener.Style.Once;
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                        }
                    }));
                }
            });

        }
        else
        {
            // The two fields are checked in turn so the popup names the first missing one; the
            // guard is released either way.
            if (currentUsername == string.Empty)
            {
                PopupManager.inst.ShowPopupWithoutOptions("User not selected");
            }
            else if (OnlyPassSignInPassword.value == string.Empty)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Please enter password!");
            }
            IsButtonPressed = false;
        }
    }
    
    /// <summary>
    /// Fades the terms overlay in and sets IsEscapePressed, so the back button does nothing until
    /// HideInstruction runs.
    /// </summary>
    public void ShowInstruction()
    {
        Instructions.SetActive(true);
        TweenAlpha _a = Instructions.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
        IsEscapePressed = true;
    }

    /// <summary>
    /// Requires termsToggle to be on; fades the overlay out and re-enables back navigation. The
    /// overlay is faded rather than deactivated, so Escape stops being blocked once its alpha drops
    /// below 1.
    /// </summary>
    public void HideInstruction()
    {
        if (termsToggle.value)
        {
            TweenAlpha _a = Instructions.GetComponent<TweenAlpha>();
            _a.style = UITweener.Style.Once;
            _a.from = 1f;
            _a.to = 0f;
            _a.ResetToBeginning();
            _a.Play();

            IsEscapePressed = false;
        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please agree to terms and conditions first");
        }
    }

    /// <summary>
    /// Opens the terms page in the system browser.
    /// </summary>
    public void OnViewTerms()
    {
        Application.OpenURL("http://www.brainapp.example/termsandconditions.html");
    }

    /// <summary>
    /// New user: fades the question screen out and opens the date picker after the fade, shows the
    /// terms overlay on top, fades the back button in and turns credits taps off. The picker is set
    /// to day 1, the first month name and 1995 only when a DateHandler exists; without one the
    /// fields keep their current values.
    /// </summary>
    public void OnNoPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = DoIKnowYou.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        Invoke("OpenDOB", _a.duration);
        GoogleTracking.LogScreen("DOB Screen");
        ShowInstruction();

        BackButton.SetActive(true);
        TweenAlpha _b = BackButton.GetComponent<TweenAlpha>();
        _b.from = 0f;
        _b.to = 1f;
        _b.ResetToBeginning();
        _b.Play();

        creditsCollider.enabled = false;

        // This early return comes after the transitions and logging, so the screens still change
        // when no DateHandler is present.
        if (DateHandler.instance == null)
            return;

        // The defaults are written both through the UIInput components and directly into the
        // labels.
        date.GetComponent<UIInput>().value = "1";
        month.GetComponent<UILabel>().text = DateHandler.Months[0];
        year.GetComponent<UIInput>().value = "1995";

        date.text = "1";
        month.text = DateHandler.Months[0];
        year.text = "1995";
    }

    /// <summary>
    /// Marks the account as a parent. For a Google or Facebook sign-up it registers at once with
    /// the stored social values, gender and date of birth; on any error it shows the message and
    /// reopens the choice screen, and on success it keeps the token, sets the heading, fetches the
    /// server message, updates level details and opens the welcome screen after the genie fades.
    /// Otherwise it opens the social login panel.
    /// </summary>
    public void OnParentPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = IndiSelectionScreen.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        IsParent = true;
        IsANormal = false;
        IsAParent = true;
        IsAChild = false;
        if (IsSocialSignUp_gp)
        {
            // The Google call sends the email from values; the Facebook call below takes none.
            ServiceCall.GoogleSignUp(values["AccessToken"], currentSelectedGender, dateOfBirth, values["email"], (response) =>
            {
                // currName is taken from values before the reply is checked, so it is already in
                // place for OpenWelcomeScreen.
                currName = values["firstName"];
                Debug.LogError(response);
                // The specific exception names are tested before the generic lowercase test; each
                // failure reopens the choice screen, which also clears IsButtonPressed.
                if (response.Contains("UsernameAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("EmailAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("exception"))
                {
                    // Generic failures carry a JSON body whose message field is shown.
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    OpenIndiSelection();
                }
                else
                {
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    if (currName == string.Empty)
                    {
                        Debug.Log("Not Displaying Name");
                        WelcomeHeading.gameObject.SetActive(false);
                        WelcomeHeading.text = string.Empty;
                    }
                    else
                    {
                        Debug.Log("Displaying Name");
                        WelcomeHeading.gameObject.SetActive(true);
                        WelcomeHeading.text = "Welcome \n" + currName;
                    }
                    try
                    {
                        ServiceCall.GetMessage((mresult) =>
                        {
                            JSONObject _j = new JSONObject(mresult);
                            try
                            {
                                if (!string.IsNullOrEmpty(_j["message"].str))
                                {
                                    PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            IsButtonPressed = false;
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    // CheckLoginTime sets ShowPlayScreen back to true for the new account.
                    CheckLoginTime();
                    ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    // OpenWelcomeScreen runs after the genie fade's duration and shows PlayScreen
                    // with the heading.
                    Invoke("OpenWelcomeScreen", _b.duration);
                }
            });
        }
        else if (IsSocialSignUp_fb)
        {
            // Same as the Google branch apart from the missing email argument; this one also logs
            // the home screen.
            ServiceCall.FacebookSignUp(values["AccessToken"], currentSelectedGender, dateOfBirth, (response) =>
            {
                currName = values["firstName"];
                Debug.LogError(response);
                if (response.Contains("UsernameAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("EmailAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("exception"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    OpenIndiSelection();
                }
                else
                {
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    if (currName == string.Empty)
                    {
                        WelcomeHeading.gameObject.SetActive(false);
                        WelcomeHeading.text = string.Empty;
                    }
                    else
                    {
                        WelcomeHeading.gameObject.SetActive(true);
                        WelcomeHeading.text = "Welcome \n" + currName;
                    }
                    try
                    {
                        ServiceCall.GetMessage((mresult) =>
                        {
                            JSONObject _j = new JSONObject(mresult);
                            try
                            {
                                if (!string.IsNullOrEmpty(_j["message"].str))
                                {
                                    PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            IsButtonPressed = false;
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    GoogleTracking.LogScreen("Home Screen");
                    CheckLoginTime();
                    ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    Invoke("OpenWelcomeScreen", _b.duration);
                }
            });
        }
        else
        {
            // Email-and-password path: opens the SocialLogin panel, from which OnSignUpPressed
            // goes on to the parent form because IsAParent is now set.
            Invoke("OpenSocialPanel", _a.duration);
        }
        // Logged on every path, the social ones included.
        GoogleTracking.LogScreen("Parent Sign Up Screen");
    }

    /// <summary>
    /// Shows the date picker in place of the choice screen and releases the tap guard.
    /// </summary>
    public void OpenDOBParent()
    {
        IsButtonPressed = false;
        IndiSelectionScreen.SetActive(false);
        DOB.SetActive(true);
        currPanel = DOB;
        TweenAlpha _a = DOB.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Same flow as OnParentPressed for an individual account: IsANormal is set and IsAParent
    /// cleared, so OnSignUpPressed opens the individual form; IsParent is left unchanged.
    /// </summary>
    public void OnIndividualPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = IndiSelectionScreen.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        IsANormal = true;
        IsAParent = false;
        IsAChild = false;

        if (IsSocialSignUp_gp)
        {
            ServiceCall.GoogleSignUp(values["AccessToken"], currentSelectedGender, dateOfBirth, values["email"], (response) =>
            {
                currName = values["firstName"];
                Debug.LogError(response);
                if (response.Contains("UsernameAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("EmailAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("exception"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    OpenIndiSelection();
                }
                else
                {
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    if (currName == string.Empty)
                    {
                        Debug.Log("Not Displaying Name");
                        WelcomeHeading.gameObject.SetActive(false);
                        WelcomeHeading.text = string.Empty;
                    }
                    else
                    {
                        Debug.Log("Displaying Name");
                        WelcomeHeading.gameObject.SetActive(true);
                        WelcomeHeading.text = "Welcome \n" + currName;
                    }
                    try
                    {
                        ServiceCall.GetMessage((mresult) =>
                        {
                            JSONObject _j = new JSONObject(mresult);
                            try
                            {
                                if (!string.IsNullOrEmpty(_j["message"].str))
                                {
                                    PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            IsButtonPressed = false;
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    CheckLoginTime();
                    ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    Invoke("OpenWelcomeScreen", _b.duration);
                }
            });
        }
        else if (IsSocialSignUp_fb)
        {
            // Facebook counterpart of the Google branch above, without the email argument.
            ServiceCall.FacebookSignUp(values["AccessToken"], currentSelectedGender, dateOfBirth, (response) =>
            {
                currName = values["firstName"];
                Debug.LogError(response);
                if (response.Contains("UsernameAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("EmailAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                    OpenIndiSelection();
                }
                else if (response.Contains("exception"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    OpenIndiSelection();
                }
                else
                {
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    if (currName == string.Empty)
                    {
                        WelcomeHeading.gameObject.SetActive(false);
                        WelcomeHeading.text = string.Empty;
                    }
                    else
                    {
                        WelcomeHeading.gameObject.SetActive(true);
                        WelcomeHeading.text = "Welcome \n" + currName;
                    }
                    try
                    {
                        ServiceCall.GetMessage((mresult) =>
                        {
                            JSONObject _j = new JSONObject(mresult);
                            try
                            {
                                if (!string.IsNullOrEmpty(_j["message"].str))
                                {
                                    PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            IsButtonPressed = false;
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    GoogleTracking.LogScreen("Home Screen");
                    CheckLoginTime();
                    ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    Invoke("OpenWelcomeScreen", _b.duration);
                }
            });
        }
        else
        {
            IsANormal = true;
            Invoke("OpenSocialPanel", _a.duration);
        }
        GoogleTracking.LogScreen("Individual Sign Up Screen");
    }

    /// <summary>
    /// Starts Facebook login with true after a connection check and shows the activity loader; the
    /// sign-up handlers below pass false. OnSuccessfulFacebookLogin later branches on currPanel to
    /// decide what the login is for.
    /// </summary>
    public void OnFacebookLoginPressed()
    {
        if (ServiceCall.CheckConnection())
        {
            SocialNetwork.instance.OnFacebookLogin(true);
            ActivityIndicator.SetLoader(true);
            GoogleTracking.LogScreen("Facebook Sign In Screen");
        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
        }
    }

    /// <summary>
    /// Google login with the same connection check; no activity loader is shown on this path.
    /// </summary>
    public void OnGoogleLoginPressed()
    {
        if (ServiceCall.CheckConnection())
        {
            SocialNetwork.instance.OnGoogleSignIn(true);
            GoogleTracking.LogScreen("Google Sign In Screen");
        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection");
        }
    }

    /// <summary>
    /// Starts Facebook sign-up with false; unlike the login handlers there is no connection check
    /// first.
    /// </summary>
    public void OnFacebookSignUpPressed()
    {
        SocialNetwork.instance.OnFacebookLogin(false);
        ActivityIndicator.SetLoader(true);
        GoogleTracking.LogScreen("Facebook Sign Up Screen");
    }

    /// <summary>
    /// Starts Google sign-up with false, without a connection check or loader.
    /// </summary>
    public void OnGoogleSignUpPressed()
    {
        SocialNetwork.instance.OnGoogleSignIn(false);
        GoogleTracking.LogScreen("Google Sign Up Screen");
    }

    /// <summary>
    /// Handles a finished Google login by the panel on screen: on the parent, individual or social
    /// sign-up panels it registers with gender and date of birth; on the child form it keeps the
    /// account data for the parent-email form; on SignIn or the saved-profile grid it calls the
    /// same service with empty gender and date and treats a token reply as a sign-in. On any other
    /// panel it does nothing.
    /// </summary>
    public void OnSuccessfulGoogleLogin(Dictionary<string,string> mResult)
    {
        if (currPanel == ParentSignUp || currPanel == SignUp || currPanel== SocialLogin)
        {
            Debug.Log("Gender : " + currentSelectedGender + "\nDOB : " + dateOfBirth);
            ServiceCall.GoogleSignUp(mResult["AccessToken"], currentSelectedGender, dateOfBirth, mResult["email"], (response) =>
            {
                currName = mResult["firstName"];
                Debug.LogError(response);
                if (response.Contains("UsernameAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                }
                else if (response.Contains("EmailAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                }
                else if (response.Contains("exception"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                }
                else
                {
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    if (currName == string.Empty)
                    {
                        Debug.Log("Not Displaying Name");
                        WelcomeHeading.gameObject.SetActive(false);
                        WelcomeHeading.text = string.Empty;
                    }
                    else
                    {
                        Debug.Log("Displaying Name");
                        WelcomeHeading.gameObject.SetActive(true);
                        WelcomeHeading.text = "Welcome \n" + currName;
                    }
                    try
                    {
                        ServiceCall.GetMessage((mresult) =>
                        {
                            JSONObject _j = new JSONObject(mresult);
                            try
                            {
                                if (!string.IsNullOrEmpty(_j["message"].str))
                                {
                                    PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            IsButtonPressed = false;
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    CheckLoginTime();
                    ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    Invoke("OpenWelcomeScreen", _b.duration);
                }
            });
        }
        else if (currPanel == ChildSignUp)
        {
            // The Google id becomes the child's username and a random password is generated,
            // because the child is later registered through RegisterChild with these values.
            currEmail = mResult["email"];
            currUsername = mResult["id"];
            currPassword = GenerateAccountPassword();
            currFirstName = mResult["firstName"];
            currLastName = mResult["lastName"];
            TweenAlpha _a = ChildSignUp.GetComponent<TweenAlpha>();
            _a.from = 1;
            _a.to = 0;
            _a.ResetToBeginning();
            _a.Play();
            // The parent-email form opens after the child form has faded out.
            Invoke("OpenAfterFbChildSignUp", _a.duration);
        }
        else if(currPanel == SignIn || currPanel == PreSelectedLogin)
        {
            // Empty gender and date are passed; the reply is checked for Invalid and
            // ObjectNotFoundException as in the password sign-in.
            ServiceCall.GoogleSignUp(mResult["AccessToken"], string.Empty, string.Empty, mResult["email"], (response) =>
            {
                if (response.Contains("Invalid"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    IsButtonPressed = false;
                }
                else if (response.Contains("ObjectNotFoundException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("User not found!");
                    IsButtonPressed = false;
                }
                else
                {
                    // currName comes from the Google first name, not from the loaded profile.
                    currName = mResult["firstName"];
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    ProfileUIManager.instance.GetUserData(null);
                    try
                    {
                        ServiceCall.GetMessage((mresult) =>
                        {
                            JSONObject _j = new JSONObject(mresult);
                            try
                            {
                                if (!string.IsNullOrEmpty(_j["message"].str))
                                {
                                    PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            IsButtonPressed = false;
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    IsButtonPressed = false;
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    _b.AddOnFinished(new EventDelegate(() =>
                    {
                        IsButtonPressed = false;
                        // CheckLoginTime runs in the fade callback before ShowPlayScreen is read,
                        // so this path opens PlayScreen.
                        CheckLoginTime();
                        WelcomeScreen.SetActive(false);
                        currPanel = null;
                        if (ShowPlayScreen)
                        {
                            PlayScreen.SetActive(true);
                            if (currName == string.Empty)
                            {
                                Debug.Log("Not Displaying Name");
                                WelcomeHeading.gameObject.SetActive(false);
                                WelcomeHeading.text = string.Empty;
                            }
                            else
                            {
                                Debug.Log("Displaying Name");
                                WelcomeHeading.gameObject.SetActive(true);
                                WelcomeHeading.text = "Welcome \n" + currName;
                            }
                            GoogleTracking.LogScreen("Home Screen");
                            TweenAlpha _c = PlayScreen.GetComponent<TweenAlpha>();
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                        }
                        else
                        {
                            GameSelectScreen.SetActive(true);
                            TweenAlpha _c = GameSelectScreen.GetComponent<TweenAlpha>();
                            _c.style = UITweener.Style.Once;
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                        }
                    }));
                }
            });
        }

    }

    /// <summary>
    /// Facebook counterpart of OnSuccessfulGoogleLogin with the same panel dispatch; its sign-up
    /// call takes no email, and on the sign-in path the server message is fetched inside the fade
    /// callback.
    /// </summary>
    public void OnSuccessfulFacebookLogin(Dictionary<string,string> mResult)
    {
        if (currPanel == ParentSignUp || currPanel == SignUp || currPanel== SocialLogin)
        {
            Debug.Log("Gender : " + currentSelectedGender + "\nDOB : " + dateOfBirth);
            ServiceCall.FacebookSignUp(mResult["AccessToken"], currentSelectedGender, dateOfBirth, (response) =>
            {
                currName = mResult["firstName"];
                Debug.LogError(response);
                if (response.Contains("UsernameAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                }
                else if (response.Contains("EmailAlreadyRegisteredException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                }
                else if (response.Contains("exception"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                }
                else
                {
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    if (currName == string.Empty)
                    {
                        WelcomeHeading.gameObject.SetActive(false);
                        WelcomeHeading.text = string.Empty;
                    }
                    else
                    {
                        WelcomeHeading.gameObject.SetActive(true);
                        WelcomeHeading.text = "Welcome \n" + currName;
                    }
                    try
                    {
                        ServiceCall.GetMessage((mresult) =>
                        {
                            JSONObject _j = new JSONObject(mresult);
                            try
                            {
                                if (!string.IsNullOrEmpty(_j["message"].str))
                                {
                                    PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            IsButtonPressed = false;
                        });
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                    }
                    GoogleTracking.LogScreen("Home Screen");
                    CheckLoginTime();
                    ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    Invoke("OpenWelcomeScreen", _b.duration);
                }
            });
        }
        else if (currPanel == ChildSignUp)
        {
            // The Facebook id becomes the child's username and a generated password is stored with
            // the names for OnAfterFbChildSignUpPressed.
            currEmail = mResult["email"];
            currUsername = mResult["id"];
            currPassword = GenerateAccountPassword();
            currFirstName = mResult["firstName"];
            currLastName = mResult["lastName"];
            TweenAlpha _a = ChildSignUp.GetComponent<TweenAlpha>();
            _a.from = 1;
            _a.to = 0;
            _a.ResetToBeginning();
            _a.Play();
            Invoke("OpenAfterFbChildSignUp", _a.duration);
        }
        else if(currPanel == SignIn || currPanel == PreSelectedLogin)
        {
            // Sign-in through the sign-up call with empty gender and date, checked like the
            // password sign-in reply.
            ServiceCall.FacebookSignUp(mResult["AccessToken"], string.Empty, string.Empty, (response) =>
            {
                if (response.Contains("Invalid"))
                {
                    JSONObject data = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    IsButtonPressed = false;
                }
                else if (response.Contains("ObjectNotFoundException"))
                {
                    PopupManager.inst.ShowPopupWithoutOptions("User not found!");
                    IsButtonPressed = false;
                }
                else
                {
                    currName = mResult["firstName"];
                    ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                    ServiceCall.SendToken((mRes) =>
                    {
                        Debug.Log(mRes);
                    });
                    ProfileUIManager.instance.GetUserData(null);
                    IsButtonPressed = false;
                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                    _b.style = UITweener.Style.Once;
                    _b.from = 1f;
                    _b.to = 0f;
                    _b.ResetToBeginning();
                    _b.Play();
                    _b.AddOnFinished(new EventDelegate(() =>
                    {
                        IsButtonPressed = false;
                        // As in the Google path, CheckLoginTime runs before ShowPlayScreen is
                        // tested, so PlayScreen opens.
                        CheckLoginTime();
                        WelcomeScreen.SetActive(false);
                        currPanel = null;
                        if (ShowPlayScreen)
                        {
                            PlayScreen.SetActive(true);
                            if (currName == string.Empty)
                            {
                                WelcomeHeading.gameObject.SetActive(false);
                                WelcomeHeading.text = string.Empty;
                            }
                            else
                            {
                                WelcomeHeading.gameObject.SetActive(true);
                                WelcomeHeading.text = "Welcome \n" + currName;
                            }
                            TweenAlpha _c = PlayScreen.GetComponent<TweenAlpha>();
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                            try
                            {
                                ServiceCall.GetMessage((mresult) =>
                                {
                                    JSONObject _j = new JSONObject(mresult);
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(_j["message"].str))
                                        {
                                            PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    IsButtonPressed = false;
                                });
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e.Message);
                            }
                        }
                        else
                        {
                            GameSelectScreen.SetActive(true);
                            TweenAlpha _c = GameSelectScreen.GetComponent<TweenAlpha>();
                            _c.style = UITweener.Style.Once;
                            _c.from = 0f;
                            _c.to = 1f;
                            _c.ResetToBeginning();
                            _c.Play();
                        }
                    }));
                }
            });
        }
    }

    /// <summary>
    /// Makes a random password for social child accounts from 24 bytes of a cryptographic random
    /// generator. BitConverter writes each byte as two uppercase hex digits joined by hyphens;
    /// removing the hyphens leaves 48 characters. Bytes 0A and FF give 0A-FF and then 0AFF.
    /// </summary>
    private static string GenerateAccountPassword()
    {
        byte[] bytes = new byte[24];
        using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
        {
            rng.GetBytes(bytes);
        }
        return BitConverter.ToString(bytes).Replace("-", string.Empty);
    }

    /// <summary>
    /// Shows the form that asks for the parent email after a Google or Facebook child login, and
    /// makes it currPanel.
    /// </summary>
    void OpenAfterFbChildSignUp()
    {
        ChildSignUp.SetActive(false);
        AfterFbChildSignup.SetActive(true);
        currPanel = AfterFbChildSignup;
        TweenAlpha _a = AfterFbChildSignup.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Registers the child from the social data in currEmail, currPassword, currUsername and the
    /// names, with the typed parent email, dateOfBirth and gender. Success follows the usual token,
    /// server message, level update and genie fade to OpenWelcomeScreen.
    /// </summary>
    public void OnAfterFbChildSignUpPressed()
    {
        if (IsButtonPressed)
        {
            return;
        }
        IsButtonPressed = true;
        if (AfterFbChildPatentEmail.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter parent's email id!");
            IsButtonPressed = false;
            return;
        }
        
        ServiceCall.RegisterChild(currEmail, currPassword, AfterFbChildPatentEmail.value, currUsername, dateOfBirth, currFirstName, currLastName, currentSelectedGender, (response) =>
        {
            // currName is set before the reply is checked.
            currName =currFirstName;
            Debug.LogError(response);
            if (response.Contains("UsernameAlreadyRegisteredException"))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
            }
            else if (response.Contains("EmailAlreadyRegisteredException"))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
            }
            else if (response.Contains("exception"))
            {
                JSONObject data = new JSONObject(response);
                PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
            }
            else
            {
                ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                ServiceCall.SendToken((mRes) =>
                {
                    Debug.Log(mRes);
                });
                try
                {
                    ServiceCall.GetMessage((mresult) =>
                    {
                        JSONObject _j = new JSONObject(mresult);
                        try
                        {
                            if (!string.IsNullOrEmpty(_j["message"].str))
                            {
                                PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // On this path IsButtonPressed is cleared when the server message arrives.
                        IsButtonPressed = false;
                    });
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                }
                CheckLoginTime();
                ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                _b.style = UITweener.Style.Once;
                _b.from = 1f;
                _b.to = 0f;
                _b.ResetToBeginning();
                _b.Play();
                Invoke("OpenWelcomeScreen", _b.duration);
            }
        });
    }

    /// <summary>
    /// Confirms the date picker: caps the day at DateHandler.MaxDate and keeps the year within
    /// MinYear and MaxYear, writing capped values back into the inputs, builds dateOfBirth, fades
    /// the picker out and chooses the next panel. int.Parse throws on an empty or non-numeric day
    /// or year.
    /// </summary>
    public void OnSetDatePressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        int _d = int.Parse(date.text);
        int _y = int.Parse(year.text);
        // Only an upper bound applies to the day: 31 with MaxDate 30 becomes 30.
        if (_d > DateHandler.instance.MaxDate)
        {
            date.GetComponent<UIInput>().value = DateHandler.instance.MaxDate.ToString();
            _d = DateHandler.instance.MaxDate;
        }
        if (_y > DateHandler.instance.MaxYear)
        {
            year.GetComponent<UIInput>().value = DateHandler.instance.MaxYear.ToString();
            _y = DateHandler.instance.MaxYear;
        }
        else if (_y < DateHandler.instance.MinYear)
        {
            year.GetComponent<UIInput>().value = DateHandler.instance.MinYear.ToString();
            _y = DateHandler.instance.MinYear;
        }
        Debug.Log(_d + "  " + DateHandler.instance.MaxDate);
        // birthDate uses the capped _d and _y and serves only the age test below.
        DateTime birthDate = new DateTime(_y, DateHandler.instance.getMonthIndex(month.text), _d);
        DateTime currentDate = DateTime.Today;
        dateOfBirth = date.text + "-" + DateHandler.instance.getMonthIndex(month.text).ToString() + "-" + year.text;
        // The second assignment replaces the first, so dateOfBirth is month-day-year built from
        // the label texts: month index 3, day 7 and year 1995 give 3-7-1995.
        dateOfBirth = DateHandler.instance.getMonthIndex(month.text).ToString() + "-" + date.text + "-" + year.text;
        Debug.Log("date of birth : " + dateOfBirth);
        TweenAlpha _a = DOB.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        // A parent adding children gets the add-child form for each date.
        if (IsAddingChild)
        {
            Invoke("OpenAddChildScreen", _a.duration);
        }
        else if (IsSocialSignUp_fb || IsSocialSignUp_gp)
        {
            Invoke("OpenIndiSelection", _a.duration);
            GoogleTracking.LogScreen("Individual Selection Screen");

        }
        else if (currentDate.Year - birthDate.Year > 18)
        {
            Invoke("OpenIndiSelection", _a.duration);
            GoogleTracking.LogScreen("Individual Selection Screen");
        }
        else
        {
            // Marks a child account before the child form opens.
            IsAChild = true;
            IsAParent = false;
            IsANormal = false;
            Invoke("OpenChildSignUp", _a.duration);
            GoogleTracking.LogScreen("Child Sign Up Screen");
        }
        // Logged after whichever branch ran.
        GoogleTracking.LogScreen("Gender Screen");
    }

    /// <summary>
    /// Shows the gender panel in place of the date picker and releases the tap guard.
    /// </summary>
    void OpenGenderPanel()
    {
        IsButtonPressed = false;
        Gender.SetActive(true);
        currPanel = Gender;
        DOB.SetActive(false);
        TweenAlpha _a = Gender.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Sets gender M and routes like OnSetDatePressed, without the add-child branch. dateOfBirth is
    /// rebuilt from the picker before the tap guard is tested, so it changes even for an ignored
    /// tap; the day is capped at MaxDate for birthDate only.
    /// </summary>
    public void OnMalePressed()
    {
        int _d = int.Parse(date.text);

        if (_d > DateHandler.instance.MaxDate)
        {
            _d = DateHandler.instance.MaxDate;
        }
        // int.Parse on year.text and date.text throws for empty or non-numeric fields.
        DateTime birthDate = new DateTime(int.Parse(year.text), DateHandler.instance.getMonthIndex(month.text), _d);
        DateTime currentDate = DateTime.Today;
        dateOfBirth = date.text + "-" + DateHandler.instance.getMonthIndex(month.text).ToString() + "-" + year.text;
        dateOfBirth = DateHandler.instance.getMonthIndex(month.text).ToString() + "-" + date.text + "-" + year.text;
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = Gender.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        currentSelectedGender = "M";
        if (IsSocialSignUp_fb || IsSocialSignUp_gp)
        {
            Invoke("OpenIndiSelection", _a.duration);
            GoogleTracking.LogScreen("Individual Selection Screen");

        }
       else if (currentDate.Year - birthDate.Year > 18)
        {
            Invoke("OpenIndiSelection", _a.duration);
            GoogleTracking.LogScreen("Individual Selection Screen");
        }
        else
        {
            IsAChild = true;
            IsAParent = false;
            IsANormal = false;
            Invoke("OpenChildSignUp", _a.duration);
            GoogleTracking.LogScreen("Child Sign Up Screen");
        }
    }

    /// <summary>
    /// Shows the social login panel, deactivates the gender and choice panels and releases the tap
    /// guard.
    /// </summary>
    public void OpenSocialPanel()
    {
        IsButtonPressed = false;
        SocialLogin.SetActive(true);
        currPanel = SocialLogin;
        Gender.SetActive(false);
        IndiSelectionScreen.SetActive(false);
        TweenAlpha _a = SocialLogin.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// From the social login panel, opens the parent form when IsAParent is set and the individual
    /// form otherwise, including when no account type was chosen.
    /// </summary>
    public void OnSignUpPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = SocialLogin.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        if (IsAParent)
        {
            Invoke("OpenParentSignUp", _a.duration);
        }
        else
        {
            Invoke("OpenNormalSignUp", _a.duration);
        }
    }

    /// <summary>
    /// Deactivates the gender and choice panels and fades the parent form in from 0.
    /// </summary>
    void OpenParentSignUp()
    {
        IsButtonPressed = false;
        Gender.SetActive(false);
        IndiSelectionScreen.SetActive(false);
        ParentSignUp.SetActive(true);
        currPanel = ParentSignUp;
        TweenAlpha _a = ParentSignUp.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Fades the child form in and makes it currPanel, which OnSuccessful*Login checks to start the
    /// social child flow.
    /// </summary>
    void OpenChildSignUp()
    {
        IsButtonPressed = false;
        ChildSignUp.SetActive(true);
        currPanel = ChildSignUp;
        Gender.SetActive(false);
        IndiSelectionScreen.SetActive(false);
        TweenAlpha _a = ChildSignUp.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Fades the individual form in after deactivating the choice and gender panels.
    /// </summary>
    void OpenNormalSignUp()
    {
        IsButtonPressed = false;
        SignUp.SetActive(true);
        currPanel = SignUp;
        IndiSelectionScreen.SetActive(false);
        Gender.SetActive(false);
        IndiSelectionScreen.SetActive(false);
        TweenAlpha _a = SignUp.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    /// <summary>
    /// Sets gender F and routes the user. Unlike OnMalePressed it has no tap guard and tests the
    /// add-child loop and IsParent before the age test, sending those to the add-child and parent
    /// forms.
    /// </summary>
    public void OnFemalePressed()
    {
        int _d = int.Parse(date.text);
        if (_d > DateHandler.instance.MaxDate)
        {
            _d = DateHandler.instance.MaxDate;
        }
        DateTime birthDate = new DateTime(int.Parse(year.text), DateHandler.instance.getMonthIndex(month.text), _d);
        DateTime currentDate = DateTime.Today;
        dateOfBirth = date.text + "-" + DateHandler.instance.getMonthIndex(month.text).ToString() + "-" + year.text;
        dateOfBirth = DateHandler.instance.getMonthIndex(month.text).ToString() + "-" + date.text + "-" + year.text;

        TweenAlpha _a = Gender.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        currentSelectedGender = "F";
        if (IsAddingChild)
        {
            Invoke("OpenAddChildScreen", _a.duration);
        }
        else if (IsSocialSignUp_fb || IsSocialSignUp_gp)
        {
            Invoke("OpenIndiSelection", _a.duration);
            GoogleTracking.LogScreen("Individual Selection Screen");
        }
        else if (IsParent)
        {
            Invoke("OpenParentSignUp", _a.duration);
            GoogleTracking.LogScreen("Parent Sign Up Screen");
        }
        else if (currentDate.Year - birthDate.Year > 18)
        {
            Invoke("OpenIndiSelection", _a.duration);
            GoogleTracking.LogScreen("Individual Sign Up Screen");
        }
        else
        {
            IsAChild = true;
            IsAParent = false;
            IsANormal = false;
            Invoke("OpenChildSignUp", _a.duration);
            GoogleTracking.LogScreen("Child Sign Up Screen");
        }
    }

    /// <summary>
    /// Validates the parent form field by field and shows the first problem in a popup. With zero
    /// children it registers the parent at once through RegisterChild with an empty parent email;
    /// with another count it keeps the parent details and starts the add-child loop, and
    /// RegisterParent runs only after the last child.
    /// </summary>
    public void OnParentLogin()
    {
        if (ParentUsername.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter username!");
        }
        else if (ParentUsername.value.Length < 6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Username must be atleast 6 characters!");
        }
        else if (ParentFirstName.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter first name!");
        }
        else if (ParentFirstName.value == string.Empty && ParentLastName.value.Length >= 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name must be atleast 1 letter");
        }
        else if (ParentLastName.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter last name!");
        }
        else if (ParentFirstName.value.Length < 3 && ParentLastName.value.Length < 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name or Last name must be atleast 3 characters!");
        }
        else if (ParentEmail.value != string.Empty && ParentUsername.value != string.Empty && ParentPassword.value != string.Empty)
        {
            if (!IsValidEmail(ParentEmail.value))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Invalid email!");
            }
            else if (ParentPassword.value.Length < 6)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters!");
            }
            else
            {
                // TryParse leaves CurrentChildCount at 0 for blank or non-numeric input, so such a
                // value takes the register-now path; any non-zero number, negative ones included,
                // starts the add-child loop.
                int.TryParse(ParentChildCount.value, out CurrentChildCount);
                if (ParentPassword.value == ParentConfirmPassword.value)
                {
                    if (CurrentChildCount == 0)
                    {
                        // Registers the parent alone through RegisterChild, with the parent's
                        // email as the account email and an empty parent-email argument.
                        ServiceCall.RegisterChild(ParentEmail.value, ParentPassword.value, string.Empty, ParentUsername.value, dateOfBirth, ParentFirstName.value, ParentLastName.value, currentSelectedGender, (response) =>
                        {
                            currName = ParentFirstName.value;
                            Debug.LogError(response);
                            if (response.Contains("UsernameAlreadyRegisteredException"))
                            {
                                PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                            }
                            else if (response.Contains("EmailAlreadyRegisteredException"))
                            {
                                PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                            }
                            else if (response.Contains("exception"))
                            {
                                JSONObject data = new JSONObject(response);
                                PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                            }
                            else
                            {
                                ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                                // Stores the email on the current user record before level details
                                // are updated.
                                ProfileUIManager.instance.CurrentLoggedInUser.emailID = ParentEmail.value;
                                ServiceCall.SendToken((mRes) =>
                                {
                                    Debug.Log(mRes);
                                });
                                ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
         
                                try
                                {
                                    ServiceCall.GetMessage((mresult) =>
                                    {
                                        JSONObject _j = new JSONObject(mresult);
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(_j["message"].str))
                                            {
                                                PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }

                                        IsButtonPressed = false;
                                    });
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError(e.Message);
                                }
                                ProfileUIManager.instance.ValidateUser();
                                CheckLoginTime();
                                TweenAlpha _a = ParentSignUp.GetComponent<TweenAlpha>();
                                _a.style = UITweener.Style.Once;
                                _a.from = 1f;
                                _a.to = 0f;
                                _a.ResetToBeginning();
                                _a.Play();
                                GoogleTracking.LogScreen("Home Screen");
                                // CurrentChildCount was zero when the request was sent; the else
                                // branch applies only if it changed while the reply was pending.
                                if (CurrentChildCount == 0)
                                {
                                    TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                                    _b.style = UITweener.Style.Once;
                                    _b.from = 1f;
                                    _b.to = 0f;
                                    _b.ResetToBeginning();
                                    _b.Play();
                                    // Waits the parent form's fade duration, not the genie's.
                                    Invoke("OpenWelcomeScreen", _a.duration);
                                }
                                else
                                {
                                    IsAddingChild = true;
                                    Invoke("OpenAddChildDateScreen", _a.duration);
                                    CurrentParentEmail = ParentEmail.value;
                                    CurrentParentLastName = ParentLastName.value;
                                    CurrentParentPassword = ParentPassword.value;
                                    CurrentParentUsername = ParentUsername.value;

                                    CurrentParentDOB = dateOfBirth;
                                }
                            }
                        });
                    }
                    else
                    {
                        // The add-child loop starts 0.4 seconds later with the parent details held
                        // in the Current fields; no server call is made yet.
                        IsAddingChild = true;
                        Invoke("OpenAddChildDateScreen", .4f);
                        CurrentParentEmail = ParentEmail.value;
                        CurrentParentFirstName = ParentFirstName.value;
                        CurrentParentLastName = ParentLastName.value;
                        CurrentParentPassword = ParentPassword.value;
                        CurrentParentUsername = ParentUsername.value;

                        CurrentParentDOB = dateOfBirth;
                    }
                }
                else
                {
                    // Mismatched passwords stop here before any count or server check.
                    PopupManager.inst.ShowPopupWithoutOptions("Passwords do not match!");
                }
            }
        }
        else if (ParentEmail.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter your email!");
        }
        else if (ParentPassword.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter a password!");
        }
        else if (ParentPassword.value.Length<6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters");
        }
        else if (ParentFirstName.value.Length < 3&&ParentLastName.value.Length<3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name or last name must be atleast 3 characters");
        }
        else if (ParentLastName.value.Length < 1 || ParentFirstName.value.Length < 1 )
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name or last name must be atleast 3 characters");
        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please fill correct details!");
        }
    }
    /// <summary>
    /// Common success end point: releases the add-child guard, hides the welcome flow, sets
    /// currPanel to null and fades PlayScreen in with Welcome and currName. The heading is always
    /// shown here, even when currName is empty.
    /// </summary>
    public void OpenWelcomeScreen()
    {
        IsAddChildPressed = false;
        WelcomeScreen.SetActive(false);
        currPanel = null;
        PlayScreen.SetActive(true);
        WelcomeHeading.gameObject.SetActive(true);
        WelcomeHeading.text = "Welcome \n" + currName;
        TweenAlpha _a = PlayScreen.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }


    /// <summary>
    /// Starts one round of the add-child loop: blanks the child form, titles it Child N with N =
    /// ProcessedChildCount + 1, so Child 2 after one child has been accepted, and reopens the date
    /// picker set to day 1, Jan and 2010.
    /// </summary>
    void OpenAddChildDateScreen()
    {
        AddChildUsername.value = string.Empty;
        AddChildEmail.value = string.Empty;
        AddchildFirstName.value = string.Empty;
        AddchildLastName.value = string.Empty;
        AddChildPassword.value = string.Empty;
        AddChildConfirmPassword.value = string.Empty;
        IsAddChildPressed = false;
        AddChildPanel.SetActive(false);
        AddChildHeading.text = "Child " + (ProcessedChildCount + 1).ToString();
        ParentSignUp.SetActive(false);
        DOB.SetActive(true);
        currPanel = DOB;
        int _d = int.Parse(year.text);
        date.GetComponent<UIInput>().value = "1";
        date.text = "1";
        month.text = "Jan";
        year.GetComponent<UIInput>().value = "2010";
        year.text = "2010";
        TweenAlpha _a = DOB.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }
    /// <summary>
    /// Shown after the date step while IsAddingChild is set; blanks the fields again, releases the
    /// tap guard and fades the child form in.
    /// </summary>
    public void OpenAddChildScreen()
    {
        IsButtonPressed = false;
        AddChildUsername.value = string.Empty;
        AddChildEmail.value = string.Empty;
        AddChildPassword.value = string.Empty;
        AddChildConfirmPassword.value = string.Empty;
        AddchildFirstName.value = string.Empty;
        AddchildLastName.value = string.Empty;
        ParentSignUp.SetActive(false);
        AddChildPanel.SetActive(true);
        currPanel = AddChildPanel;
        TweenAlpha _a = AddChildPanel.GetComponent<TweenAlpha>();
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }
    /// <summary>
    /// Linear scan of the pending childData array for an entry with the same first name, last name
    /// and date of birth as the form. Username and email are not compared, and an empty array gives
    /// false.
    /// </summary>
    bool HasSameChildData()
    {
        for (int i = 0; i < childData.Count; i++)
        {
            if (childData[i]["Firstname"].str == AddchildFirstName.value && childData[i]["Lastname"].str == AddchildLastName.value && childData[i]["DOB"].str == dateOfBirth)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Validates one child, checks it against the queued children and the server, then either
    /// queues it and asks for the next child or, for the last one, registers the parent with every
    /// queued child.
    /// </summary>
    public void OnAddChild()
    {
        if (IsAddChildPressed)
            return;
        if (AddChildUsername.value != string.Empty && AddChildPassword.value != string.Empty && AddChildConfirmPassword.value != string.Empty)
        {
            // A child's email is optional, but a given one must be valid.
            if (AddChildEmail.value != string.Empty && !IsValidEmail(AddChildEmail.value))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Please enter valid email!");
            }
            else if (AddChildPassword.value.Length < 6)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters!");
            }
            else if (AddChildPassword.value == AddChildConfirmPassword.value)
            {
                // The guard is set only after the local checks pass; each server failure branch
                // clears it again.
                IsAddChildPressed = true;
                Debug.LogError(CurrentParentEmail);
                if (HasSameChildData())
                {
                    PopupManager.inst.ShowPopupWithoutOptions("Cannot add same child again");
                    IsAddChildPressed = false;
                    return;
                }
                // CheckAvailability reports username and email clashes and, in a parentEmail
                // field, whether the child is already linked to a parent.
                ServiceCall.CheckAvailability(AddChildEmail.value, AddChildPassword.value, CurrentParentEmail, AddChildUsername.value, dateOfBirth, AddchildFirstName.value, AddchildLastName.value, (response) =>
                {
                    Debug.LogError(response);
                    if (response.Contains("UsernameAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                        IsAddChildPressed = false;
                    }
                    else if (response.Contains("EmailAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                        IsAddChildPressed = false;
                    }
                    else if (response.Contains("exception"))
                    {
                        JSONObject data = new JSONObject(response);
                        PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                        IsAddChildPressed = false;
                    }
                    else
                    {
                        JSONObject _exist = new JSONObject(response);
                        // An empty parentEmail means the child is not linked yet and is queued
                        // without asking.
                        if (_exist.GetField("parentEmail").str == string.Empty || string.IsNullOrEmpty(_exist.GetField("parentEmail").str))
                        {
                            JSONObject child = new JSONObject();
                            child.AddField("Email", AddChildEmail.value);
                            child.AddField("Firstname", AddchildFirstName.value);
                            child.AddField("Lastname", AddchildLastName.value);
                            child.AddField("Username", AddChildUsername.value);
                            child.AddField("Password", AddChildPassword.value);
                            child.AddField("DOB", dateOfBirth);
                            childData.Add(child);
                            // With CurrentChildCount 2, the first child makes ProcessedChildCount
                            // 1, so the loop returns to the date picker for Child 2; the second
                            // makes it 2 and triggers RegisterParent.
                            ProcessedChildCount++;

                            if (ProcessedChildCount == CurrentChildCount)
                            {
                                Debug.Log(childData.ToString());
                                JSONObject data = new JSONObject();
                                data.AddField("Email", CurrentParentEmail);
                                data.AddField("Username", CurrentParentUsername);
                                data.AddField("Firstname", CurrentParentFirstName);
                                data.AddField("Lastname", CurrentParentLastName);
                                data.AddField("DOB", CurrentParentDOB);
                                data.AddField("Password", CurrentParentPassword);
                                currName = CurrentParentFirstName;
                                // The parent goes as one JSON object and the queued children as a
                                // JSON array string.
                                ServiceCall.RegisterParent(data.ToString(), childData.ToString(), (result) =>
                                 {
                                     if (result.Contains("UsernameAlreadyRegisteredException"))
                                     {
                                         PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                                         IsAddChildPressed = false;
                                         // On failure the last queued child is dropped at index
                                         // CurrentChildCount - 1, the final entry since the counts
                                         // were equal, and the count steps back so the same form
                                         // can be sent again.
                                         childData.list.RemoveAt(CurrentChildCount - 1);
                                         ProcessedChildCount--;
                                       
                                     }
                                     else if (result.Contains("EmailAlreadyRegisteredException"))
                                     {
                                         PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                                         IsAddChildPressed = false;
                                         childData.list.RemoveAt(CurrentChildCount - 1);
                                         ProcessedChildCount--;
                                       
                                     }
                                     else if (result.Contains("exception")||result==string.Empty)
                                     {
                                         PopupManager.inst.ShowPopupWithoutOptions("Please try again");
                                         IsAddChildPressed = false;
                                         childData.list.RemoveAt(CurrentChildCount - 1);
                                         ProcessedChildCount--;
                                        
                                     }
                                     else
                                     {
                                         ServiceCall.instance.SessionToken = result.Replace("\"", string.Empty);
                                         ProfileUIManager.instance.CurrentLoggedInUser.emailID = CurrentParentEmail;
                                         ProfileUIManager.instance.UpdateLevelDetailsForNewUser();

                                         // PlayerPrefs.DeleteAll removes every stored key, not
                                         // only LoginData, so LoginData is the only key left after
                                         // this write. The earlier entries are read first and
                                         // kept, and the new entry joins first name and username
                                         // with a colon, the two-part form OpenPreLoginScreen
                                         // reads.
                                         if (PlayerPrefs.HasKey("LoginData"))
                                         {
                                             JSONObject _loginData = new JSONObject(PlayerPrefs.GetString("LoginData"));
                                             PlayerPrefs.DeleteAll();
                                             JSONObject _entry =new JSONObject();
                                             // Reads ParentFirstName and ParentUsername from the
                                             // form fields rather than the held Current values.
                                             _entry.AddField("Data", (ParentFirstName.value+":"+ParentUsername.value));
                                             _loginData.Add(_entry);
                                             PlayerPrefs.SetString("LoginData", _loginData.ToString());
                                         }
                                         else
                                         {
                                             PlayerPrefs.DeleteAll();
                                             JSONObject _loginData = new JSONObject();
                                             JSONObject _entry = new JSONObject();
                                             _entry.AddField("Data", (ParentFirstName.value + ":" + ParentUsername.value));
                                             _loginData.Add(_entry);
                                             PlayerPrefs.SetString("LoginData", _loginData.ToString());
                                         }
                                         TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                                         _b.style = UITweener.Style.Once;
                                         _b.from = 1f;
                                         _b.to = 0f;
                                         _b.ResetToBeginning();
                                         _b.Play();
                                         Invoke("OpenWelcomeScreen", _b.duration);
                                     }

                                 });
                            }
                            else
                            {
                                TweenAlpha _a = AddChildPanel.GetComponent<TweenAlpha>();
                                _a.style = UITweener.Style.Once;
                                _a.from = 1f;
                                _a.to = 0f;
                                _a.ResetToBeginning();
                                _a.Play();
                                // The next round begins after the add-child form fades out.
                                Invoke("OpenAddChildDateScreen", _a.duration);
                                IsAddingChild = true;
                            }
                        }
                        else
                        {
                            // A child already linked to a parent needs confirmation; the same
                            // queueing runs inside the confirm callback, and the guard is cleared
                            // as soon as the popup opens.
                            PopupManager.inst.ShowPopupWithOptions("Child already registered with " + _exist.GetField("parentEmail").str + ". Do you want to proceed?", () =>
                            {
                                JSONObject child = new JSONObject();
                                child.AddField("Email", AddChildEmail.value);
                                child.AddField("Firstname", AddchildFirstName.value);
                                child.AddField("Lastname", AddchildLastName.value);
                                child.AddField("Username", AddChildUsername.value);
                                child.AddField("Password", AddChildPassword.value);
                                child.AddField("DOB", dateOfBirth);
                                childData.Add(child);
                                ProcessedChildCount++;

                                if (ProcessedChildCount == CurrentChildCount)
                                {
                                    Debug.Log(childData.ToString());
                                    JSONObject data = new JSONObject();
                                    data.AddField("Email", CurrentParentEmail);
                                    data.AddField("Username", CurrentParentUsername);
                                    data.AddField("Firstname", CurrentParentFirstName);
                                    data.AddField("Lastname", CurrentParentLastName);
                                    data.AddField("DOB", CurrentParentDOB);
                                    data.AddField("Password", CurrentParentPassword);
                                    currName = CurrentParentFirstName;
                                    ServiceCall.RegisterParent(data.ToString(), childData.ToString(), (result) =>
                                    {
                                        if (result.Contains("UsernameAlreadyRegisteredException"))
                                        {
                                            PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                                            IsAddChildPressed = false;
                                            childData.list.RemoveAt(CurrentChildCount - 1);
                                            ProcessedChildCount--;
                                        }
                                        else if (result.Contains("EmailAlreadyRegisteredException"))
                                        {
                                            PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                                            IsAddChildPressed = false;
                                            childData.list.RemoveAt(CurrentChildCount - 1);
                                            ProcessedChildCount--;
                                        }
                                        else if (result.Contains("exception") || result == string.Empty)
                                        {
                                            PopupManager.inst.ShowPopupWithoutOptions("Please try again");
                                            IsAddChildPressed = false;
                                            childData.list.RemoveAt(CurrentChildCount - 1);
                                            ProcessedChildCount--;
                                        }
                                        else
                                        {
                                            // This confirmed path does not write a LoginData
                                            // entry.
                                            ServiceCall.instance.SessionToken = result.Replace("\"", string.Empty);
                                            ProfileUIManager.instance.CurrentLoggedInUser.emailID = CurrentParentEmail;
                                            ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                                            TweenAlpha _b = Genie.GetComponent<TweenAlpha>();
                                            _b.style = UITweener.Style.Once;
                                            _b.from = 1f;
                                            _b.to = 0f;
                                            _b.ResetToBeginning();
                                            _b.Play();
                                            Invoke("OpenWelcomeScreen", _b.duration);
                                        }

                                    });
                                }
                                else
                                {
                                    TweenAlpha _a = AddChildPanel.GetComponent<TweenAlpha>();
                                    _a.style = UITweener.Style.Once;
                                    _a.from = 1f;
                                    _a.to = 0f;
                                    _a.ResetToBeginning();
                                    _a.Play();
                                    Invoke("OpenAddChildDateScreen", _a.duration);
                                    IsAddingChild = true;
                                }
                            }, null);
                            IsAddChildPressed = false;
                        }
                    }
                });
            }
            else
            {
                PopupManager.inst.ShowPopupWithoutOptions("Passwords do not match!");
            }
        }
        else if (AddChildUsername.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter username!");
        }
        else if (AddChildPassword.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter a password!");
        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please fill correct details!");
        }
    }

    /// <summary>
    /// Validates the individual form in the same order as the parent form, registers through
    /// RegisterChild with an empty parent email, then saves a LoginData entry and fades the genie
    /// out to PlayScreen.
    /// </summary>
    public void OnIndividualLogin()
    {
        if (NormalUsername.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter username!");
        }
        else if (NormalUsername.value.Length < 6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Username must be atleast 6 characters!");
        }
        else if (NormalFirstName.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter first name!");
        }
        else if (NormalFirstName.value == string.Empty && NormalLastname.value.Length >= 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name must be atleast 1 letter");
        }
        else if (NormalLastname.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter last name!");
        }
        else if (NormalFirstName.value.Length < 3 && NormalLastname.value.Length < 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name or Last name must be atleast 3 characters!");
        }
        else if (NormalEmail.value != string.Empty && NormalUsername.value != string.Empty && NormalPassword.value != string.Empty)
        {
            if (!IsValidEmail(NormalEmail.value))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Invalid email!");
            }
            else if (NormalPassword.value.Length < 6)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters!");
            }
            else if (NormalPassword.value == NormalConfirmPassword.value)
            {
                // An individual account is registered like a child with no parent email.
                ServiceCall.RegisterChild(NormalEmail.value, NormalPassword.value, string.Empty, NormalUsername.value, dateOfBirth, NormalFirstName.value, NormalLastname.value, currentSelectedGender, (response) =>
                {
                    Debug.LogError(response);
                    if (response.Contains("UsernameAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                    }
                    else if (response.Contains("EmailAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                    }
                    else if (response.Contains("exception"))
                    {
                        JSONObject data = new JSONObject(response);
                        PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    }
                    else
                    {
                        currName = NormalFirstName.value;
                        ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                        ServiceCall.SendToken((mRes) =>
                        {
                            Debug.Log(mRes);
                        });
                        try
                        {
                            ServiceCall.GetMessage((mresult) =>
                            {
                                JSONObject _j = new JSONObject(mresult);
                                try
                                {
                                    if (!string.IsNullOrEmpty(_j["message"].str))
                                    {
                                        PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                IsButtonPressed = false;
                            });
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                        GoogleTracking.LogScreen("Home Screen");
                        ProfileUIManager.instance.ValidateUser();
                        CheckLoginTime();
                        ProfileUIManager.instance.UpdateLevelDetailsForNewUser();
                        // Same PlayerPrefs rewrite as the parent path: every key is cleared and
                        // LoginData is written back with the new first-name and username entry
                        // added.
                        if (PlayerPrefs.HasKey("LoginData"))
                        {
                            JSONObject _loginData = new JSONObject(PlayerPrefs.GetString("LoginData"));
                            PlayerPrefs.DeleteAll();
                            JSONObject _entry = new JSONObject();
                            _entry.AddField("Data", (NormalFirstName.value + ":" + NormalUsername.value));
                            _loginData.Add(_entry);
                            PlayerPrefs.SetString("LoginData", _loginData.ToString());
                        }
                        else
                        {
                            PlayerPrefs.DeleteAll();
                            JSONObject _loginData = new JSONObject();
                            JSONObject _entry = new JSONObject();
                            _entry.AddField("Data", (NormalFirstName.value + ":" + NormalUsername.value));
                            _loginData.Add(_entry);
                            PlayerPrefs.SetString("LoginData", _loginData.ToString());
                        }
                        TweenAlpha _a = Genie.GetComponent<TweenAlpha>();
                        _a.style = UITweener.Style.Once;
                        _a.from = 1f;
                        _a.to = 0f;
                        _a.ResetToBeginning();
                        _a.Play();
                        // The fade callback shows PlayScreen directly with the heading, without
                        // going through OpenWelcomeScreen.
                        _a.AddOnFinished(new EventDelegate(() =>
                        {
                            WelcomeScreen.SetActive(false);
                            currPanel = null;
                            PlayScreen.SetActive(true);
                            WelcomeHeading.gameObject.SetActive(true);
                            WelcomeHeading.text = "Welcome \n" + currName;
                            TweenAlpha _b = PlayScreen.GetComponent<TweenAlpha>();
                            _b.from = 0f;
                            _b.to = 1f;
                            _b.ResetToBeginning();
                            _b.Play();
                        }));
                    }
                });
            }
            else
            {
                PopupManager.inst.ShowPopupWithoutOptions("Passwords do not match!");
            }
        }
        else if (NormalUsername.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter username!");
        }
        else if (NormalEmail.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter your email!");
        }
        else if (NormalPassword.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter a password!");
        }
        else if (NormalPassword.value.Length < 6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters");
        }
        else if (NormalLastname.value.Length < 1)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Last Name must be atleast 1 letter");
        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please fill correct details!");
        }
    }

    /// <summary>
    /// Validates the child form and registers the child with the parent's email, then saves a
    /// LoginData entry and fades to PlayScreen. The child's own email is optional, the parent's is
    /// required and must be valid, and the two must differ.
    /// </summary>
    public void OnSuccessfulLogin()
    {
        if (ChildUsername.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter username!");
        }
        else if (ChildUsername.value.Length < 6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Username must be atleast 6 characters!");
        }
        else if (ChildFirstName.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter first name!");
        }
        else if (ChildFirstName.value == string.Empty && ChildLastName.value.Length >= 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name must be atleast 1 letter");
        }
        else if (ChildLastName.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter last name!");
        }
        else if (ChildFirstName.value.Length < 3 && ChildLastName.value.Length < 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name or Last name must be atleast 3 characters!");
        }
        else if (ChildParentEmail.value == ChildEmail.value)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Childs's email and parent's email cannot be same!");
        }
        else if (ChildParentEmail.value != string.Empty && ChildUsername.value != string.Empty && ChildPassword.value != string.Empty)
        {
            // IsValidEmail returns false for empty text, so the extra test lets an empty child
            // email through.
            if (!IsValidEmail(ChildEmail.value) && ChildEmail.value != string.Empty)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Invalid email!");
            }
            else if (!IsValidEmail(ChildParentEmail.value))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Invalid email!");
            }
            else if (ChildPassword.value.Length < 6)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters!");
            }
            else if (ChildPassword.value == ChildConfirmPassword.value)
            {
                Debug.Log(ChildEmail.value + "\n" + ChildParentEmail.value + "\n" + ChildUsername.value + "\n" + dateOfBirth + "\n" + ChildFirstName.value + "\n" + ChildLastName.value + "\n");
                ServiceCall.RegisterChild(ChildEmail.value, ChildPassword.value, ChildParentEmail.value, ChildUsername.value, dateOfBirth, ChildFirstName.value, ChildLastName.value, currentSelectedGender, (response) =>
                {
                    Debug.LogError(response);
                    if (response.Contains("UsernameAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                    }
                    else if (response.Contains("EmailAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                    }
                    else if (response.Contains("exception"))
                    {
                        JSONObject data = new JSONObject(response);
                        PopupManager.inst.ShowPopupWithoutOptions(data["message"].str);
                    }
                    else
                    {
                        currName = ChildFirstName.value;
                        ServiceCall.instance.SessionToken = response.Replace("\"", string.Empty);
                        ServiceCall.SendToken((mRes) =>
                        {
                            Debug.Log(mRes);
                        });
                        GoogleTracking.LogScreen("Sign In Screen");
                        // IsChild is set to true only on this path.
                        IsChild = true;
                        ProfileUIManager.instance.ValidateUser();
                        try
                        {
                            ServiceCall.GetMessage((mresult) =>
                            {
                                JSONObject _j = new JSONObject(mresult);
                                try
                                {
                                    if (!string.IsNullOrEmpty(_j["message"].str))
                                    {
                                        PopupManager.inst.ShowPopupWithoutOptions(_j["message"].str);
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                IsButtonPressed = false;
                            });
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(e.Message);
                        }
                        // Same PlayerPrefs rewrite as the other sign-ups, keyed by the child's
                        // first name and username.
                        if (PlayerPrefs.HasKey("LoginData"))
                        {
                            JSONObject _loginData = new JSONObject(PlayerPrefs.GetString("LoginData"));
                            PlayerPrefs.DeleteAll();
                            JSONObject _entry = new JSONObject();
                            _entry.AddField("Data", (ChildFirstName.value + ":" + ChildUsername.value));
                            _loginData.Add(_entry);
                            PlayerPrefs.SetString("LoginData", _loginData.ToString());
                        }
                        else
                        {
                            PlayerPrefs.DeleteAll();
                            JSONObject _loginData = new JSONObject();
                            JSONObject _entry = new JSONObject();
                            _entry.AddField("Data", (ChildFirstName.value + ":" + ChildUsername.value));
                            _loginData.Add(_entry);
                            PlayerPrefs.SetString("LoginData", _loginData.ToString());
                        }
                        CheckLoginTime();
                        ProfileUIManager.instance.UpdateLevelDetailsForNewUser();

                        TweenAlpha _a = Genie.GetComponent<TweenAlpha>();
                        _a.style = UITweener.Style.Once;
                        _a.from = 1f;
                        _a.to = 0f;
                        _a.ResetToBeginning();
                        _a.Play();
                        _a.AddOnFinished(new EventDelegate(() =>
                        {
                            WelcomeScreen.SetActive(false);
                            currPanel = null;
                            PlayScreen.SetActive(true);
                            WelcomeHeading.gameObject.SetActive(true);
                            WelcomeHeading.text = "Welcome \n" + currName;
                            TweenAlpha _b = PlayScreen.GetComponent<TweenAlpha>();
                            _b.from = 0f;
                            _b.to = 1f;
                            _b.ResetToBeginning();
                            _b.Play();
                        }));
                    }
                });
            }
            else
            {
                PopupManager.inst.ShowPopupWithoutOptions("Passwords do not match!");
            }
        }
        else if (ChildUsername.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter username!");
        }
        else if (ChildParentEmail.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter your email!");
        }
        else if (ChildPassword.value == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter a password!");
        }
        else if (ChildPassword.value.Length < 6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters");
        }
        else if (ChildLastName.value.Length < 1)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Last Name must be atleast 3 letter");
        }
        else
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please fill correct details!");
        }
    }

    /// <summary>
    /// Leaves the home screen: fades PlayScreen out, records DayStarted, sets ShowPlayScreen false
    /// so later sign-ins in this run go to game selection, and stops running in the background. A
    /// first-time user, with SpotMeTutorial at 0, gets the start text and the first game when
    /// online or is sent back home when offline; everyone else goes to game selection.
    /// </summary>
    public void OnPlayPressed()
    {
        if (IsButtonPressed)
            return;
        IsButtonPressed = true;
        TweenAlpha _a = PlayScreen.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        PlayerPrefs.SetInt("DayStarted", 1);
        ShowPlayScreen = false;
        Application.runInBackground = false;
        // GetInt returns 0 for a missing key, so a user who never stored the flag counts as
        // first-time.
        if (PlayerPrefs.GetInt("SpotMeTutorial") == 0)
        {
            if (!ServiceCall.instance.checkConnection())
            {
                PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection!");
                Invoke("OpenHomeMenu", _a.duration);
                // This early return skips the logging and ClearPendingCalls at the end.
                return;
            }
            Invoke("ShowStartGameText", _a.duration);
            GoogleTracking.LogScreen("Sign In Screen");
        }
        else
        {
            Invoke("OpenGameSelection", _a.duration);
            // The profile manager keeps its own currPanel, set here to game selection.
            ProfileUIManager.instance.currPanel = GameSelectScreen;
        }
        GoogleTracking.LogScreen("Game Begin Screen");
        ServiceCall.ClearPendingCalls();
    }

    /// <summary>
    /// Fades the start text in and fades it out after twice the fade duration;
    /// StartLoadingFirstTime follows one more duration later. With a 0.5 second fade, the text
    /// starts fading out 1 second after it appears and loading begins 0.5 seconds after that.
    /// </summary>
    void ShowStartGameText()
    {
        IsButtonPressed = false;
        StartGameText.SetActive(true);
        PlayScreen.SetActive(false);
        TweenAlpha _a = StartGameText.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
        Invoke("HideStartGameText", 2 * _a.duration);
    }

    void HideStartGameText()
    {
        TweenAlpha _a = StartGameText.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        Invoke("StartLoadingFirstTime", _a.duration);
    }

    /// <summary>
    /// Tears every game down before showing game selection: deactivates the controller and the four
    /// game-over panels, zeroes the game widgets' alpha, disables their game scripts, deactivates
    /// the game objects and their parents, and closes the loader if it is up.
    /// </summary>
    public void OpenGameSelection()
    {
        IsButtonPressed = false;
        GameController.instance.gameObject.SetActive(false);
        GameController.instance.SpotMeGameOver.SetActive(false);
        GameController.instance.WhichWayGameOver.SetActive(false);
        GameController.instance.TotalRecallGameOver.SetActive(false);
        GameController.instance.ShappyGameOver.SetActive(false);
        GameController.instance.SpotMeGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.WhichWayGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.TotalRecallGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.ShappyGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.SpotMeGameObject.GetComponent<SpotMeGame>().enabled = false;
        GameController.instance.WhichWayGameObject.GetComponent<WhichWayGame>().enabled = false;
        GameController.instance.TotalRecallGameObject.GetComponent<TotalRecallGame>().enabled = false;
        GameController.instance.ShappyGameObject.GetComponent<ShappyGame>().enabled = false;
        GameController.instance.SpotMeGameObject.SetActive(false);
        GameController.instance.WhichWayGameObject.SetActive(false);
        GameController.instance.TotalRecallGameObject.SetActive(false);
        GameController.instance.ShappyGameObject.SetActive(false);
        GameController.instance.SpotMeGameObject.transform.parent.gameObject.SetActive(false);
        GameController.instance.WhichWayGameObject.transform.parent.gameObject.SetActive(false);
        GameController.instance.TotalRecallGameObject.transform.parent.gameObject.SetActive(false);
        GameController.instance.ShappyGameObject.transform.parent.gameObject.SetActive(false);
        if (LoadingIndicator.IsLoading())
        {
            LoadingIndicator.SetLoader(false);
        }
        PlayScreen.SetActive(false);
        GameSelectScreen.SetActive(true);
        currPanel = GameSelectScreen;
        // The profile manager keeps its own currPanel, set here to the same panel.
        ProfileUIManager.instance.currPanel = GameSelectScreen;
        TweenAlpha _a = GameSelectScreen.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
        GoogleTracking.LogScreen("Game Selection Screen");
    }

    /// <summary>
    /// The same teardown as OpenGameSelection, ending on PlayScreen instead; OnPlayPressed uses it
    /// when the first-time path finds no connection.
    /// </summary>
    public void OpenHomeMenu()
    {
        IsButtonPressed = false;
        GameController.instance.gameObject.SetActive(false);
        GameController.instance.SpotMeGameOver.SetActive(false);
        GameController.instance.WhichWayGameOver.SetActive(false);
        GameController.instance.TotalRecallGameOver.SetActive(false);
        GameController.instance.ShappyGameOver.SetActive(false);
        GameController.instance.SpotMeGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.WhichWayGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.TotalRecallGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.ShappyGameObject.GetComponent<UIWidget>().alpha = 0;
        GameController.instance.SpotMeGameObject.GetComponent<SpotMeGame>().enabled = false;
        GameController.instance.WhichWayGameObject.GetComponent<WhichWayGame>().enabled = false;
        GameController.instance.TotalRecallGameObject.GetComponent<TotalRecallGame>().enabled = false;
        GameController.instance.ShappyGameObject.GetComponent<ShappyGame>().enabled = false;
        GameController.instance.SpotMeGameObject.SetActive(false);
        GameController.instance.WhichWayGameObject.SetActive(false);
        GameController.instance.TotalRecallGameObject.SetActive(false);
        GameController.instance.ShappyGameObject.SetActive(false);
        GameController.instance.SpotMeGameObject.transform.parent.gameObject.SetActive(false);
        GameController.instance.WhichWayGameObject.transform.parent.gameObject.SetActive(false);
        GameController.instance.TotalRecallGameObject.transform.parent.gameObject.SetActive(false);
        GameController.instance.ShappyGameObject.transform.parent.gameObject.SetActive(false);
        if (LoadingIndicator.IsLoading())
        {
            LoadingIndicator.SetLoader(false);
        }
        PlayScreen.SetActive( true);
        currPanel = PlayScreen;
        ProfileUIManager.instance.currPanel = PlayScreen;
        TweenAlpha _a = PlayScreen.GetComponent<TweenAlpha>();
        _a.style = UITweener.Style.Once;
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
        GoogleTracking.LogScreen("Home Screen");
    }

    /// <summary>
    /// Resets the isInitialized guard, hides the start text, shows the loader and starts the first
    /// game one second later.
    /// </summary>
    void StartLoadingFirstTime()
    {
        isInitialized = false;
        StartGameText.SetActive(false);
        LoadingIndicator.SetLoader(true);
        Invoke("InitializeFirstGames", 1f);
    }

    /// <summary>
    /// Sets the background for sequence 0 or 1 and leaves it unchanged for other values; InitGame
    /// then starts SpotMe whatever the sequence is.
    /// </summary>
    void InitializeFirstGames()
    {
        if (GameController.instance.currentGameSequence == 0)
        {
            BG.mainTexture = SpotMeBG;
        }
        else if (GameController.instance.currentGameSequence == 1)
        {
            BG.mainTexture = WhichWayBG;
        }
        InitGame();
    }

    /// <summary>
    /// First-time start: runs once per StartLoadingFirstTime, hides the welcome flow, starts the
    /// SpotMe sequence and hides the loader.
    /// </summary>
    void InitGame()
    {
        if (isInitialized)
            return;
        Debug.Log("Initializing Game 1");
        WelcomeScreen.SetActive(false);
        GameController.instance.StartInitialSequence("SpotMe");
        LoadingIndicator.SetLoader(false, new EventDelegate(() =>
        {
            Debug.Log(string.Empty);
        }));
        isInitialized = true;
    }

    /// <summary>
    /// Starts the named game without the isInitialized guard; the Open methods reached from game
    /// selection use it.
    /// </summary>
    void InitGame(string GameName)
    {
        Debug.Log("Initializing Game 1");
        WelcomeScreen.SetActive(false);
        GameController.instance.StartInitialSequence(GameName);
        LoadingIndicator.SetLoader(false);
    }

    /// <summary>
    /// Moves on to the next game in the fixed order SpotMe, WhichWay, TotalRecall, Shappy.
    /// currentGameNo 0, 1 or 2 names the finished game, whose parent ChangeComponents deactivates
    /// one second later before starting the next game and its background; 1 hides WhichWayParent
    /// and starts TotalRecall with TotalRecallBG.
    /// </summary>
    public void SwitchGame(int currentGameNo)
    {
        GameObject _currentGameObject = null;
        if (currentGameNo == 0)
        {
            _currentGameObject = GameController.instance.SpotMeParent;
        }
        else if (currentGameNo == 1)
        {
            _currentGameObject = GameController.instance.WhichWayParent;
        }
        else if (currentGameNo == 2)
        {
            _currentGameObject = GameController.instance.TotalRecallParent;
        }
        LoadingIndicator.SetLoader(true);
        StartCoroutine(ChangeComponents(_currentGameObject, currentGameNo));
    }

    IEnumerator ChangeComponents(GameObject currentGame, int currentGameNo)
    {
        // The one-second wait runs while the loader shown by SwitchGame is up.
        yield return new WaitForSeconds(1f);
        currentGame.SetActive(false);
        if (currentGameNo == 0)
        {
            GameController.instance.StartInitialSequence("WhichWay");
            BG.mainTexture = WhichWayBG;
        }
        else if (currentGameNo == 1)
        {
            GameController.instance.StartInitialSequence("TotalRecall");
            BG.mainTexture = TotalRecallBG;
        }
        else if (currentGameNo == 2)
        {
            GameController.instance.StartInitialSequence("Shappy");
            BG.mainTexture = ShappyBG;
        }
        LoadingIndicator.SetLoader(false);
    }

    /// <summary>
    /// Forwards the tutorial request to GameController.
    /// </summary>
    void EnableSpotMeTutorial()
    {

        GameController.instance.EnableSpotMeTutorial();
    }

    /// <summary>
    /// Plays a row of labels one after another: each fades in after a delay, DeactivateLabel fades
    /// it out later, and mdel runs after the last label's fade-out. The first label waits one fade
    /// duration and each later one (i+1) x duration x 2; with duration 0.5 the delays are 0.5, 2.0
    /// and 3.0 seconds and the fade-outs start at 2.0, 5.0 and 7.0 seconds.
    /// </summary>
    public void InitializeWelcomeSequence(UILabel[] Labels, EventDelegate mdel)
    {
        for (int i = 0; i < Labels.Length; i++)
        {
            Labels[i].alpha = 0;
            TweenAlpha _a = Labels[i].GetComponent<TweenAlpha>();
            _a.style = UITweener.Style.Once;
            _a.from = 0f;
            _a.to = 1f;
            _a.delay = i == 0 ? (i + 1) * _a.duration : (i + 1) * _a.duration * 2;
            _a.ResetToBeginning();
            _a.Play();
            Debug.Log(Labels[i].text);
            // The fade-out time is twice the delay plus the duration, counted from now; only the
            // last label carries mdel.
            StartCoroutine(DeactivateLabel(Labels[i], (_a.delay + _a.duration) * 2f, i == Labels.Length - 1 ? true : false, mdel));
        }
    }

    /// <summary>
    /// Waits the given time, then fades the label from 1 to 0 with no delay; only the last label
    /// schedules mdel after this fade.
    /// </summary>
    IEnumerator DeactivateLabel(UILabel mLabel, float time, bool isLastOne, EventDelegate mdel)
    {
        yield return new WaitForSeconds(time);
        TweenAlpha _a = mLabel.GetComponent<TweenAlpha>();
        _a.from = 1f;
        _a.to = 0f;
        _a.delay = 0;
        _a.ResetToBeginning();
        _a.Play();
        if (isLastOne)
        {
            StartCoroutine(ExecuteAfter(_a.duration, mdel));
        }

    }

    /// <summary>
    /// Waits the last fade-out's duration so mdel runs once that label has gone.
    /// </summary>
    IEnumerator ExecuteAfter(float mTime, EventDelegate mdel)
    {
        yield return new WaitForSeconds(mTime);
        Debug.Log("executing callback");
        mdel.Execute();
    }

    /// <summary>
    /// Checks the connection asynchronously, then fades game selection out, records sequence 0 and
    /// loads SpotMe after the fade; offline it only shows a popup. The WhichWay, TotalRecall and
    /// Shappy handlers below do the same with sequences 1, 2 and 3.
    /// </summary>
    public void OnPlaySpotMePressed()
    {
        ServiceCall.instance.checkConnection(string.Empty, (result) =>
        {
            if (result)
            {
                TweenAlpha _a = GameSelectScreen.GetComponent<TweenAlpha>();
                _a.style = UITweener.Style.Once;
                _a.from = 1f;
                _a.to = 0f;
                _a.ResetToBeginning();
                _a.Play();
                GameController.instance.currentGameSequence = 0;
                Invoke("LoadSpotMe", _a.duration);
            }
            else
            {
                PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection!");
            }
        });
    }

    /// <summary>
    /// Shows the loader and opens the game one second later.
    /// </summary>
    void LoadSpotMe()
    {
        LoadingIndicator.SetLoader(true);
        Invoke("OpenSpotMe", 1f);
    }

    /// <summary>
    /// Applies the SpotMe background and starts that game by name.
    /// </summary>
    void OpenSpotMe()
    {
        BG.mainTexture = SpotMeBG;
        InitGame("SpotMe");
    }

    public void OnPlayWhichWayPressed()
    {
        ServiceCall.instance.checkConnection(string.Empty, (result) =>
        {
            if (result)
            {
                TweenAlpha _a = GameSelectScreen.GetComponent<TweenAlpha>();
                _a.style = UITweener.Style.Once;
                _a.from = 1f;
                _a.to = 0f;
                _a.ResetToBeginning();
                _a.Play();
                GameController.instance.currentGameSequence = 1;
                Invoke("LoadWhichWay", _a.duration);
            }
            else
            {
                PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection!");
            }
        });
    }

    public void OnPlayTotalRecallPressed()
    {
        ServiceCall.instance.checkConnection(string.Empty, (result) =>
        {
            if (result)
            {
                TweenAlpha _a = GameSelectScreen.GetComponent<TweenAlpha>();
                _a.style = UITweener.Style.Once;
                _a.from = 1f;
                _a.to = 0f;
                _a.ResetToBeginning();
                _a.Play();
                GameController.instance.currentGameSequence = 2;
                Invoke("LoadTotalRecall", _a.duration);
            }
            else
            {
                PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection!");
            }
        });
    }

    public void OnPlayShappyPressed()
    {
        ServiceCall.instance.checkConnection(string.Empty, (result) =>
        {
            if (result)
            {
                TweenAlpha _a = GameSelectScreen.GetComponent<TweenAlpha>();
                _a.style = UITweener.Style.Once;
                _a.from = 1f;
                _a.to = 0f;
                _a.ResetToBeginning();
                _a.Play();
                GameController.instance.currentGameSequence = 3;
                Invoke("LoadShappy", _a.duration);
            }
            else
            {
                PopupManager.inst.ShowPopupWithoutOptions("Please check your internet connection!");
            }
        });
    }

    void LoadShappy()
    {
        LoadingIndicator.SetLoader(true);
        Invoke("OpenShappy", 1f);
    }

    void LoadTotalRecall()
    {
        LoadingIndicator.SetLoader(true);
        Invoke("OpenTotalRecall", 1f);
    }

    /// <summary>
    /// Deactivates game selection, sets its alpha to 0, applies the Shappy background and starts
    /// the game.
    /// </summary>
    void OpenShappy()
    {
        GameSelectScreen.SetActive(false);
        GameSelectScreen.GetComponent<UIWidget>().alpha = 0;
        BG.mainTexture = ShappyBG;
        InitGame("Shappy");
    }

    /// <summary>
    /// Same steps as OpenShappy with the TotalRecall background and game.
    /// </summary>
    void OpenTotalRecall()
    {
        GameSelectScreen.SetActive(false);
        GameSelectScreen.GetComponent<UIWidget>().alpha = 0;
        BG.mainTexture = TotalRecallBG;
        InitGame("TotalRecall");
    }

    void LoadWhichWay()
    {
        LoadingIndicator.SetLoader(true);
        Invoke("OpenWhichWay", 1f);
    }

    /// <summary>
    /// Same steps as OpenShappy with the WhichWay background and game.
    /// </summary>
    void OpenWhichWay()
    {
        GameSelectScreen.SetActive(false);
        GameSelectScreen.GetComponent<UIWidget>().alpha = 0;
        BG.mainTexture = WhichWayBG;
        InitGame("WhichWay");
    }

    /// <summary>
    /// On pause, stores the local time in CurrentDateTime as year-month-day-hour-minute-second
    /// joined by hyphens, without zero padding, so month 3, day 7 at 09:05:02 are written as 3, 7,
    /// 9, 5 and 2 after the year; on resume, CheckLoginTime reads it back.
    /// </summary>
    public void OnApplicationPause(bool status)
    {
        if (status)
        {
            DateTime _now = DateTime.Now;
            string _day = _now.Day.ToString();
            string _month = _now.Month.ToString();
            string _y = _now.Year.ToString();
            string _h = _now.Hour.ToString();
            string _m = _now.Minute.ToString();
            string _s = _now.Second.ToString();
            PlayerPrefs.SetString("CurrentDateTime", _y + "-" + _month + "-" + _day + "-" + _h + "-" + _m + "-" + _s);
        }
        else
        {
            CheckLoginTime();
        }
    }

    /// <summary>
    /// Compares the saved day, month and year, parts 2, 1 and 0 of the split, with today, yet every
    /// branch that completes sets ShowPlayScreen to true, as does the case with no saved time. A
    /// stored part that int.Parse rejects throws instead.
    /// </summary>
    void CheckLoginTime()
    {
        if (PlayerPrefs.HasKey("CurrentDateTime"))
        {
            string[] _dateTime = PlayerPrefs.GetString("CurrentDateTime").Split(new string[] { "-" }, StringSplitOptions.None);

            if (DateTime.Now.Day == int.Parse(_dateTime[2]))
            {
                if (DateTime.Now.Month == int.Parse(_dateTime[1]))
                {
                    if (DateTime.Now.Year == int.Parse(_dateTime[0]))
                    {
                        ShowPlayScreen = true;
                    }
                    else
                    {
                        ShowPlayScreen = true;
                    }
                }
                else
                {
                    ShowPlayScreen = true;
                }
            }
            else
            {
                ShowPlayScreen = true;
            }
        }
        else
        {
            ShowPlayScreen = true;
        }
    }

    void OnGUI1()
    {
        if (GUI.Button(new Rect(0, 0, 100, 100), "Add"))
        {
            Debug.Log(Dimension.GetDimension("readingAbility"));
        }
    }

    /// <summary>
    /// Logs out of Facebook when the app quits.
    /// </summary>
    void OnApplicationQuit()
    {
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            Facebook.Unity.FB.LogOut();
        }
    }

    /// <summary>
    /// Hidden credits trigger, enabled on the question screen and turned off when the user answers.
    /// </summary>
    public BoxCollider creditsCollider;
    public GameObject[] creditPanels;
    /// <summary>
    /// Tap counter for the credits; it goes back to 0 when the sequence starts, so every 20th tap
    /// starts it.
    /// </summary>
    int tapCount = 0;
    public void OncreditaColliderPressed()
    {
        tapCount++;
        if (tapCount == 20)
        {
            StartCoroutine(StartCredits());
            tapCount = 0;
        }
    }

    /// <summary>
    /// Fades currPanel out, then for each credit panel waits 2 seconds, fades it in, waits 3
    /// seconds and fades it out, and after a final 3 seconds fades currPanel's tween back in; with
    /// four panels that takes 23 seconds. The tween is taken from the panel current when the
    /// sequence starts.
    /// </summary>
    IEnumerator StartCredits()
    {
        TweenAlpha _a = currPanel.GetComponent<TweenAlpha>();
        _a.from = 1f;
        _a.to = 0f;
        _a.ResetToBeginning();
        _a.Play();
        for (int i = 0; i < creditPanels.Length; i++)
        {
            yield return new WaitForSeconds(2f);
            TweenAlpha _b = creditPanels[i].GetComponent<TweenAlpha>();
            _b.from = 0f;
            _b.to = 1f;
            _b.ResetToBeginning();
            _b.Play();
            yield return new WaitForSeconds(3f);
            TweenAlpha _c = creditPanels[i].GetComponent<TweenAlpha>();
            _c.from = 1f;
            _c.to = 0f;
            _c.ResetToBeginning();
            _c.Play();
        }
        yield return new WaitForSeconds(3f);
        _a.from = 0f;
        _a.to = 1f;
        _a.ResetToBeginning();
        _a.Play();
    }

    #endregion UIFunctions
}
