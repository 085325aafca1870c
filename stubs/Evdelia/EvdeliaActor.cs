// Stand-in for the EVDELIA SDK's EvdeliaActor: the component that shows an EvdeliaAsset; it keeps the asset and its bounds.
using EVDELIA.Interface;
using UnityEngine;

namespace EVDELIA
{
	public class EvdeliaActor : MonoBehaviour
	{
		public enum eRenderMethod
		{
			standard
		}

		public string dataGuid;

		public eRenderMethod actorRenderMethod;

		public EvdeliaAsset.eRenderMethod assetRenderMethod;

		public EvdeliaAsset evdeliaAsset { get; private set; }

		public EvdeliaActorInterface actorInterface { get; } = new EvdeliaActorInterface();

		public void SetAsset(EvdeliaAsset asset)
		{
			this.evdeliaAsset = asset;
		}

		/// <summary>
		/// The asset's box in the actor's local space; an empty box when there is no asset.
		/// </summary>
		public Bounds GetBounds()
		{
			return this.evdeliaAsset != null ? this.evdeliaAsset.bounds : default(Bounds);
		}
	}
}
