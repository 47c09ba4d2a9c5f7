// Stand-in for the app store's billing: it prints what it is asked and answers unpaid. Only a
// test's own call (AnswerPaidForTest) makes it answer paid.
using System;

public static class Billing
{
	static double paidPrice = -1;

	/// <summary>For tests only: the next purchases answer paid at this price.</summary>
	public static void AnswerPaidForTest(double price) { paidPrice = price; }

	/// <summary>Asks the store to buy the product; false (unpaid) unless a test set otherwise.</summary>
	public static bool Purchase(string productId, int type, string typeId, out double price)
	{
		price = paidPrice < 0 ? 0 : paidPrice;
		bool paid = paidPrice >= 0;
		Console.WriteLine("[billing] purchase " + productId + " (type " + type + ", " + typeId + "): " + (paid ? "paid" : "unpaid"));
		return paid;
	}
}
