// Stand-in for the EVDELIA SDK's AndroidDialog: an alert dialog that prints itself and waits for the host's answer.
using System;
using System.Threading;
using UnityEngine;

namespace EVDELIA.Android
{
	public class AndroidDialog
	{
		private static AndroidDialog pending;

		private readonly string title;

		private readonly string message;

		private string positiveLabel;

		private string negativeLabel;

		private AndroidJavaRunnable onPositive;

		private AndroidJavaRunnable onNegative;

		public AndroidDialog(string title, string message)
		{
			this.title = title;
			this.message = message;
		}

		public void SetPositive(string label, AndroidJavaRunnable onClick)
		{
			this.positiveLabel = label;
			this.onPositive = onClick;
		}

		public void SetNegative(string label, AndroidJavaRunnable onClick)
		{
			this.negativeLabel = label;
			this.onNegative = onClick;
		}

		/// <summary>
		/// Prints the dialog; it stays open until Answer. A newer dialog covers an older one.
		/// </summary>
		public void Show()
		{
			string buttons = (this.positiveLabel != null ? " [positive: " + this.positiveLabel + "]" : string.Empty)
				+ (this.negativeLabel != null ? " [negative: " + this.negativeLabel + "]" : string.Empty);
			Console.WriteLine("[device] dialog \"" + this.title + "\": " + this.message + buttons);
			pending = this;
		}

		/// <summary>
		/// For the host: presses a button of the open dialog, which closes. False when no dialog is
		/// open. A button that was not set just closes the dialog.
		/// </summary>
		public static bool Answer(bool positive)
		{
			AndroidDialog dialog = Interlocked.Exchange(ref pending, null);
			if (dialog == null)
			{
				return false;
			}
			AndroidJavaRunnable onClick = positive ? dialog.onPositive : dialog.onNegative;
			if (onClick != null)
			{
				onClick();
			}
			return true;
		}
	}
}
