/*
 * Loads a package once at Start. Later LoadPackageToScene calls return false, so overrides can
 * skip their own work.
 */
using UnityEngine;

public class PackageEntity : MonoBehaviour
{
	private bool isLoaded;
	
	public virtual bool LoadPackageToScene()
	{
		if (isLoaded)
			return false;
		isLoaded = true;
		return true;
	}
	
	private void Start()
	{
		isLoaded = false;
		LoadPackageToScene();
	}
}
