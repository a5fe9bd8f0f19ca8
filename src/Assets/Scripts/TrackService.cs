/*
 * Hands out spawn points for monsters and keeps track of which ones are taken. The service is a
 * MonoBehaviour singleton set up in Awake. It holds two SpawnList pools: earth points built from
 * the child transforms of a spawn model, and fly points built from a comma-separated list of track
 * ids. It also holds a name-to-clip map of animations and an optional condition that steers later
 * random picks. RandomSpawn or NearestSpawn reserves a point and returns its id, and FreeSpawn
 * releases that id in both pools. The pools must be loaded before picks return anything, and
 * ResetSpawns empties both pools and the clip map.
 */
using UnityEngine;
using System.Collections;

public class TrackService : MonoBehaviour {
	[System.Serializable]
	public class SpawnChooseCondition {
		public int[] spawnIndices;
		public bool  ordered;
		public bool  useSpawnZone; // Использовать область для выбора спавнпоинтов
		public Rect  spawnZone;    // Область спавнпоинтов (квадрат Rect, в координатах камеры в % от размера окна)
		public int   spawnMask;    // Маска выбора спавнпоинтов
		/// <summary>
		/// -1 matches no spawn, because GetSpawnIndex never yields a negative index from a name.
		/// </summary>
		public int   bestChoose = -1;

		public SpawnChooseCondition() {
			this.spawnIndices = null;
			this.ordered   = false;
			this.bestChoose= -1;
			this.useSpawnZone = false;
			this.spawnMask = 0;
		}

		/// <summary>
		/// Only the index list and the zone switch count here; spawnMask, ordered and bestChoose
		/// are ignored.
		/// </summary>
		public bool IsEmpty() {
			if( spawnIndices != null && spawnIndices.Length > 0 )
				return false;
			if( useSpawnZone == true )
				return false;
			return true;
		}
	}

	// Наборы спавнпоинтов, разделяются по типам спавна, могут пересекаться
	private class SpawnList {
		/// <summary>
		/// One spawn point: it has a bone transform for earth points, or only a track id for fly
		/// points.
		/// </summary>
		public  class SpawnDescribe {
			public Transform bone;     // Костяная фигура - спавнпоинт
			public string    trackId;  // Идентификатор пути
			public bool      isBusy;   // Спавн занят
			public int       flags;    // Флаги фигурки
			/// <summary>
			/// A scratch link used only inside RandomSpawn to chain candidates; between calls it
			/// can hold stale values.
			/// </summary>
			public SpawnDescribe enumerateNext; // Указатель на следующий элемент цикла

			public string SpawnId {
				// This id is also the key in bonesHT, which is how FreeSpawn and GetSpawnPos find
				// the entry again.
				get { return (bone != null ? bone.name : trackId); }
			}
			public Vector3 SpawnPos {
				// Position relative to the bone's parent; fly entries report the origin.
				get { return (bone != null ? bone.localPosition : Vector3.zero); }
			}
		}
		/// <summary>
		/// Maps spawn id to SpawnDescribe; when it is null, every query gives 0, null or
		/// Vector3.zero.
		/// </summary>
		private Hashtable bonesHT = null;
		/// <summary>
		/// Number of entries marked busy, lowered only when FreeSpawn actually clears a flag; lets
		/// pickers stop early when nothing is free.
		/// </summary>
		private int busyCount;

		// **** Кол-во спавнпоинтов
		public int SpawnQuantity {
			get { return (bonesHT == null ? 0 : bonesHT.Count); }
		}

		/// <summary>
		/// Bits OR-ed into SpawnDescribe.flags, one bit for each letter in the bone name.
		/// </summary>
		public enum eSpawnFlags {
			allow_range = 0x0001,
			allow_big   = 0x0002, // Босс тоже тип big
			allow_common= 0x0004,
			allow_super = 0x0008,
			allow_near  = 0x0010,
			allow_witch = 0x0020,
			allow_grendel=0x0040,
			allow_portal= 0x0080,
		}
		/// <summary>
		/// An entry that matches any requested bit is counted, so a point flagged for several types
		/// counts toward each of them.
		/// </summary>
		public int GetSpawnQuantity(eSpawnFlags flags) {
			int num = 0;
			if( bonesHT == null ) {
				return num;
			}
			foreach( SpawnDescribe sDescr in bonesHT.Values ) {
				if( (sDescr.flags & (int)flags) != 0 ) {
					++num;
				}
			}
			return num;
		}

