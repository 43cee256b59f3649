/*
 * Averages frame rate over updateInterval windows and shows it when showFPSUI is set or in the
 * editor. Once the game sequence has started with item spawning on, it also logs samples for
 * checkForFPSBenchMark. That check can drop the static target to 30. The static targetFPS,
 * pauseLimit and pauseTimeOut values are shared state, and the OK button can overwrite them from
 * the labels.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPSCounter : MonoBehaviour
{
	public static int targetFPS = 60;

	public static int pauseLimit = 30;
	public static int pauseTimeOut = 5;

	public bool  showFPSUI;
	public bool	changeToDynamicFPS;
	public float updateInterval = 0.5f;
	
	public DistanceLeftController distanceLeftController;
	public LevelSceneGUI levelSceneGUI;
	public GameObject	 panelGameObject;
	public UILabel		targetFPSLabel;
	public UILabel		pauseLimitLabel;
	public UILabel		pauseTimeLabel;
	public UILabel		currentFPSLabel;
	public Color 		positiveColor;
	public Color 		negativeColor;
	float accum;   // FPS accumulated over the interval
	int   frames;  // Frames drawn over the interval
	
	float	timeleft; // Left time for current interval
	
	public static bool hasInitedFPSValues;

	public void Awake(){
		H.setTargetFPS();
		targetFPS = Application.targetFrameRate;
		// The pause limit is always half the target.
		pauseLimit = targetFPS/2;
		panelGameObject.SetActive(showUI());
		if(showUI()){
			targetFPSLabel.text = targetFPS.ToString();
			pauseLimitLabel.text = pauseLimit.ToString();
			pauseTimeLabel.text = pauseTimeOut.ToString();
		}
	}

	bool showUI(){
		return showFPSUI || Application.isEditor;
	}
	
	// Use this for initialization
	void Start ()
	{
		timeleft = updateInterval;
	}

	List<int> benchmarkFPSList;
	void trackFirstLevelFPS(int currentFPS){
		if(benchmarkFPSList == null){
			benchmarkFPSList = new List<int>();
		}
		benchmarkFPSList.Add(currentFPS);
	}

	public void clearBenchMark(){
		benchmarkFPSList = new List<int>();
	}

	public void checkForFPSBenchMark(){
		int avg = 0;
		int total = 0;
		for(int i=0; i<benchmarkFPSList.Count; i++){
			total += benchmarkFPSList[i];
		}
		avg = total/benchmarkFPSList.Count;

		// min starts at 60, so it can never exceed 60 whatever the samples are.
		int min = 60;
		for(int i=0; i<benchmarkFPSList.Count; i++){
			if(benchmarkFPSList[i] < min){
				min = benchmarkFPSList[i];
			}
		}

		// Samples 60, 58 and 45 give an integer average of 54, which passes, but the minimum of 45
		// still drops the target to 30.
		if(avg < 54 || min < 50){
			if(changeToDynamicFPS){
				targetFPS = 30;
				pauseLimit = targetFPS/2;
				H.setTargetFPS(targetFPS);
			}
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Paused or zero-length frames restart the window, so a pause never skews the average.
		if(Time.timeScale == 0 || Time.deltaTime == 0){
			timeleft = updateInterval;
			accum = 0f;
			frames = 0;
			return;
		}
		timeleft -= Time.deltaTime;
		// Each frame adds its own rate scaled by timeScale. A deltaTime of 0.02 at timeScale 1
		// adds 50.
		accum += Time.timeScale/Time.deltaTime;
		++frames;
		// Interval ended - update GUI text and start new interval
		if( timeleft <= 0.0 )
		{
			int	fps = Mathf.RoundToInt(accum/frames);
			if(fps > -100){
				fps = Mathf.Clamp(fps,0,500);
				timeleft = updateInterval;
				accum = 0f;
				frames = 0;
				if(showUI()){
					currentFPSLabel.text = fps.ToString();
					// Lerp clamps its t value to 1, so any rate at or above the target shows fully
					// positiveColor.
					currentFPSLabel.color = Color.Lerp(negativeColor,positiveColor, (float)fps/targetFPS);
				}
				if(!Settings.get().SPAWN_ITEMS || !levelSceneGUI.controller.hasStartedGameSequence){
					return;
				}
				trackFirstLevelFPS(fps);
			}
		}
	}

	public void OKButtonPressed(){
		targetFPS = System.Convert.ToInt32(targetFPSLabel.text);
		pauseLimit = System.Convert.ToInt32(pauseLimitLabel.text);
		pauseTimeOut = System.Convert.ToInt32(pauseTimeLabel.text);
		Application.targetFrameRate = targetFPS;
		levelSceneGUI.hideFPSWindow();
	}
}
