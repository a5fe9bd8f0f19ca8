/*
 * On the first load, adds the language XML asset to LocService if one is assigned.
 */
using UnityEngine;

public class PackageLang : PackageEntity
{
	public TextAsset langAsset;
	
	public override bool LoadPackageToScene()
	{
		if (! base.LoadPackageToScene())
			return false;
		
		if (langAsset != null)
			LocService.instance.AddXmlAsset( langAsset );
		return true;
	}
}
