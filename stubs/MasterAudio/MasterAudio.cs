// Stand-in for MasterAudio: sounds are asked for by name; there is no audio device, so none plays.
public static class MasterAudio {
	public static void PlaySoundAndForget(string soundName, float volume = 1, float? pitch = null, float delay = 0, string variationName = null) { }
	public static void PlaySound(string soundName) { }
	public static void StopAllOfSound(string soundName) { }
}
