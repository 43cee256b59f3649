// Stand-in for the other namespaces of Anti-Cheat Toolkit, which src/ names in using directives but takes nothing from.
namespace CodeStage.AntiCheat.Common {
	/// <summary>Only makes the namespace exist.</summary>
	internal static class NamespaceMarker {
	}
}

namespace CodeStage.AntiCheat.Detectors {
	/// <summary>Only makes the namespace exist.</summary>
	internal static class NamespaceMarker {
	}
}

namespace CodeStage.AntiCheat.Storage {
	/// <summary>Only makes the namespace exist.</summary>
	internal static class NamespaceMarker {
	}
}

namespace CodeStage.AntiCheat.Utils {
	/// <summary>Only makes the namespace exist.</summary>
	internal static class NamespaceMarker {
	}
}

namespace CodeStage.AntiCheat.Time {
	/// <summary>Only makes the namespace exist.</summary>
	internal static class NamespaceMarker {
	}
}
