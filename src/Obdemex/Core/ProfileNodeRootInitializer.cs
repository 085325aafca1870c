/*
 * Makes the calling thread a ProfileNode root through one static call.
 */
namespace Obdemex.Core
{
	public static class ProfileNodeRootInitializer
	{
		public static void Initialize()
		{
			ProfileNode.MakeThreadRoot();
		}
	}
}
