/*
 * Holds the data for one kind of enemy: its model and collider geometry, ice-rock offsets, arrays
 * of tuning templates for each enemy kind, and wave data. GetTemplate turns an enemy id into the
 * first entry of the matching template array. GetScriptClass turns the stored id into the
 * behaviour class to use. The static PrefabForEnemy finds the prefab for an id by using the id's
 * integer value as an index into EnemesManager.instance.enemes, so each id's slot in that array
 * must equal its enum value.
 */
using UnityEngine;
using System;

public class EnemyPrefab : MonoBehaviour
{
	[System.Serializable]
	public class GeometryDescribe 
	{
		[System.Serializable]
		public class ColliderDescr
		{
			public TouchEntityCollider prefab;
			public Vector3 offset = Vector3.zero;
			public float size = 100.0f;
			/// <summary>
			/// The constructor lets a template set a collider default in code; RiderTemplate uses
			/// it with offset (0,170,100) and size 100. The arguments replace the field
			/// initializers, and prefab starts null.
			/// </summary>
			public ColliderDescr(Vector3 initOffset, float initSize)
			{
				prefab = null;
				offset = initOffset;
				size = initSize;
			}
		}

		public GameObject enemyModel;
		public ColliderDescr collider;
		public GameObject deathFx;
		public GameObject boneFxAnim;
	}

	[System.Serializable]
	public class MagicData
	{
		public Vector3 iceRockScale = new Vector3(1.0f, 1.0f, 1.0f);
		public Vector3 iceRockOffset = new Vector3(0.0f, 0.0f, 0.0f);
	}

	[System.Serializable]
	public class TemplateDescribe
	{
		public EnemyTemplateParam.BatTemplate[]				batTemplate;
		public EnemyTemplateParam.PigTemplate[]				pigTemplate;
		public EnemyTemplateParam.NecrophageTemplate[]		necrophageTemplate;
		public EnemyTemplateParam.ButterflyTemplate[]		butterflyTemplate;
		public EnemyTemplateParam.SkullTemplate[]			skullTemplate;
		public EnemyTemplateParam.CyclopTemplate[]			cyclopTemplate;
		public EnemyTemplateParam.NesferatuTemplate[]		nesferatuTemplate;
		public EnemyTemplateParam.PinheadTemplate[]			pinheadTemplate;
		public EnemyTemplateParam.WitchTemplate[]			witchTemplate;
		public EnemyTemplateParam.GrendelTemplate[]			grendelTemplate;
		public EnemyTemplateParam.RiderTemplate[]			riderTemplate;
		public EnemyTemplateParam.PortalTemplate[]			portalTemplate;
		public EnemyTemplateParam.RunnerTemplate[]			runnerTemplate;
	}

	/// <summary>
	/// GetTemplate() and GetScriptClass read this id; left as undefined it reaches the default
	/// branches, giving a warning and null from GetTemplate and typeof(BaseEnemy) from
	/// GetScriptClass.
	/// </summary>
	public BaseEnemy.eEnemyID enemyId = BaseEnemy.eEnemyID.undefined;
	public GeometryDescribe		geometry;
	public MagicData			magicData;
	public TemplateDescribe		templates;
	public WaveGenerator.WaveData wavedata;

