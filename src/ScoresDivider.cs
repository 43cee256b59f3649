/*
 * Labels the world list's divider: a percent of 12 gives "--- 12% FROM TOP ---".
 */
using UnityEngine;

public class ScoresDivider : MonoBehaviour {
	public UILabel label;
	public void setPercentFromTop(int percent)
	{
		label.text = "--- " + percent + "% FROM TOP ---";
	}
}
