/*
 * Holds one shared string constant, a built-data path name.
 */
namespace EVDELIA
{
	public class EvdeliaConst {
		public const string builtDataPathName = "hvrdata";
	}
}
