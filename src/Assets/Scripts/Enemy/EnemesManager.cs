/*
 * Keeps every registered enemy in a singly linked list threaded through each BaseEnemy's next
 * field, with rootEnemy as head, and drives their per-frame updates from Unity's Update and
 * LateUpdate. Enemies join with RegistryEnemy and leave with UnregistryEnemy. Spawn methods create
 * instances through BaseEnemy.CreateEnemyInst, then SetupEnemy applies special parameters,
 * position and EnemyInit in that order. Query methods walk the same list to count, find or test
 * enemies by type, code, state or life. The static instance set in Awake is how the static
 * EnemyPower reaches the enemes array, so Awake must run before it is used.
 */
using UnityEngine;



//----------------------------
public class EnemesManager : MonoBehaviour 
{
	/// <summary>
	/// Indexed by an enemy id cast to int in GetGeometryDescribe and EnemyPower, so slot order must
	/// follow the eEnemyID values.
	/// </summary>
	public EnemyPrefab[] enemes;
	public CommonParams common;
	public FatalityMarkerParams fatalMarker;

	/// <summary>
	/// Head of the list; RegistryEnemy pushes at the head, so every walk visits enemies from newest
	/// to oldest.
	/// </summary>
	private BaseEnemy rootEnemy;
	
	public int defEnemyLayer = 8;
	public int defTransparentLayer = 9;
	
	/// <summary>
	/// Bit set of exclusion flags currently handed out by ReserveExcludeEnumerationMask.
	/// </summary>
	private int excludeEnumerationMask = 0;
	
	private int lastEnemyCode = 0;
	
	
	private static EnemesManager _instance;
	
	//---------------------
	[System.Serializable]
	public class CommonParams
	{
		public Color nearCol = Color.white;
		public Color farCol = new Color(0.8f, 0, 0, 1.0f);
		
		public float maxColDist = 1500;
		public float minColDist = 200;

	}
	
	[System.Serializable]
	public class FatalityMarkerParams
	{
		public Mesh mesh;
		public Material material;
		public Camera camera;
		public GameObject markerRender;
		
		public Vector2 markerSize = new Vector2(96, 96);
		
		public float showTimeout = 2;
		public float hitTimeout = 1;
		public float camMoveTimeout = 0.5f;
		public float timeScale = 0.1f;
		
		public float fatalChance = 10;
		
		public float zoom = 0.3f;
		
		public float sqrDelta = 1000;
		
		public float camOutTime = 0.3f;
		
	}
	
	//-------------------------
	public int CurExcludeMask
	{
		get
		{
		return excludeEnumerationMask;
		}
	}

	//----------------------
	public int NextEnemyCode
	{
		get
		{
			// Incremented before the wrap check, so codes run 1 to 32000 and then 0, 1, 2 again;
			// once wrapped, two enemies may share a code and GetEnemy returns the newer one.
			lastEnemyCode ++;
			
			if(lastEnemyCode > 32000)
				lastEnemyCode = 0;
			
			return lastEnemyCode;
		}
	}
	
	//----------------------------------
	//for enemy wanna know its animation
	public EnemyPrefab.GeometryDescribe GetGeometryDescribe(int enemyId)
	{
		// Only an empty slot gives null; an id outside the array bounds throws instead.
		if(enemes[enemyId] == null)
			return null;
		return enemes[enemyId].geometry;
	}
	
	//-----------------------
	public static EnemesManager instance
	{
		get
		{
			return _instance;
		}
		
		set
		{
			_instance = value;
		}
	}
	
	public BaseEnemy enemyRoot
	{
		get
		{
			return rootEnemy;
		}
	}
	
	
	//---------------------
	private void Update()
	{

		// Two passes: every unpaused enemy moves first, then every unpaused enemy acts, so each
		// action sees all movement done this frame.
		BaseEnemy cEnemy = rootEnemy;
		
		while(cEnemy != null)
		{
			if(!cEnemy.isPaused)
			{
				cEnemy.UpdMoving();
			}
			
			cEnemy = cEnemy.next;
		}
		
		
		cEnemy = rootEnemy;
		while(cEnemy != null)
		{
			if(!cEnemy.isPaused)
			{
				cEnemy.UpdAction();
			}
			
			cEnemy = cEnemy.next;
		}
	}
	
