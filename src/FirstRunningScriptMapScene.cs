/*
 * On scene start, shows a black fade and sends the player back to scene 0 unless GUI testing is on
 * or data has loaded once.
 */
using UnityEngine;

public class FirstRunningScriptMapScene : MonoBehaviour {

	public static bool testingGUI = false;
    public bool isTestingGUI;

	// Use this for initialization
	void Start () {
        LoadingUI.Instance.fadeController.showBlack(true);
        
        testingGUI = isTestingGUI;
		
		if (!testingGUI && !Tools.hasLoadedDataFromParseFirstTime) {
			Application.LoadLevel(0); // Load the loading scene
			return;
		}
	}
	
}
