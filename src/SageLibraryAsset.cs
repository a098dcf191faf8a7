using UnityEngine;
using SageInternal;

/// <summary>
/// Asset holding a library's saved config, loaded by SageBaseController.
/// </summary>
public class SageLibraryAsset : ScriptableObject
{
	public SageLibraryConfig Config;
}