	//---------------------------
	void LateUpdate()
	{
		BaseEnemy cEnemy = rootEnemy;
		
		while(cEnemy != null)
		{
			// Unlike Update, this pass also runs for paused enemies.
			cEnemy.UpdLate();
			cEnemy = cEnemy.next;
		}
	}
	
	//----------------
	private void Awake()
	{
		_instance = this;
		excludeEnumerationMask = 0;
		
		lastEnemyCode = 0;
	}
	
	//-----------------------------
	public void RegistryEnemy(BaseEnemy enemy)
	{
		// Constant-time push at the head; an enemy must be registered only once, because pushing
		// it again rewrites its next link.
		enemy.next = rootEnemy;
		
		rootEnemy = enemy;
	}
	
	
	//-----------------------------
	public void UnregistryEnemy(BaseEnemy enemy)
	{
		// parentEnemy trails one node behind so the match can be spliced out; an enemy not in the
		// list leaves it unchanged.
		BaseEnemy parentEnemy = null;
		BaseEnemy curEnemy = rootEnemy;
		while(curEnemy != null)
		{
			if(curEnemy == enemy)
				break;
			
			parentEnemy = curEnemy;
			
			curEnemy = curEnemy.next;
		}
		
		if(curEnemy != null)
		{
			if(parentEnemy != null)
				parentEnemy.next = curEnemy.next;
			else
				rootEnemy = curEnemy.next;
		}
	}
	
	//-------------------------------------------------
	public int GetEnemesQuantity(BaseEnemy.eEnemyID enemyType)
	{
		int res = 0;

		BaseEnemy cEnemy = rootEnemy;
		while(cEnemy != null)
		{
			if(cEnemy.DescriberIndex == (int)enemyType)
			{

				res ++;
			}
			
			cEnemy = cEnemy.next;
		}
		
		return res;
	}
	
	
	//----------------------
	public int GetLiveEnemesQuantity(BaseEnemy.eEnemyID enemyType)
	{
		int res = 0;
		
		BaseEnemy cEnemy = rootEnemy;
		while(cEnemy != null)
		{
			if(cEnemy.DescriberIndex == (int)enemyType && cEnemy.IsAlive())
			{
				res ++;
			}
			
			cEnemy = cEnemy.next;
		}
		
		return res;
	}
	
	//---------------------------------------------------------
	public bool IsHaveLiveEnemy(BaseEnemy.eEnemyID enemyType)
	{
		BaseEnemy cEnemy = rootEnemy;
		while(cEnemy != null)
		{
			// undefined acts as a wildcard that matches every type.
			if(enemyType == BaseEnemy.eEnemyID.undefined || cEnemy.DescriberIndex == (int)enemyType)
				if(cEnemy.IsAlive())
				{
					return true;
				}
			
			cEnemy = cEnemy.next;
		}
		
		return false;
	}


	//----------------------------
	public int GetEnemesQuantity()
	{
		int res = 0;

		BaseEnemy cEnemy = rootEnemy;
		while(cEnemy != null)
		{
			// Counts enemies of all types by hit points above zero rather than by IsAlive.
			if(cEnemy.hits.Hp > 0)
			{
				res ++;
			}
			
			cEnemy = cEnemy.next;
		}
		
		return res;
	}



	//-----------------------------
	public void ReleaseAllEnemes()
	{
		while(rootEnemy != null)
		{
			// Destroy takes effect at the end of the frame, so rootEnemy.next is still readable
			// right after the call; enemies leave the list here without UnregistryEnemy.
			Destroy(rootEnemy.gameObject);
			rootEnemy = rootEnemy.next;
		}
		
		if(fatalMarker.markerRender != null)
			fatalMarker.markerRender.SetActiveRecursively(false);

	}

