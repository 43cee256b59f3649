/*
 * Public one-line hooks that play or fade named MasterAudio sound groups for the intro. The
 * fade-out lowers music and voices to 0.3 over 2 seconds, and the fade-in raises music to 0.5 and
 * voices to 1.
 */
using UnityEngine;

public class IntroSoundTriggers : MonoBehaviour {

	public void startBackgroundMusic()
	{
		MasterAudio.PlaySoundAndForget("FluffyMusic");
		MasterAudio.PlaySoundAndForget("FluffyRöster");
	}

	public void fadeoutMusicAndVoices()
	{
		MasterAudio.FadeSoundGroupToVolume("FluffyMusic", 0.3f, 2f);
		MasterAudio.FadeSoundGroupToVolume("FluffyRöster", 0.3f, 2f);
	}

	public void playEvilLaugh()
	{
		MasterAudio.PlaySoundAndForget("Evil Voice");
	}

	public void playThunder()
	{
		MasterAudio.PlaySoundAndForget("Thunder");
	}

	public void playSpraySound()
	{
		MasterAudio.PlaySoundAndForget("Spray");
	}

	public void fadeInVoices()
	{
		MasterAudio.FadeSoundGroupToVolume("FluffyMusic", 0.5f, 2f);
		MasterAudio.FadeSoundGroupToVolume("FluffyRöster", 1f, 2f);
	}
}