		// **** Установить данные (при смене костяной фигуры)
		public void SetSpawnData(Transform newRoot, char spawnPrefix, int minSpawnIndex, int maxSpawnIndex) {
			busyCount = 0;
			if( newRoot == null ) {
				bonesHT = null;
				return;
			}
			if( bonesHT == null ) {
				bonesHT = new Hashtable( newRoot.childCount );
			}
			foreach( Transform tr in newRoot ) {
				string sName = tr.name;
				if( sName[0] != spawnPrefix )
					continue;
				// Example: the name e_012rb gives index 12 from the digits at positions 2 to 4,
				// and flags from "rb".
				int sIndex = TrackService.GetSpawnIndex(sName);
				if( sIndex < 0 )
					continue;
				if( (minSpawnIndex >= 0) && (sIndex < minSpawnIndex) )
					continue;
				if( (maxSpawnIndex >= 0) && (sIndex > maxSpawnIndex) )
					continue;
				SpawnDescribe newSpawn = new SpawnDescribe();
				newSpawn.bone    = tr;
				newSpawn.trackId = null;
				newSpawn.isBusy  = false;
				newSpawn.flags   = 0;
				// Парсим имя, чтобы взять флаги спавнпоинта
				string sFlags = sName.Substring(5);
				if( sFlags != null && sFlags.Length > 0 ) {
					int ix;
					for( ix = 0; ix < sFlags.Length; ix++ ) {
						char ichr = sFlags[ix];
						switch( ichr ) {
						case 'r':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_range;
							break;
						case 'b':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_big;
							break;
						case 'c':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_common;
							break;
						case 's':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_super;
							break;
						case 'n':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_near;
							break;
						case 'w':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_witch;
							break;
						case 'k':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_grendel;
							break;
						case 'p':
							newSpawn.flags |= (int)SpawnList.eSpawnFlags.allow_portal;
							break;
						default:
							// Unknown letters are logged with the game time and add no bit.
							Debug.LogWarning( Time.time + ": Warning! Unknown spawn flag " + sFlags[ix] + "." );
							break;
						}
					}
				}
				// Hashtable.Add throws if this name is already a key in the table.
				bonesHT.Add(tr.name, newSpawn );
			}
		}

		// **** Ландшафт - включить новый набор треков
		public void SetTrackList(string[] trackList) {
			// Always builds a fresh table; a null or empty list leaves the pool empty.
			busyCount = 0;
			if( trackList == null || trackList.Length == 0 ) {
				bonesHT = null;
				return;
			}
			bonesHT = new Hashtable( trackList.Length );
			foreach( string str in trackList ) {
				SpawnDescribe newSpawn = new SpawnDescribe();
				newSpawn.bone    = null;
				newSpawn.trackId = str;
				newSpawn.isBusy  = false;
				// Fly entries keep flags at 0, so only a pick with flagMask 0 can select them; a
				// repeated id makes Add throw.
				bonesHT.Add(str, newSpawn );
			}
		}

		// **** Найти ближайший к позиции спавнпоинт (проверка флагов) (бесполезный вар.)
		public string NearestSpawn(int flagMask, Vector3 pos) {
			if( bonesHT == null ) {
				return null;
			}
			int totalObjects = bonesHT.Count;
			int freeObjects = totalObjects - busyCount;
			if( freeObjects <= 0 ) {
				return null;
			}
			SpawnDescribe sMin = null;
			float dtMin = 0.0f;
			foreach( SpawnDescribe sDescr in bonesHT.Values ) {
				if( sDescr.isBusy ) {
					continue;
				}
				if( (sDescr.flags & flagMask) == 0 ) {
					continue;
				}
				if( sDescr.bone == null ) {
					continue;
				}
				float dist = (sDescr.bone.localPosition - pos).sqrMagnitude;
				if( sMin == null || dist < dtMin ) {
					sMin = sDescr;
					dtMin = dist;
				}
			}
			if( sMin != null ) {
				sMin.isBusy = true;
				++busyCount;
				return sMin.SpawnId;
			}
			return null;
		}

