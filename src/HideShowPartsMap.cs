/*
 * Keeps two groups of map objects, an ugly set and a pretty set, and switches which group is
 * active, either at once or with a fade. Groups grow by appending arrays or another instance's
 * groups. setPrettySlowly is a coroutine that fades the SpriteRenderers under the ugly objects
 * out, swaps which group is active, and then fades the pretty renderers in over the same duration.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

public class HideShowPartsMap : MonoBehaviour {

	public GameObject[] uglyObjects;
	public GameObject[] prettyObjects;

    public void addToUglyParts(GameObject[] uglyOrPrettyObjects) {
        // A null group takes the passed array itself; otherwise Concat builds a new array with the
        // new objects appended.
        if (uglyObjects == null) {
            uglyObjects = uglyOrPrettyObjects;
        }
        else {
            uglyObjects = uglyObjects.Concat(uglyOrPrettyObjects).ToArray();
        }
    }

    public void addToPrettyParts(GameObject[] uglyOrPrettyObjects) {
        if (prettyObjects == null) {
            prettyObjects = uglyOrPrettyObjects;
        }
        else {
            prettyObjects = prettyObjects.Concat(uglyOrPrettyObjects).ToArray();
        }
    }

    public void addOtherPart(HideShowPartsMap other) {
        addToUglyParts(other.uglyObjects);
        addToPrettyParts(other.prettyObjects);
    }

	/// <summary>
	/// Null groups and null entries are skipped; passing true shows the pretty set and hides the
	/// ugly one.
	/// </summary>
	public void setUlgyOrPretty(bool pretty) {
        if (uglyObjects != null) {
            for (int i = 0; i < uglyObjects.Length; i++) {
                if (uglyObjects[i] != null) {
                    uglyObjects[i].SetActive(!pretty);
                }
            }
        }

        if (prettyObjects != null) {
            for (int i = 0; i < prettyObjects.Length; i++) {
                if (prettyObjects[i] != null) {
                    prettyObjects[i].SetActive(pretty);
                }
            }
        }
	}
	
	public IEnumerator setPrettySlowly(float inTime) {
		
		// Nothing to fade when both groups are null or empty.
		if (((uglyObjects == null || uglyObjects.Length == 0) && ((prettyObjects == null || prettyObjects.Length == 0)))){
			yield break;
		}
		
		
		float timePassed = 0;

		System.Collections.Generic.List<SpriteRenderer> prettyRenderers = new System.Collections.Generic.List<SpriteRenderer>();
		System.Collections.Generic.List<SpriteRenderer> uglyRenderers = new System.Collections.Generic.List<SpriteRenderer>();

		if (prettyObjects != null) {
            for (int i = 0; i < prettyObjects.Length; i++) {
				if (prettyObjects[i] == null) {
					continue;
				}
                // Passing true also collects renderers on inactive children, so renderers under
                // objects that are still hidden are faded too.
                SpriteRenderer[] childRenderers = prettyObjects[i].GetComponentsInChildren<SpriteRenderer>(true);
                if (childRenderers != null && childRenderers.Length > 0) {
                    prettyRenderers.AddRange(childRenderers);
                }
            }
		}
		
		if (uglyObjects != null) {
            for (int i = 0; i < uglyObjects.Length; i++) {
                if (uglyObjects[i] == null) {
					continue;
                }
                SpriteRenderer[] childRenderers = uglyObjects[i].GetComponentsInChildren<SpriteRenderer>(true);
                if (childRenderers != null && childRenderers.Length > 0) {
                    uglyRenderers.AddRange(childRenderers);
                }
            }
		}
		
		// SmoothStep eases alpha from 1 to 0. Example: halfway through, timePassed / inTime = 0.5
		// gives alpha 0.5. The loop can end before alpha reaches 0, but the objects are
		// deactivated right afterward.
		while (timePassed < inTime) {

            for (int i = 0; i < uglyRenderers.Count; i++) {
                uglyRenderers[i].color = new Color(uglyRenderers[i].color.r, uglyRenderers[i].color.g, uglyRenderers[i].color.b, Mathf.SmoothStep(1, 0, timePassed / inTime));
            }
			timePassed += Time.deltaTime;
			yield return null;
		}
		
        // Swaps group visibility between the fade-out and the fade-in.
        if (uglyObjects != null) {
            for (int i = 0; i < uglyObjects.Length; i++) {
                if (uglyObjects[i] != null) {
                    uglyObjects[i].SetActive(false);
                }
            }
        }

        if (prettyObjects != null) {
            for (int i = 0; i < prettyObjects.Length; i++) {
                if (prettyObjects[i] != null) {
                    prettyObjects[i].SetActive(true);
                }
            }
        }

		timePassed = 0;
		while (timePassed < inTime) {

            for (int i = 0; i < prettyRenderers.Count; i++) {
                // On the first frame timePassed is 0, so the pretty renderers start fully
                // transparent.
                prettyRenderers[i].color = new Color(prettyRenderers[i].color.r, prettyRenderers[i].color.g, prettyRenderers[i].color.b, Mathf.SmoothStep(0, 1, timePassed / inTime));
            }

			timePassed += Time.deltaTime;
			yield return null;
		}

        // The last fade frame stops short of 1, so alpha is set to full here.
        for (int i = 0; i < prettyRenderers.Count; i++) {
            prettyRenderers[i].color = new Color(prettyRenderers[i].color.r, prettyRenderers[i].color.g, prettyRenderers[i].color.b, 1);
        }
	}
}
