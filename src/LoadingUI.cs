/*
 * Provides small and large loading windows with labels, plus an input-blocking collider, reached
 * through the static Instance. OnEnable sets Instance to the most recently enabled LoadingUI.
 * Showing one window hides the other, and a null message falls back to "LOADING".
 */
using UnityEngine;

public class LoadingUI : MonoBehaviour
{
	
	public UIPanel fadeInOutPanel;
	public GameObject smallLoadingWindow;
	public GameObject largeLoadingWindow;
	public UILabel smallLoadingLabel;
	public UILabel largeLoadingLabel;
	
	public Collider inputBlocker;
	
	public FadeInOutController fadeController;

	string defaultLoadingString = "LOADING";
	
	public static LoadingUI Instance;
	
	void Start ()
	{

	}
	
	void OnEnable ()
	{
		Instance = this;
	}
	
	/// <summary>
	/// Deactivating and reactivating fires OnDisable and OnEnable on this object and its children,
	/// which also reassigns Instance.
	/// </summary>
	public void disableEnableQuick ()
	{
		this.gameObject.SetActive(false);
		this.gameObject.SetActive(true);
	}

	public void showLargeLoadingWindow(string message = null)
	{
		smallLoadingWindow.SetActive(false);
		
		if(message!=null)
		{
			largeLoadingLabel.text = message;
		}
		else
		{
			largeLoadingLabel.text = defaultLoadingString;
		}
		
		largeLoadingWindow.SetActive(true);
		
	}
	
	public void showLoadingWindow(string message = null)
	{
		largeLoadingWindow.SetActive(false);
		
		if(message!=null)
		{
			smallLoadingLabel.text = message;
		}
		else
		{
			smallLoadingLabel.text = defaultLoadingString;
		}
		smallLoadingWindow.SetActive(true);
		
	}
	
	/// <summary>
	/// Unlike the single-window hides, this also calls fadeController.hideBlack.
	/// </summary>
	public void hideLoadingWindow()
	{
		smallLoadingWindow.SetActive(false);
		largeLoadingWindow.SetActive(false);
		
		fadeController.hideBlack();
	}
	
	public void hideLoadingWindowSmall()
	{
		smallLoadingWindow.SetActive(false);
	}
	
	public void hideLoadingWindowLarge()
	{
		largeLoadingWindow.SetActive(false);
	}
	
	
	
	
	public void disableUIInput()
	{
		inputBlocker.enabled = true;
	}
	
	public void enableUIInput()
	{
		inputBlocker.enabled = false;
	}

}
