using UnityEngine;

/// <summary>
/// The level scene's first script. Its inspector switches become static testing switches that the
/// level scene's scripts read.
/// </summary>
public class FirstRunningScriptLevelScene : MonoBehaviour {

	public static bool testingNewLevel = false;
	public static bool testingParseLevel = false;
	public static bool testingGUI = false;

	public bool isTestingNewLevel;
	public bool isTestingParseLevel;
	public bool isTestingGUI;

	void Awake () {
		testingNewLevel = isTestingNewLevel;
		testingParseLevel = isTestingParseLevel;
		testingGUI = isTestingGUI;
	}

	public static bool isInSomeTestingMode() {
		return testingNewLevel || testingParseLevel || testingGUI;
	}
}
