/*
 * Gives an instance's ID, path, key manager and property bag, plus legacy key and folder lookups.
 */
using System.Collections.Generic;

internal interface IInstanceInfo
{
	string UniqueID { get; }
	string FullPath { get; }

	KeyManager KeyManagement { get; }
	string GetLegacyMasterKey();
	Dictionary<long, string> GetLegacyFolderList();

	PropertyBag Properties { get; }
}
