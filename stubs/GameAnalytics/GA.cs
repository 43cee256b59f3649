// Stand-in for the GameAnalytics SDK's GA entry point: its settings and the design-event call, which queue events in GA_Queue.
using System.Globalization;

public static class GA {
	public static GA_Settings SettingsGA { get; } = new GA_Settings();

	public static GA_API API { get; } = new GA_API();
}

public class GA_Settings {
	/// <summary>Seconds between submissions of the queue; kept, as nothing is ever submitted.</summary>
	public float SubmitInterval = 10f;
}

public class GA_API {
	public readonly GA_Design Design = new GA_Design();
}

public class GA_Design {
	public void NewEvent(string eventName, float eventValue) {
		GA_Queue.Add("design " + eventName + " " + eventValue.ToString(CultureInfo.InvariantCulture));
	}
}