		// **** Случайный выбор спавнпоинта (проверка флагов)
		public string RandomSpawn(int flagMask, SpawnChooseCondition spawnCondition) {
			if( bonesHT == null ) {
				return null;
			}
			int totalObjects = bonesHT.Count;
			int freeObjects = totalObjects - busyCount;
			if( freeObjects <= 0 ) {
				return null;
			}
			if( spawnCondition != null ) {
				if( spawnCondition.spawnIndices != null && spawnCondition.spawnIndices.Length > 0 )
					flagMask = 0; // Маска по флагам отключается, если задан список спавнпоинтов
			}
			int allowNum = 0;
			SpawnDescribe sLastAllow = null;
			foreach( SpawnDescribe sDescr in bonesHT.Values ) {
				if( sDescr.isBusy ) {
					continue;
				}
				if( flagMask != 0 ) {
					if( (sDescr.flags & flagMask) == 0 ) {
						continue;
					}
				}
				if( spawnCondition != null ) {
					if( spawnCondition.spawnIndices != null && spawnCondition.spawnIndices.Length > 0 ) {
						// The candidate's index comes from its id, and list membership is checked
						// with spawnMask through GameUtils.
						int iSpawn = TrackService.GetSpawnIndex( sDescr.SpawnId );
						if( GameUtils.IsMaskedListContainIndex( spawnCondition.spawnIndices, spawnCondition.spawnMask, iSpawn ) == false )
							continue;
						if( spawnCondition.ordered ) {
							// Список задан и в заданном порядке, пропускаю точки, идущие ранее
							if( spawnCondition.bestChoose == iSpawn ) {
								sDescr.enumerateNext = null;
								sLastAllow = sDescr;
								allowNum = 1;
								break;
							}
							else if( sLastAllow != null ) {
								int prevIndex = TrackService.GetSpawnIndex( sLastAllow.SpawnId );
								bool fwd = GameUtils.IsForward( spawnCondition.spawnIndices, iSpawn, prevIndex, spawnCondition.spawnMask );
								// A true result from GameUtils.IsForward throws away the chain so
								// far, and this candidate starts a new one at the push below. The
								// outcome depends on Hashtable enumeration order.
								if( fwd == true ) {
									sLastAllow = null;
									allowNum = 0;
								}
								else {
									continue;
								}
							}
						}
					}
					else { // spawnIndicex == null or length == 0
						if( spawnCondition.useSpawnZone == true ) {
							Vector3 spPos = sDescr.SpawnPos;
							// The spawn position goes through the default camera to viewport
							// coordinates, where 0 and 1 are the view edges; Rect.Contains tests
							// only x and y.
							Vector3 vpPos = ExorcCamera.instance.refDefaultCamera.WorldToViewportPoint(spPos);
							if( spawnCondition.spawnZone.Contains(vpPos) == false )
								continue;
						}
					}
				}
				// Push onto the head of the chain.
				sDescr.enumerateNext = sLastAllow;
				sLastAllow = sDescr;
				++allowNum;
			}
			if( allowNum > 0 ) {
				// Example: candidates A, B, C enumerated in that order form the chain C→B→A.
				// Random.Range(0,3) returns 0 to 2, and a result of 1 stops on B.
				int numIndex = Random.Range(0, allowNum);
				while( numIndex-- > 0 ) {
					sLastAllow = sLastAllow.enumerateNext;
				}
				if( sLastAllow != null ) {
					sLastAllow.isBusy = true;
					++busyCount;
					if( spawnCondition != null && spawnCondition.ordered ) {
						// Records the index that follows the chosen one, so the next ordered call
						// prefers it.
						spawnCondition.bestChoose = GameUtils.NextInList( spawnCondition.spawnIndices, TrackService.GetSpawnIndex( sLastAllow.SpawnId ), spawnCondition.spawnMask );
					}
					return sLastAllow.SpawnId;
				}
			}
			return null;
		}

		// **** Освободить спавнпоинт
		public void FreeSpawn(string name) {
			// Unknown ids and already-free entries are ignored, so the service can call this on
			// both pools and busyCount is never lowered twice.
			if( bonesHT == null || name == null ) {
				return;
			}
			SpawnDescribe sDescr = (SpawnDescribe)bonesHT[name];
			if( sDescr == null ) {
				return;
			}
			if( sDescr.isBusy ) {
				sDescr.isBusy = false;
				--busyCount;
			}
		}

		// **** Выяснить позицию спавна
		public Vector3 GetSpawnPos(string name) {
			if( bonesHT == null || name == null ) {
				return Vector3.zero;
			}
			SpawnDescribe sDescr = (SpawnDescribe)bonesHT[name];
			// A missing id returns the origin, which looks the same as a spawn placed at the
			// origin.
			if( sDescr == null ) {
				return Vector3.zero;
			}
			return sDescr.SpawnPos;
		}

		// **** Выяснить описатель спавна по индексу
		public SpawnDescribe GetSpawnDescr(int idx) {
			if( bonesHT == null ) {
				return null;
			}
			if( bonesHT.Values == null || idx < 0 || idx >= bonesHT.Values.Count ) {
				return null;
			}
			foreach( SpawnDescribe sDescr in bonesHT.Values ) {
				if( idx-- == 0 ) {
					return sDescr;
				}
			}
			return null;
		}
	}
	
