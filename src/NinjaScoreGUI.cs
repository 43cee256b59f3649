/*
 * Displays in-level scores: a combo multiplier label, a popup for the points just gained, and a
 * six-digit total that counts up smoothly each frame toward the character's ninjaBonusTotal. Combo
 * and total are read from the LevelController on the GameObject named "Controller", found in
 * Start, so that object must exist in the scene.
 */
using UnityEngine;


using CodeStage.AntiCheat.ObscuredTypes;

public class NinjaScoreGUI : MonoBehaviour {

	LevelController levelController;
	
	public UILabel comboLabel;
	public UILabel scoreLabel;
	public UILabel totalScoreLabel;

	public TweenScale comboScaleTween;
	public TweenAlpha comboAlphaTween;
	public TweenScale scoreScaleTween;
	public TweenAlpha scoreAlphaTween;

	int lastUpdatedComboNumber = 0;
	int lastUpdatedScore = 0;
	public int lastUpdatedTotalScore = 0;
	
	void Start()
	{	
		levelController = GameObject.Find("Controller").GetComponent<LevelController>();
		
		lastUpdatedComboNumber = 1;
		comboLabel.text = lastUpdatedComboNumber.ToString() + GlobalStates.MultiplierString;
		comboLabel.text = string.Empty;
	
		totalScoreLabel.text = "000000";
		
		scoreLabel.text = string.Empty;
		
		
	}
	
	void Update () {
		updateTotalScore();
	
	}
	
	public void comboIncreased()
	{
		lastUpdatedComboNumber = levelController.characterBehaviour.combo;
		comboLabel.text = lastUpdatedComboNumber.ToString() + GlobalStates.MultiplierString;
		
		comboAlphaTween.ResetToBeginning();
		comboScaleTween.ResetToBeginning();
		
		comboScaleTween.PlayForward();
	}
	
	public void comboLost()
	{
		comboAlphaTween.ResetToBeginning();
		comboAlphaTween.PlayForward();
	}
	
	public void pointsGained(int points)
	{
		lastUpdatedScore = points;
		scoreLabel.text = lastUpdatedScore.ToString();
		scoreScaleTween.ResetToBeginning();
		scoreAlphaTween.ResetToBeginning();
		
		scoreScaleTween.PlayForward();
		scoreAlphaTween.PlayForward();
		
	}
	
	public void lostALife()
	{
		comboLost();
	}
	
	/// <summary>
	/// Zeros the displayed and target totals and also resets combo and gainedComboX on the
	/// character, then clears the combo label and plays its alpha tween.
	/// </summary>
	public void resetTotalNinjaScore()
	{
		lastUpdatedTotalScore = 0;
		totalScoreTarget = 0;
		totalScoreToUpdate = 0;
		totalScoreLabel.text = lastUpdatedTotalScore.ToString("D6");
		levelController.characterBehaviour.combo = 0;
		levelController.characterBehaviour.gainedComboX=0;
		
		lastUpdatedComboNumber = levelController.characterBehaviour.combo;
		comboLabel.text = string.Empty;
		
		comboAlphaTween.ResetToBeginning();
		comboAlphaTween.PlayForward();
	}
	
	
	public int totalScoreTarget;
	public float totalScoreToUpdate;
	public float totalScoreVelocity;
	public float totalScoreSmoothTime;
	
	void updateTotalScore()
	{
		totalScoreTarget = levelController.characterBehaviour.ninjaBonusTotal;
		
		if(totalScoreTarget == lastUpdatedTotalScore)
			return;
			
		
		// Velocity is kept at 5 or more, so a rising count keeps moving until its truncated value
		// reaches the target rather than easing in just below it.
		if(totalScoreVelocity < 5.0f)
		{
			totalScoreVelocity = 5.0f;	
		}
		
		totalScoreToUpdate = Mathf.SmoothDamp(totalScoreToUpdate, totalScoreTarget, ref totalScoreVelocity, totalScoreSmoothTime);
		if((int)totalScoreToUpdate != lastUpdatedTotalScore)
		{
			lastUpdatedTotalScore = (int)totalScoreToUpdate;
			// Six-digit zero padding: 1234 shows as "001234". The label changes only when the
			// integer part does.
			totalScoreLabel.text = lastUpdatedTotalScore.ToString("D6");
		}
	}
}
