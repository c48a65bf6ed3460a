/*
 * Fades a loading overlay in or out with a tween, and can also show a label that fades in one
 * second after each request. Awake stores the component in a static field. The static Set methods
 * forward to that component, or do nothing if it is null.
 */
using UnityEngine;

public class ActivityIndicator : MonoBehaviour 
{
	public GameObject MainLoader;
	public TweenAlpha TweenComponent;
	public UILabel loaderLabel;
	public static ActivityIndicator instance;


	void Awake()
	{
		instance = this;
	}

	void Start ()
	{
		MainLoader.SetActive(false);
	}

	public void __setLoader(bool IsVisible)
	{
		loaderLabel.text = string.Empty;

		float _alpha = IsVisible?1:0;
		if(_alpha == 1f)
		{
			MainLoader.SetActive(true);
		}
		// Starting from the previous target means a hide that follows a show fades from 1 to 0.
		TweenComponent.from = TweenComponent.to;
		TweenComponent.to = _alpha;
		TweenComponent.onFinished.Clear();

		// The overlay is deactivated only once the fade-out ends, so it stays visible while it
		// fades.
		if(_alpha == 0f)
		{
			TweenComponent.AddOnFinished(new EventDelegate(delegate()
			{
				MainLoader.SetActive(IsVisible);
			}));
		}
		TweenComponent.ResetToBeginning();
		TweenComponent.Play();

	}

	public void __setLoaderWithLabel(bool IsVisible ,string text)
	{
		// Drops a label fade-in still pending from an earlier call.
		CancelInvoke ("ShowActivityText");
		loaderLabel.text = text; 
		loaderLabel.GetComponent<TweenAlpha>().enabled = false;
		loaderLabel.GetComponent<UIWidget>().alpha = 0f;

		float _alpha = IsVisible?1:0;
		if(_alpha == 1f)
		{
			MainLoader.SetActive(true);
		}
		TweenComponent.from = TweenComponent.to;
		TweenComponent.to = _alpha;
		TweenComponent.onFinished.Clear();
		
		if(_alpha == 0f)
		{
			TweenComponent.AddOnFinished(new EventDelegate(delegate()
            {
				MainLoader.SetActive(IsVisible);		
			}));
		}
		TweenComponent.ResetToBeginning();
		TweenComponent.Play();

		Invoke ("ShowActivityText", 1f);

	}

	void ShowActivityText()
	{
		TweenAlpha m_tween = loaderLabel.GetComponent<TweenAlpha> ();
		
		m_tween.from = 0f;
		m_tween.to = 1f;
		m_tween.ResetToBeginning ();
		m_tween.duration = 0.2f;
		m_tween.Play ();
	}

	public static void SetLoader(bool IsVisible)
	{
		if(instance != null)
		{
			instance.__setLoader(IsVisible);
		}
	}
	
	public static void SetLoaderWithLabel(bool IsVisible,string text)
	{
		if(instance != null)
		{
			instance.__setLoaderWithLabel(IsVisible,text);
		}
	}
}
