// Stand-in for the app store's billing service: a purchase answers unpaid and a restore reports that nothing was bought; only a test's own call may make a purchase answer paid.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]

public static class StoreBilling
{
	/// <summary>Set only by a test: purchases then answer paid.</summary>
	internal static bool answersPaid;

	/// <summary>Asks the store to sell the product; the answer says whether it was paid.</summary>
	public static void purchaseProduct(string productId, Action<bool> paid) => paid(answersPaid);

	/// <summary>Asks the store for what this account bought before: the product ids of the purchases.</summary>
	public static void restorePurchases(Action<List<string>> bought) => bought(new List<string>());
}
