// Stand-in for the GameAnalytics SDK's GA_Queue: records the events in a list and sends nothing.
using System.Collections.Generic;

public static class GA_Queue {
	static readonly List<string> events = new List<string>();

	/// <summary>Every event recorded, in order, as "category name [value]".</summary>
	public static IReadOnlyList<string> Events => events;

	internal static void Add(string gameEvent) {
		events.Add(gameEvent);
	}

	/// <summary>The real SDK sends the events to its server; this one sends nothing.</summary>
	public static void ForceSubmit() {
	}
}
