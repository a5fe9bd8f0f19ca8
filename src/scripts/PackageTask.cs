/*
 * Registers this task package with TaskTable once, loading its language package first even on
 * repeat calls, and finds presets by rank.
 */
using UnityEngine;

public class PackageTask : PackageEntity
{
	public string        packageId   = null;
	public PackageLang   langPackage = null;
	public PredefinedTaskSet[]  presets = null;
	
	public override bool LoadPackageToScene()
	{
		if (langPackage != null)
		{
			langPackage.LoadPackageToScene();
		}
		if (! base.LoadPackageToScene())
			return false;
		
		TaskTable.instance.AddPackage( this );
		return true;
	}
	
	public PredefinedTaskSet FindPredefSetByRank( int rank )
	{
		if (presets == null)
		{
			return null;
		}
		else
		{
			// Returns the first preset whose rankRequired equals rank, or null if none matches.
			foreach (PredefinedTaskSet ps in presets)
			{
				if (ps.rankRequired == rank)
				{
					return ps;
				}
			}
			return null;
		}
	}
}
