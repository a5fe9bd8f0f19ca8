// Stands in for the app store's billing plug-in (in-app purchases).
// There is no store here: it is ready at once and every request is answered unpaid ("no", as PromptDialog.failResult),
// never "ok". Only a test may set another answer, through SetAnswerForTest.
using UnityEngine;

public class InappPurchase
{
	public const string unpaidAnswer = "no";

	static private string answerForTest = null;
	static private string response = null;

	static public void StartPurchase()
	{
		response = null;
		Debug.Log("InappPurchase: start purchase");
	}

	static public void FinishPurchase()
	{
		response = null;
		Debug.Log("InappPurchase: finish purchase");
	}

	static public bool IsPurchaseReady()
	{
		return true;
	}

	static public void RequestForRestore()
	{
		Debug.Log("InappPurchase: request for restore");
		response = Answer();
	}

	static public void RequestForBuy(int index)
	{
		Debug.Log("InappPurchase: request for buy " + index);
		response = Answer();
	}

	// the answer to the last request; null while nothing was requested
	static public string GetResponseForBuy()
	{
		return response;
	}

	// TEST ONLY: the answer given to the following requests (e.g. "ok" for a paid purchase); null gives unpaid again.
	// Nothing in the game calls it.
	static public void SetAnswerForTest(string answer)
	{
		answerForTest = answer;
	}

	static private string Answer()
	{
		if(answerForTest != null)
			return answerForTest;
		return unpaidAnswer;
	}
}