	// Member static fields
	private static TrackService _singleton = null;

	// Member fields
	private System.Collections.Hashtable trackMap;
	private SpawnList spawn_earth;
	private SpawnList spawn_fly;
	/// <summary>
	/// Shared by every RandomSpawn call until it is replaced; null means no restriction.
	/// </summary>
	private SpawnChooseCondition  nextSpawnConditions;
	
	// === Static methods

	static TrackService() {
		_singleton = null;
	}
	
	// Member static properties
	public static TrackService instance {
		get {
			return _singleton;
		}
	}

	/// <summary>
	/// Names starting with 's' skip five characters and all others skip two. Leading decimal digits
	/// are then read up to the first non-digit, so a name with no digits there gives 0.
	/// </summary>
	public static int GetSpawnIndex(string name) {
		string sNum = null;
		if( name[0] == 's' ) {
			sNum = name.Substring(5);
		}
		else {
			sNum = name.Substring(2);
		}
		if( sNum == null )
			return -1;
		int len = sNum.Length;
		int iRes = 0;
		for( int i = 0; i < len; i++ ) {
			if( sNum[i] < '0' || sNum[i] > '9' )
				break;
			iRes = iRes * 10 + (sNum[i] - '0');
		}
		return iRes;
	}

	// === MonoBehaviour responsing

	// Instance MonoBehaviour-methods

	void Awake() {
		// The last Awake to run becomes the instance.
		_singleton = this;
		trackMap   = new System.Collections.Hashtable();
		spawn_earth = new SpawnList();
		spawn_fly   = new SpawnList();
		nextSpawnConditions = null;
		// The pools are created before this call, so any spawn setup it triggers finds them ready.
		if( CameraMoveControl.instance != null ) {
			// Привязка к СПАВНПОИНТАМ текущего ландшафта
			CameraMoveControl.instance.SetupSpawns();
		}
	}

	// === Public methods

	public enum eSpawnType {	// Значения флагов в SpawnList.eSpawnFlags
		none  = 0,
		fly   = 1,	// = allow_range
		earthC= 2,	// = allow_common
		earthR= 3,	// = allow_range
		earthB= 4,	// = allow_big
		boss  = 5,	// = allow_super
		inner = 6,	// Null spawn - spawn in position
		near  = 7,	// = allow_near
		witch = 8,	// = allow_witch
		earthK= 9,	// = allow_grendel
		portal= 10, // = allow_portal
	}

	// **** Ландшафт - включить новый набор спавнпоинтов
	public void SetSpawnPoints(GameObject spawnPointsModel, eSpawnType spawnType, int minIndex, int maxIndex) {
		// Every earth type reloads the same earth pool with prefix 'e'; fly, inner and none do
		// nothing, and a null model empties the earth pool.
		Transform spawnPointsBones = (spawnPointsModel != null ? spawnPointsModel.transform : null);
		switch( spawnType ) {
		case eSpawnType.earthC:
		case eSpawnType.earthR:
		case eSpawnType.earthB:
		case eSpawnType.boss:// earth!
		case eSpawnType.near:
		case eSpawnType.witch:
		case eSpawnType.earthK:
		case eSpawnType.portal:
			spawn_earth.SetSpawnData(spawnPointsBones, 'e', minIndex, maxIndex);
			break;
		}
	}
	
	// **** Ландшафт - набор анимаций (на всех картах одинаково)
	public void SetTracks(AnimationClip[] tracks) {
		if( tracks != null ) {
			foreach( AnimationClip clip in tracks ) {
				// Hashtable.Add throws on a repeated clip name, so loading the same clips again
				// needs ResetSpawns first.
				trackMap.Add(clip.name, clip);
			}
		}
	}

	// **** Ландшафт - включить новый набор треко спавнов для полета
	public void SetTrackList(eSpawnType spawnType, string trackList) {
		switch( spawnType ) {
		case eSpawnType.fly:
			// The split does not trim, so "a, b" gives the id " b".
			string[] sList = (trackList == null ? null : trackList.Split(',') );
			spawn_fly.SetTrackList(sList);
			break;
		}
	}

	// **** Выяснить имя анимации атаки по имени бега
	public AnimationClip GetAttackClip( AnimationClip walkClip ) {
		if( walkClip == null )
			return null;
		// Example: walk clip "run1" looks up "run1a"; null comes back if that clip is missing.
		return GetClipByName( walkClip.name + "a" );
	}

