/*
 * Abstract module contract that GalleryManager reads: the file count, share and delete by file
 * name, the item prefab for the scroll, and two content notification keys.
 */
using Obdemex.Android;
using Obdemex.Core;
using Obdemex.Core.Modules;
using System;
using UnityEngine;

namespace Obdemex.Gallery
{
	public abstract class GalleryProvider : IModule
	{
		public readonly static Notification ON_NEW_GALLERY_CONTENT_DETECTED = NotificationManager.Key();
		public readonly static Notification ON_GALLERY_CONTENT_DELETED = NotificationManager.Key();

		// #### Assets ####
		public GalleryItem galleryItem;

		// #### Abstracted API ####

		public abstract int GetFileCount();

		// #### Abstracted Functionality ####

		public abstract void ShareFile(string fileName);

		/// <summary>
		/// GalleryManager reloads its scroll in onDeleteStarted and restores the selection in
		/// onUndoCompleted.
		/// </summary>
		public abstract void DeleteFile(string fileName, Action onUndoCompleted, Action onDeleteStarted);
	}

}