	//-----------------------
	public void InitEnemy(BaseEnemy e)
	{
		// Every enemy is initialised facing -Vector3.right.
		if(e != null)
		e.EnemyInit(-Vector3.right);
	}
	//-------------------------------------------------------------
	public int SpawnMonster(BaseEnemy.eEnemyID enemyId, Vector3 spawnPos, int spawnDetail)
	{
		// The last argument is false here and true in the overload that takes special parameters.
		BaseEnemy spawnedEnemy = BaseEnemy.CreateEnemyInst(1, 0, (int)enemyId, false);
		
		if(spawnedEnemy != null)
		{
			SetupEnemy(spawnedEnemy, spawnPos, null);
	
			switch(enemyId)
			{
			case BaseEnemy.eEnemyID.butterfly:
				spawnedEnemy.ChangeState(BaseEnemy.EnemyState.born);
				// spawnDetail matters only for butterflies: 1 replaces the born animation with
				// "born2" after the state change.
				if(spawnDetail == 1)
				{
					spawnedEnemy.ModelAnim.Play("born2");
				}
				break;
			}
		}
		
		// -1 means creation failed; any other value is the code that GetEnemy and IsAliveEnemy
		// look up.
		return spawnedEnemy == null ? -1 : spawnedEnemy.enemyCode;
	}
	//-----------------------------------------------------------------------------------------------------------
	public int SpawnMonster(BaseEnemy.eEnemyID enemyId, Vector3 spawnPos, BaseEnemy.SpecialParam[] specParams)
	{
		BaseEnemy spawnedEnemy = BaseEnemy.CreateEnemyInst(1, 0, (int)enemyId, true);
		
		if(spawnedEnemy != null)
		{
			SetupEnemy(spawnedEnemy, spawnPos, specParams);
		}
		
		return spawnedEnemy == null ? -1 : spawnedEnemy.enemyCode;
		
	}
	
	//--------------------------------
	//to reduce excrscive code-duplication
	public void SetupEnemy(BaseEnemy e, Vector3 spawnPos, BaseEnemy.SpecialParam[] specParams)
	{
		// Special parameters are applied before position and EnemyInit, so initialisation already
		// sees them.
		if(specParams != null && specParams.Length > 0)
		{
			foreach(BaseEnemy.SpecialParam param in specParams)
			{
				e.SetSpecialParam(param.paramId, param.paramValue);
			}
		}
		
		e.transform.position = spawnPos;
		
		InitEnemy(e);
	}


	//-------------------------------------------------------------------------------
	public BaseEnemy FindEnemyById(BaseEnemy.eEnemyID enemyId, BaseEnemy findFromEnemy)
	{
		// Passing the previous result resumes the search after it, and null starts at the head, so
		// repeated calls step through every enemy of one id.
		BaseEnemy retEnemy = findFromEnemy != null ? findFromEnemy.next : rootEnemy;

		while(retEnemy != null)
		{
			if(retEnemy.EnemyId == enemyId)
				return retEnemy;
			retEnemy = retEnemy.next;
		}
		
		return null;
	}
	
	//---------------------------------------------------
	public void SpawnMonsterGroup(BaseEnemy.eEnemyID enemyId, Vector3 cPos, int quantity)
	{

		AnimationClip[] trackList = null;


		switch(enemyId)
		{
		case (BaseEnemy.eEnemyID.butterfly):
			trackList = ((EnemyTemplateParam.ButterflyTemplate) EnemyTemplateParam.GetTemplate(enemyId)).explodeTracks;
			break;
		}
		
		// Clamped so each spawned enemy can take its own track: 5 requested with 3 tracks gives 3.
		// Types without a track list get 0 and spawn nothing.
		quantity = trackList == null ? 0 : Mathf.Min(quantity, trackList.Length);

		if(quantity > 0)
		{
			RandomList.Randomize(0, trackList.Length, quantity);

			// The loop reads RandomList.size and RandomList.list as this Randomize call left them,
			// and each entry indexes trackList.
			for(int rInd = 0; rInd < RandomList.size; rInd ++)
			{
				int trackId = RandomList.list[rInd];
				BaseEnemy spawnedEnemy = BaseEnemy.CreateEnemyInst(1, 0, (int)enemyId, false);
				
				if(spawnedEnemy != null)
				{
					SetupEnemy(spawnedEnemy, cPos, null);

					// The enemy enters the coming state, starts the chosen explode track and is
					// marked to wait for that track to stop.
					spawnedEnemy.ChangeState(BaseEnemy.EnemyState.coming);
					
					spawnedEnemy.movement.ChangeTrackClip(trackList[trackId]);
					spawnedEnemy.movement.StartTrack(null);
					spawnedEnemy.stateConditions.waitTrackStop = true;
				}
			}
		}
	}
	