	/// <summary>
	/// The parameter hides the enemyId field, so this overload uses only the value passed in. Only
	/// index 0 of each array is read: an empty array throws IndexOutOfRangeException and a null one
	/// throws NullReferenceException.
	/// </summary>
	public EnemyTemplateParam.BaseTemplate GetTemplate(BaseEnemy.eEnemyID enemyId)
	{
		EnemyTemplateParam.BaseTemplate tpl = null;
		switch (enemyId)
		{
		case BaseEnemy.eEnemyID.bat:			tpl = templates.batTemplate[0]; break;
		case BaseEnemy.eEnemyID.pig:			tpl = templates.pigTemplate[0]; break;
		case BaseEnemy.eEnemyID.necrophage:		tpl = templates.necrophageTemplate[0]; break;
		case BaseEnemy.eEnemyID.butterfly:		tpl = templates.butterflyTemplate[0]; break;
		case BaseEnemy.eEnemyID.skull:			tpl = templates.skullTemplate[0]; break;
		case BaseEnemy.eEnemyID.cyclop:			tpl = templates.cyclopTemplate[0]; break;
		case BaseEnemy.eEnemyID.nesferatu:		tpl = templates.nesferatuTemplate[0]; break;
		case BaseEnemy.eEnemyID.pinhead:		tpl = templates.pinheadTemplate[0]; break;
		case BaseEnemy.eEnemyID.witch:			tpl = templates.witchTemplate[0]; break;
		case BaseEnemy.eEnemyID.grendel:		tpl = templates.grendelTemplate[0]; break;
		case BaseEnemy.eEnemyID.rider:			tpl = templates.riderTemplate[0]; break;
		case BaseEnemy.eEnemyID.portal:			tpl = templates.portalTemplate[0]; break;
		case BaseEnemy.eEnemyID.runner:			tpl = templates.runnerTemplate[0]; break;
		// These two ids have no arrays of their own and reuse the necrophage and pig templates.
		case BaseEnemy.eEnemyID.necrofather:	tpl = templates.necrophageTemplate[0]; break;
		case BaseEnemy.eEnemyID.pigking:		tpl = templates.pigTemplate[0]; break;

		default:
			// The message starts with Time.time so it can be matched to the moment of the lookup;
			// null is then returned.
			Debug.LogWarning(Time.time + ": Warning! GetTemplate (" + enemyId + ") with unknown enemyId.");
			break;
		}
		return tpl;
	}

	public EnemyTemplateParam.BaseTemplate GetTemplate()
	{
		return this.GetTemplate(enemyId);
	}

	public System.Type GetScriptClass()
	{
		// Ids not listed below, such as undefined, keep this base type.
		System.Type type = typeof(BaseEnemy);
		switch (enemyId)
		{
		case BaseEnemy.eEnemyID.bat:			type = typeof(BatEnemy); break;
		case BaseEnemy.eEnemyID.butterfly:		type = typeof(ButterflyEnemy); break;
		case BaseEnemy.eEnemyID.cyclop:			type = typeof(CyclopEnemy); break;
		case BaseEnemy.eEnemyID.grendel:		type = typeof(GrendelEnemy); break;
		case BaseEnemy.eEnemyID.necrophage:		type = typeof(NecrophageEnemy); break;
		case BaseEnemy.eEnemyID.nesferatu:		type = typeof(NesferatuEnemy); break;
		case BaseEnemy.eEnemyID.pig:			type = typeof(PigEnemy); break;
		case BaseEnemy.eEnemyID.pinhead:		type = typeof(PinheadEnemy); break;
		case BaseEnemy.eEnemyID.portal:			type = typeof(PortalEnemy); break;
		case BaseEnemy.eEnemyID.rider:			type = typeof(RiderEnemy); break;
		case BaseEnemy.eEnemyID.runner:			type = typeof(RunnerEnemy); break;
		case BaseEnemy.eEnemyID.skull:			type = typeof(SkullEnemy); break;
		case BaseEnemy.eEnemyID.witch:			type = typeof(WitchEnemy); break;
		// Matches GetTemplate, where these ids share the necrophage and pig entries.
		case BaseEnemy.eEnemyID.necrofather:	type = typeof(NecrophageEnemy); break;
		case BaseEnemy.eEnemyID.pigking:		type = typeof(PigEnemy); break;
		}
		return type;
	}

	/// <summary>
	/// Returns null for a negative id, a missing manager or array, or an id at or past the array
	/// length; a slot inside the range is returned as stored, even if it is null.
	/// </summary>
	public static EnemyPrefab PrefabForEnemy(BaseEnemy.eEnemyID enemyId)
	{
		int nId = (int)enemyId;
		if (nId < 0)
			return null;
		if (EnemesManager.instance == null || EnemesManager.instance.enemes == null)
			return null;
		if (nId >= EnemesManager.instance.enemes.Length)
			return null;
		return EnemesManager.instance.enemes[nId];
	}
}
