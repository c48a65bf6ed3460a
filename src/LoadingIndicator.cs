/*
 * Shows and hides a loading overlay by fading it with a TweenAlpha, through static wrappers over
 * one registered instance. The object is activated before a fade-in and deactivated only after a
 * fade-out completes. IsLoaderActive follows the last request at once, not the tween's progress.
 */
using System.Linq;
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{

    public GameObject MainLoader;

    public TweenAlpha TweenComponent;
    private static LoadingIndicator instance;

    public bool IsLoaderActive;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        MainLoader.SetActive(false);
    }

    public void __setLoader(bool IsVisible) {
        float alpha = IsVisible?1:0;

        IsLoaderActive = IsVisible ? true : false;
        if ( alpha == 1)
        {
            MainLoader.SetActive(true);
        }
        // Starting from the previous target keeps repeated calls smooth, so showing twice tweens
        // from 1 to 1. Clearing onFinished drops callbacks left by earlier calls.
        TweenComponent.from = TweenComponent.to;
        TweenComponent.to = alpha;
        TweenComponent.onFinished.Clear();
        if(alpha == 0)
        TweenComponent.AddOnFinished(new EventDelegate(()=>{
            MainLoader.SetActive(IsVisible);
        }));
        TweenComponent.ResetToBeginning();
        TweenComponent.Play();
    }
    public void __setLoader(bool IsVisible, EventDelegate mDel) {
        float alpha = IsVisible ? 1 : 0;

        IsLoaderActive = IsVisible ? true : false;
        if (alpha == 1)
        {
            MainLoader.SetActive(true);
        }
        TweenComponent.from = TweenComponent.to;
        TweenComponent.to = alpha;
        TweenComponent.onFinished.Clear();
        // Hiding ignores mDel; when showing, mDel runs once after the fade-in and then clears the
        // callbacks.
        if (alpha == 0)
            TweenComponent.AddOnFinished(new EventDelegate(() =>
            {
                MainLoader.SetActive(IsVisible);
            }));
        else
            TweenComponent.AddOnFinished(new EventDelegate(() =>
            {
                mDel.Execute();
                TweenComponent.onFinished.Clear();
            }));
        TweenComponent.ResetToBeginning();
        TweenComponent.Play();
    }


    public bool isLoading() {
        return IsLoaderActive;
    }

    public static void SetLoader(bool IsVisible) {
        // Calls are ignored, and IsLoading reports false, when no instance has woken.
        if (instance != null)
        {
            instance.__setLoader(IsVisible);
        }
    }
    public static void SetLoader(bool IsVisible,EventDelegate mdel) {
        if (instance != null)
        {
            instance.__setLoader(IsVisible, mdel);
        }
    }

	public static bool IsLoading() {
		if (instance != null) {
			return instance.isLoading ();
		}
		return false;
	}
}
