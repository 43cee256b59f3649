public static class CurrentBundleVersion  {

	/// <summary>
	/// Bundle version as a string; compare it as text, not as a number.
	/// </summary>
	public static readonly string version = "1.024";
}
