// Stands in for Unity Test Tools' TestResultState (UnityTest namespace).
namespace UnityTest
{
	public enum TestResultState
	{
		Success,
		Failure,
		Ignored,
	}
}
