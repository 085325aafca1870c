// Stand-in for the EVDELIA SDK's EvdeliaRender: the camera component that draws the actors; here it draws nothing.
using UnityEngine;

namespace EVDELIA
{
	public class EvdeliaRender : MonoBehaviour
	{
	}
}
