/*
 * Keeps a static registry of patches by name and creates and loads local or web patches through
 * it. A name can be registered only once, and nothing here removes an entry, so a second load of
 * the same name always throws.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPatchManager
{
	private static Dictionary<string, FPatch> _patches = new Dictionary<string, FPatch>();

	public static FPatch GetPatchWithName(string patch_name)
	{
		// The dictionary indexer throws KeyNotFoundException for an unknown name; check
		// DoesContainPatch first.
		return _patches[patch_name];
	}

	public static bool DoesContainPatch(string patch_name)
	{
		return _patches.ContainsKey(patch_name);
	}

	public static void LoadLocalPatch(string patch_name, string old_metadata_name, bool density_independent = false)
	{
		if (_patches.ContainsKey(patch_name) == true)
		{
			throw new FutileException("You already loaded " + patch_name);
		}

		FPatch patch = new FPatch();
		patch.isLocalPatch = true;
		patch.name = patch_name;
		patch.metadataName = old_metadata_name;
		patch.densityIndependent = density_independent;

		// Registered before Load, so the name stays taken even if loading throws or is still
		// waiting on downloads.
		_patches[patch_name] = patch;

		patch.Load();
	}

	public static void LoadWebPatch(string patch_name, string old_metadata_name, bool density_independent = false)
	{
		Debug.Log ("LOAD WEB PATCH: "+patch_name);
		if (_patches.ContainsKey(patch_name) == true)
		{
			throw new FutileException("You already loaded " + patch_name);
		}

		FPatch patch = new FPatch();
		patch.isLocalPatch = false;
		patch.name = patch_name;
		patch.metadataName = old_metadata_name;
		patch.densityIndependent = density_independent;

		_patches[patch_name] = patch;

		patch.Load();
	}
}