	//-------------------------------
	public int ReserveExcludeEnumerationMask()
	{
		// Finds the lowest clear bit: with a mask of 0b101 the flag goes from 1 to 2, 2 is
		// returned and the mask becomes 0b111.
		int unionFlag = 1;
		
		while((unionFlag & excludeEnumerationMask) != 0)
			unionFlag *= 2;

		excludeEnumerationMask |= unionFlag;
		
		BaseEnemy curEnemy = rootEnemy;
		while(curEnemy != null)
		{
			// Only enemies already in the list get the flag; enemies registered later do not.
			curEnemy.excludeEnumerationFlag |= unionFlag;
			curEnemy = curEnemy.next;
		}
	
		return unionFlag;
	}
	
	//-------------------------------
	public void ClearExcludeEnumerationMask(int mask)
	{
		// Meant for a single flag from ReserveExcludeEnumerationMask; it frees that bit in the
		// mask but leaves the enemies' excludeEnumerationFlag values unchanged.
		if((excludeEnumerationMask & mask) == 0)
			return;
		
		excludeEnumerationMask -= mask;
		
	}
	
	//------------------------------------
	public bool CheckOtherInState(BaseEnemy checkEnemy, BaseEnemy.EnemyState checkState)
	{
		// With a null checkEnemy, -1 lets enemies of any type match. Otherwise only other enemies
		// with the same describer index are tested.
		int describerIndex = -1;
		if(checkEnemy != null)
			describerIndex = checkEnemy.DescriberIndex;
		
		BaseEnemy curEnemy = rootEnemy;
		while(curEnemy != null)
		{
			if(curEnemy == checkEnemy)
			{
				//do nothing
			}
			else
			if(describerIndex != -1 && curEnemy.DescriberIndex != describerIndex)
			{
				//do nothing
			}
			else	
			if(curEnemy.State == checkState)
			{
				return true;
			}
			
			curEnemy = curEnemy.next;
		}
		
		return false;
	}
	
	//---------------------------------------
	public BaseEnemy GetEnemy(int enemyCode)
	{
		BaseEnemy retEnemy = rootEnemy;
		while(retEnemy != null)
		{
			if(retEnemy.enemyCode == enemyCode)
				return retEnemy;
			
			retEnemy = retEnemy.next;
		}
		
		return null;
	}
	
	//------------------------------------------
	public bool IsAliveEnemy(int enemyCode)
	{
		BaseEnemy enm = GetEnemy(enemyCode);
		if(enm == null)
			return false;
		return enm.IsAlive();
	}
	//----------------------------------------------
	public bool IsHaveEnemy(BaseEnemy en)
	{
		BaseEnemy retEnemy = rootEnemy;
		while(retEnemy != null)
		{
			if(retEnemy == en)
				return true;
			
			retEnemy = retEnemy.next;
		}
		
		return false;
	}
	//-----------------------------------------------
	public bool IsHaveOtherEnemy(BaseEnemy.eEnemyID exeptType)
	{
		BaseEnemy retEnemy = rootEnemy;
		while(retEnemy != null)
		{
			// True as soon as any enemy of a different id is in the list, alive or not.
			if(retEnemy.EnemyId != exeptType)
				return true;
			
			retEnemy = retEnemy.next;
		}
		
		return false;
	}
	
	//------------------------------
	public bool IsHaveDeadEnemy()
	{
		BaseEnemy retEnemy = rootEnemy;
		while(retEnemy != null)
		{
			if(!retEnemy.IsAlive())
				return true;
			
			retEnemy = retEnemy.next;
		}
		
		return false;
	}
	//------------------------------------------------------
	public static float EnemyPower(BaseEnemy.eEnemyID enemyId)
	{
		// undefined adds nothing; other ids go through the static instance, so this needs Awake to
		// have run.
		if(enemyId == BaseEnemy.eEnemyID.undefined)
			return 0;
		return instance.enemes[(int)enemyId].wavedata.enemyPower;
	}
	//----------------------------------------
	public float LiveEnemyPower
	{
		get
		{
			// Sums EnemyPower over living enemies only, walking the list from the head.
			float livePower = 0;
			BaseEnemy cEnemy = enemyRoot;
			while(cEnemy != null)
			{
				if(cEnemy.IsAlive())
				{
					livePower +=  EnemyPower(cEnemy.EnemyId);
				}
				cEnemy = cEnemy.next;
			}
			return livePower;
		}
	}
}
