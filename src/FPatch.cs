/*
 * Applies a named set of atlas elements and metadata over the ones currently registered with
 * Futile's atlas manager and MetaContainer. Process swaps each element in and records what it
 * displaced, so Unload can restore it. The content comes from Resources for a local patch or from
 * downloaded files for a web patch.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPatch
{
	public string name;
	public string metadataName;

	public bool isLocalPatch = false;

	public bool densityIndependent;

	/// <summary>
	/// The metadata and elements this patch displaced, kept so that Unload can put them back; empty
	/// while nothing is applied.
	/// </summary>
	public string oldMetadata = string.Empty;
	public List<FAtlasElement> oldElements = new List<FAtlasElement>();

	public bool isWebPatch
	{
		get { return !isLocalPatch; }
	}

	public string atlasPath
	{
		get { return this.path + "/atlas"; }
	}

	public string metadataPath
	{
		get { return this.path + "/metadata"; }
	}

	/// <summary>
	/// "Patches/&lt;name&gt;" when the patch is density independent, otherwise that folder followed
	/// by "/" and the current Futile resource suffix.
	/// </summary>
	public string path
	{
		get
		{ 
			if (densityIndependent == true)
			{
				return "Patches/" + name;
			}

			return "Patches/" + name + "/" + Futile.resourceSuffix; 
		} 
	}

	public void Load()
	{
		Debug.Log ("LOAD PATCH");
		// Undoes any earlier application first, so calling Load twice does not stack replacements.
		Unload ();
		if (isWebPatch == true)
		{
			LoadFromWeb();
			return;
		}
		LoadFromFile();
	}


	public void Unload()
	{
		// A local patch's atlas from the last Load goes first; then the elements it replaced come back.
		Futile.atlasManager.ActuallyUnloadAtlasOrImage(atlasPath);
		foreach (FAtlasElement old_element in oldElements)
		{
			Futile.atlasManager.ReplaceElement(old_element);
		}
		oldElements.Clear();

		if (oldMetadata != string.Empty)
		{
			MetaContainer.ReplaceMetadata(metadataName, oldMetadata);
			oldMetadata = string.Empty;
		}
	}

	public void LoadFromWeb()
	{
		string full_url = name + "/" + Futile.resourceSuffix + "/";
        // Every character other than a letter, digit or hyphen becomes an underscore; for example,
        // name "winter" with suffix "hd" gives "winter_hd_".
        string file_prefix = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9-]").Replace(full_url, "_");

		Debug.Log ("URL IS "+full_url);
		// If all three files are already stored, the patch loads now; otherwise each file is
		// requested, and every completion retries the helper, which loads only when all three are
		// present.
		if (LoadFromWebHelper(file_prefix) == false)
		{
			PlaygroundSDK.DownloadTextFromNetwork(full_url + "atlas.txt", file_prefix + "atlas.txt", delegate(bool downloaded) {
                if (downloaded == true)
                {
				    LoadFromWebHelper(file_prefix);
                }
			});
			
			PlaygroundSDK.DownloadTextFromNetwork(full_url + "metadata.txt", file_prefix + "metadata.txt", delegate(bool downloaded) {
                if (downloaded == true)
                {
				    LoadFromWebHelper(file_prefix);
                }
			});
			
			PlaygroundSDK.DownloadTextureFromNetwork(full_url + "atlas.png", file_prefix + "atlas.png", delegate(bool downloaded) {
				if (downloaded == true)
				{
				    LoadFromWebHelper(file_prefix);
				}
			});
		}
	}
	
 	private bool LoadFromWebHelper(string localPrefix)
 	{
		Debug.Log ("LOAD FROM WEB HELPER "+localPrefix);
 		
		if (	PlaygroundSDK.DownloadedFileExists(localPrefix + "atlas.txt") && 
				PlaygroundSDK.DownloadedFileExists(localPrefix + "atlas.png") && 
				PlaygroundSDK.DownloadedFileExists(localPrefix + "metadata.txt"))
   		{
 			string atlas_data = PlaygroundSDK.LoadDownloadedText(localPrefix + "atlas.txt");
 			Texture atlas_texture = PlaygroundSDK.LoadDownloadedTexture(localPrefix + "atlas.png");
 			
 			FAtlas atlas = Futile.atlasManager.CreateAtlasFromRaw(localPrefix, atlas_data, atlas_texture);
 			Process(atlas, PlaygroundSDK.LoadDownloadedText(localPrefix + "metadata.txt"));
			
			return true;
        }
		
		return false;
 	}

	public bool hasAtlasForPlatform
	{
		get
		{
			// Resources.Load returns null when no texture exists at the path, which marks the
			// patch as unsupported for the current suffix.
			Texture texture = Resources.Load(atlasPath, typeof(Texture)) as Texture;
			return texture != null;
		}
	}


	public void LoadFromFile()
	{
		if (hasAtlasForPlatform == false)
		{
			Debug.Log("PATCH " + this.name + " IS NOT SUPPORTED ON " + Futile.resourceSuffix);
			return;
		}

		FAtlas atlas = Futile.atlasManager.CreateAtlas(atlasPath, true);

		Process(atlas, MetaContainer.LoadMetadataFromFile(metadataPath));
	}


	private void Process (FAtlas atlas, string metadata)
	{
		FAtlasManager manager = Futile.atlasManager;

 		if (atlas != null)
 		{
			int n = atlas.elements.Count;
			for (int i = 0; i < n; i++)
			{
				FAtlasElement element = atlas.elements[i];
				element.atlas = atlas;
				element.atlasIndex = atlas.index;
				
				// Each element is tagged with the new atlas before it goes in, and whatever the
				// manager hands back is kept for Unload.
				FAtlasElement old_element = manager.ReplaceElement(element);
				
				oldElements.Add(old_element);
			}
			
			manager.AddAtlas(atlas, false);
 		}
		
		// Without metadata, oldMetadata stays empty and Unload leaves the metadata alone.
		if (metadata != null)
		{
			oldMetadata = MetaContainer.ReplaceMetadata(metadataName, metadata);
		}
 	}
}
