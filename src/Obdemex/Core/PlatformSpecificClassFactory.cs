/*
 * Builds the subclass of a base type that fits the running platform. It scans every loaded
 * assembly for concrete subclasses and creates a probe instance of each to read its bit masks,
 * keeping the ones that match. It lets the callback choose among them or takes the first, then
 * creates and initializes a fresh instance. It throws when no subclass exists or none fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obdemex.General;

namespace Obdemex.Core
{
	public static class PlatformSpecificClassFactory
	{
		public delegate Type ChooseType(List<Type> typeList);
    
		public static T CreateInstance<T>() where T : PlatformSpecificType
		{
			return CreateInstance<T>(null);
		}

		public static T CreateInstance<T>(ChooseType callback) where T : PlatformSpecificType
		{
			List<Type> allTypesDerivedFromBaseClass = new List<Type>();

			// Get all type in app domain that inherits from the given base class.
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

			foreach (Assembly assembly in assemblies) {
				Type[] typesInAssembly = assembly.GetTypes ();
				// IsSubclassOf leaves out T itself, and each type kept needs a public
				// parameterless constructor for Activator.
				allTypesDerivedFromBaseClass.AddRange(typesInAssembly.Where (type => type.IsSubclassOf (typeof(T)) && !type.IsAbstract));
			}

			if (allTypesDerivedFromBaseClass.Count > 0) {
				List<Type> platfromCompatibleTypesDerivedFromBaseClass = new List<Type> ();

				foreach (Type childType in allTypesDerivedFromBaseClass) {
					// Probe instances are only asked for their masks; only the final instance gets
					// Initialize.
					T instance = (T)Activator.CreateInstance (childType);

					// Example: must-have Android on an Android|Tango device gives Android & mask
					// == Android, and a must-not mask of 0 always passes.
					bool HaveBitsSet = ((instance.GetMustHavePlatformBits () & PlatformMethods.GetCurrentPlatformBits ()) == instance.GetMustHavePlatformBits ());
					bool NotHaveBitsSet = ((instance.GetMustNotHavePlatformBits () & PlatformMethods.GetCurrentPlatformBits ()) == 0);
					if (HaveBitsSet && NotHaveBitsSet) {
						platfromCompatibleTypesDerivedFromBaseClass.Add (childType);
					}
				}

				if (platfromCompatibleTypesDerivedFromBaseClass.Count > 0) {

					Type TypeToConstruct;

					if (callback != null) {
						TypeToConstruct = callback (platfromCompatibleTypesDerivedFromBaseClass);
					} else {
						// Without a callback, the choice follows the order in which assemblies and
						// types are enumerated.
						TypeToConstruct = platfromCompatibleTypesDerivedFromBaseClass [0];
					}

					T instance = (T)Activator.CreateInstance (TypeToConstruct);
					instance.Initialize ();

					LogUtility.D ("Initialized type: " + TypeToConstruct.ToString());
					return instance;
				} else {
					throw new Exception ("Platform compatible type of base class: " + typeof(T).ToString () + " cannot be found.");
				}
			} else {
				throw new Exception ("Type of base class: " + typeof(T).ToString () + " cannot be found.");
			}
		}
	}
}
