/*
 * Wraps Unity's PlayerPrefs with typed getters and setters keyed by the public constants below.
 * Every getter first checks PlayerPrefs.HasKey; when the key is missing, it has SetDefault write
 * and save that key's private default, then reads the value back. A string list is stored as a
 * single JSON array string, so AddToStringList reads the whole array, extends it and rewrites it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Obdemex.Core
{
	public class Preferences
	{
		private const float MAXIMUM_VIDEO_LENGTH_DEFAULT = 30f;
		public const string MAXIMUM_VIDEO_LENGTH = "__MAXIMUM_VIDEO_LENGTH";
		private const string UNPACKED_OBB_FILES_DEFAULT = "[]";
		public const string UNPACKED_OBB_FILES = "__UNPACKED_OBB_FILES";
		private const string USER_LOGGED_IN_DEFAULT = "";
		public const string USER_LOGGED_IN = "__USER_LOGGED_IN";
		private const int NETWORK_ERROR_LOGIN_SKIPPED_DEFAULT = 0;
		public const string NETWORK_ERROR_LOGIN_SKIPPED = "__NETWORK_ERROR_LOGIN_SKIPPED";
		
		public static float GetFloat(string key)
		{
			if (!PlayerPrefs.HasKey(key))
				SetDefault(key);
			return PlayerPrefs.GetFloat(key);
		}

		public static int GetInt(string key)
		{
			if (!PlayerPrefs.HasKey(key))
				SetDefault(key);
			return PlayerPrefs.GetInt(key);
		}

		/// <summary>
		/// Unlike SetDefault, the setters don't call PlayerPrefs.Save themselves.
		/// </summary>
		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}

		public static string GetString(string key)
		{
			if (!PlayerPrefs.HasKey(key))
				SetDefault(key);
			return PlayerPrefs.GetString(key);
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, value);
		}

		public static List<string> GetStringList(string key)
		{
			if (!PlayerPrefs.HasKey(key))
				SetDefault(key);
			var serialized = PlayerPrefs.GetString(key);
			return JsonConvert.DeserializeObject<List<string>>(serialized);
		}

		/// <summary>
		/// Duplicates aren't checked: adding "a" to the default "[]" stores ["a"], and adding it
		/// again stores ["a","a"].
		/// </summary>
		public static void AddToStringList(string key, string value)
		{
			var stringList = GetStringList(key);
			stringList.Add(value);
			var serialized = JsonConvert.SerializeObject(stringList);
			PlayerPrefs.SetString(key, serialized);
		}

		/// <summary>
		/// Only the four known keys get a value. For any other key nothing is written but Save
		/// still runs, and the caller then reads PlayerPrefs' own fallback for a missing key.
		/// </summary>
		private static void SetDefault(string key)
		{
			switch (key)
			{
				case MAXIMUM_VIDEO_LENGTH:
					PlayerPrefs.SetFloat(MAXIMUM_VIDEO_LENGTH, Preferences.MAXIMUM_VIDEO_LENGTH_DEFAULT);
					break;
				case UNPACKED_OBB_FILES:
					PlayerPrefs.SetString(UNPACKED_OBB_FILES, Preferences.UNPACKED_OBB_FILES_DEFAULT);
					break;
				case USER_LOGGED_IN:
					PlayerPrefs.SetString(USER_LOGGED_IN, Preferences.USER_LOGGED_IN_DEFAULT);
					break;
				case NETWORK_ERROR_LOGIN_SKIPPED:
					PlayerPrefs.SetInt(NETWORK_ERROR_LOGIN_SKIPPED, Preferences.NETWORK_ERROR_LOGIN_SKIPPED_DEFAULT);
					break;
			}
			PlayerPrefs.Save();
		}
	}
}