	// **** Лишний спавн рождения отключен
	public bool IsTrackWithBornAni(AnimationClip walkClip) {
		return false;
	}

	// **** Освободить спавн (при смерти монстра)
	public void FreeSpawn(string spawnId) {
		// "none" is the id RandomSpawn gives inner spawns, which reserve nothing.
		if( string.IsNullOrEmpty(spawnId) || (string.Compare(spawnId,"none") == 0) ) {
			return;
		}
		spawn_earth.FreeSpawn(spawnId);
		spawn_fly.FreeSpawn(spawnId);
	}

	// **** Случайный спавн
	public string RandomSpawn(eSpawnType spawnType) {
		// Null comes back when nothing free matches or the type is none; inner gives "none"
		// without touching a pool.
		string spawnId = null;
		switch( spawnType ) {
		case eSpawnType.fly:
			spawnId = spawn_fly.RandomSpawn(0, nextSpawnConditions);		
			break;
		case eSpawnType.earthR:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_range, nextSpawnConditions);	
			break;
		case eSpawnType.earthC:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_common, nextSpawnConditions);	
			break;
		case eSpawnType.earthB:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_big, nextSpawnConditions);	
			break;
		case eSpawnType.boss:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_super, nextSpawnConditions);	
			break;
		case eSpawnType.inner:
			spawnId = "none";
			break;
		case eSpawnType.near:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_near, nextSpawnConditions);	
			break;
		case eSpawnType.witch:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_witch, nextSpawnConditions);	
			break;
		case eSpawnType.earthK:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_grendel, nextSpawnConditions);	
			break;
		case eSpawnType.portal:
			spawnId = spawn_earth.RandomSpawn((int)SpawnList.eSpawnFlags.allow_portal, nextSpawnConditions);	
			break;
		}
		return spawnId;
	}

	// **** Список условий для следующего спаwна
	public void SetSpawnConditions(SpawnChooseCondition condition) {
		// The reference is stored, not copied, so RandomSpawn updates bestChoose in the caller's
		// object.
		nextSpawnConditions = condition;
	}

	// **** Спавн, ближайший к указанному
	public string NearestSpawn(eSpawnType spawnType, Vector3 pos ) {
		// Only witch is searched; other types return "none", while a failed witch search returns
		// null.
		string spawnId = "none";
		switch( spawnType ) {
		case eSpawnType.witch:
			spawnId = spawn_earth.NearestSpawn( (int)SpawnList.eSpawnFlags.allow_witch, pos );
			break;
		}
		return spawnId;
	}

	// **** Позиция спавна по имени (как сохранил SpawnList объектов)
	public Vector3 GetSpawnPos(string spawnId) {
		// Only the earth pool is searched, so fly ids give the origin.
		return spawn_earth.GetSpawnPos(spawnId);
	}

	// **** Получить анимационный клип по имени
	public AnimationClip GetClipByName(string name) {
		if( string.IsNullOrEmpty(name) ) {
			return null;
		}
		if( trackMap == null ) {
			return null;
		}
		// The Hashtable indexer returns null for a missing name.
		return (AnimationClip)trackMap[ name ];
	}

	// **** Сколько спавнпоинтов выбранного типа
	public int SpawnQuantity(eSpawnType spawnType) {
		int num = 0;
		switch( spawnType ) {
		case eSpawnType.fly:
			num = spawn_fly.SpawnQuantity;
			break;
		case eSpawnType.earthC:
			num = spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_common );	
			break;
		case eSpawnType.earthR:
			num = spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_range );	
			break;
		case eSpawnType.earthB:
			num = spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_big );	
			break;
		case eSpawnType.boss:
			num = spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_super );	
			break;
		case eSpawnType.inner:
			num = 8; // Максимум 8 пока
			break;
		case eSpawnType.near:
			num = spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_near );	
			break;
		case eSpawnType.witch:
			// Capped at 1, even if several points carry the witch flag.
			num = Mathf.Min( spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_witch ), 1 );	
			break;
		case eSpawnType.earthK:
			num = spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_grendel );	
			break;
		case eSpawnType.portal:
			num = spawn_earth.GetSpawnQuantity( SpawnList.eSpawnFlags.allow_portal );	
			break;
		}
		return num;
	}

	// **** Полный сброс
	public void ResetSpawns() {
		// The prefix and bounds do not matter because a null root returns early;
		// nextSpawnConditions is left as it is.
		spawn_earth.SetSpawnData(null, '*', -1, -1);
		spawn_fly.SetTrackList(null);
		trackMap.Clear();
	}
}
