using Obdemex.Core;
using System.Collections.Generic;
using System.IO;

namespace Obdemex.Hologram.Evdelia
{
    partial class EvdeliaDataManager
    {
        /// <summary>
        /// Gets every pack id and scene key of the server list, before any pack of that list is
        /// parsed. Each cached pack that the list no longer names loses its .pack file, its folder
        /// and its entry, and its id is queued for PopDeletedHologramPack. DELETED_EVDELIA_PACK is
        /// raised once if any pack went. The scene keys are not used here.
        /// </summary>
        void OnRemoteContentListed(IEnumerable<int> ids, IEnumerable<string> keys)
        {
            var listedIds = new HashSet<int>(ids);
            var removedIds = new List<int>();

            foreach (int id in _hologramPacks.Keys)
            {
                if (!listedIds.Contains(id))
                    removedIds.Add(id);
            }

            foreach (int id in removedIds)
            {
                string packFile = ObdemexPaths.ASSET_PACK_DIR + "/" + id + ".pack";
                if (File.Exists(packFile))
                    File.Delete(packFile);
                string packFolder = ObdemexPaths.ASSET_PACK_DIR + "/" + id;
                if (Directory.Exists(packFolder))
                    Directory.Delete(packFolder, true);

                _hologramPacks.Remove(id);
                _deletedPacks.Enqueue(id);
            }

            if (removedIds.Count > 0)
                NotificationManager.Invoke(DELETED_EVDELIA_PACK);
        }
    }
}
