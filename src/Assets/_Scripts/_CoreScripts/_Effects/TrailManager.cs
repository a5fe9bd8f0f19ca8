/*
 * Turns screen-space drag segments into world-space ribbon meshes that thin out and vanish over
 * time. The manager keeps trail templates and a linked list of TrailInst whose head, id 0, is made
 * in Awake; CreateTrail appends more. The static AddTrail feeds a segment to a trail found by id
 * and, for the head trail, answers direction changes with player callbacks and a sound. Each frame
 * Update ages every trail's points, rebuilds the mesh when flagged and draws it.
 */
using UnityEngine;

public class TrailManager : MonoBehaviour
{
	public enum ETrailDirection
	{
		none = 0,
		top,
		topright,
		right,
		bottomright,
		bottom,
		bottomleft,
		left,
		topleft
	};
	
	[System.Serializable]
	public class TrailTemplate
	{
		public string id = "template";
		public Material trailMaterial;
		public float trailWidth = 16.0f;
		public float visibleTimeout = 0.2f;
		
		public ParticleEmitter slideParticle;
		
		public SoundSystem.SoundDescr[] sounds;
		
		public TrailTemplate()
		{
			trailWidth = 16.0f;
			visibleTimeout = 0.2f;
		}
		
		public void PlaySound()
		{
			if(sounds!=null && sounds.Length>0)
				SoundSystem.instance.PlaySoundFromList(sounds);
		}
		
	};
	
	/// <summary>
	/// One trail: a fixed buffer of points, oldest first, each with a side vector giving half the
	/// ribbon width and a remaining lifetime, plus the mesh built from them.
	/// </summary>
	public class TrailInst
	{
		public struct TrailPoint
		{
			public Vector2 pos;
			public Vector2 side;
			public float uAdd;
			public float timeout;
		};
		
		const int maxTrailSize = 256;
		const float lastUValue = 0.984375f;
		
		public TrailPoint[] points = new TrailPoint[maxTrailSize];
		public int trailSize = 0;
		public Vector2 lastTrailPos = Vector2.zero;
		bool haveBegDir = false;
		Vector2 begDir = Vector2.zero;
		
		int templateIndex;
		
		public int id;
		public TrailInst next;
		
		Mesh mesh;
		
		bool trailRedirect = false;
		bool needRecreate = false;
		bool finished = false;
		
		public TrailInst(int templateIdx, TrailInst prev)
		{
			templateIndex = templateIdx;
			if(prev==null)
				id = 0;
			else
			{
				// The new trail goes after the current tail and takes the tail's id plus one, so
				// with only the head present the next trail gets id 1.
				while(prev.next!=null)
					prev = prev.next;
				prev.next = this;
				id = prev.id + 1;
			}
			mesh = new Mesh();
		}
		
		public bool NeedMeshUpdate
		{
			get { return needRecreate; }
		}
		
		public bool IsHaveTrail
		{
			get { return trailSize>1; }
		}
		
		public bool IsRedirected
		{
			get { return trailRedirect; }
		}
		
		public int TemplateIndex
		{
			get { return templateIndex; }
			set
			{
				templateIndex = value;
				needRecreate = true;
			}
		}
		
		public bool Finished
		{
			set
			{
				finished = true;
			}
		}
		
		public void Release()
		{
			if(mesh!=null)
				mesh.Clear();
			Object.Destroy(mesh);
			mesh = null;
		}
		
		public Vector3 GetLastOffset()
		{
			if(trailSize<=1)
				return Vector3.zero;
			return points[trailSize-1].pos - points[0].pos;
		}
		
		public void Update()
		{
			int oldTrailSize = trailSize;
			float timeDelta = Timer.RealDelta;
			
			int curId = 0;
			// Expired points are dropped by compacting the array in place, which keeps the
			// remaining points in order.
			for(int i=0;i<trailSize;++i)
			{
				if((points[i].timeout-=timeDelta) > 0.0f)
				{
					if(curId < i)
						points[curId] = points[i];
					++curId;
				}
			}
			trailSize = curId;
			// Any remaining point needs a rebuild because its width depends on its timeout. A
			// shrinking count also needs one, so the mesh empties when the last point expires.
			needRecreate = trailSize>0 || (oldTrailSize != trailSize);
		}
		
		public void AddTrail(Vector2 from, Vector2 to)
		{
			if(finished)
			{
				finished = false;
				ClearTrail();
			}
			
			// A full buffer drops its oldest point and keeps 255, so one more point fits.
			if(trailSize >= maxTrailSize)
			{
				for(int i=0;i<maxTrailSize-1;++i)
					points[i] = points[i+1];
				trailSize = maxTrailSize - 1;
			}
			
			if(TrailManager.instance.refCamera==null)
			{
				Debug.LogWarning(Time.time + ": Warning! Trail manager not refenced to camera");
				return;
			}
			
			trailRedirect = false;
			
			// convert start pos to world space and save
			if(trailSize==0)
				lastTrailPos = TrailManager.instance.refCamera.ScreenToWorldPoint(from);
			
			// convert held pos to world space
			Vector2 newPos = TrailManager.instance.refCamera.ScreenToWorldPoint(to);
			
			TrailTemplate tpl = TrailManager.instance.trails[templateIndex];
			// The side vector is the segment direction turned 90 degrees and scaled by trailWidth.
			// uAdd is the segment length divided by trailWidth.
			Vector2 d = (lastTrailPos-newPos);
			float len2 = d.sqrMagnitude;
			d = GameUtils.RotateClock90(d.normalized);
			d *= tpl.trailWidth;
  			float trailtimeout = tpl.visibleTimeout;
			float fTrailIndent = 1.0f/tpl.trailWidth;
			
			if(trailSize==0)
			{
				points[trailSize].pos = lastTrailPos;
				points[trailSize].side = d;
				points[trailSize].uAdd = Mathf.Sqrt(len2)*fTrailIndent;
				points[trailSize].timeout = trailtimeout;
				++trailSize;
			}
			
			// Segments with a squared length under 10 are not stored and lastTrailPos is not
			// moved, so short moves add up until they pass the threshold.
			if(len2<10.0f)
				return;
			
			// corner candidate!
			if(trailSize==1)
				points[0].side = d;
			
  			lastTrailPos = newPos;
			// A redirect is reported for the second point of a trail and whenever the new side
			// vector points against the last stored one. For example, sides (16,0) and (-16,0)
			// give a dot product of -256.
			if( (trailSize==1) || (Vector2.Dot(points[trailSize-1].side, d)<0) )
			{
				trailRedirect = true;
				haveBegDir = false;
			}
			if(!trailRedirect)
			{
				// Otherwise the first plain segment's side is kept as begDir, and later calls
				// compare the last stored point's side with it.
				if(haveBegDir)
				{
					// check redirect
					if(Vector2.Dot(points[trailSize-1].side, begDir)<0)
					{
						trailRedirect = true;
						haveBegDir = false;
					}
				}
				else if(trailSize>1)
				{
					haveBegDir = true;
					begDir = d;
				}
			}
			
			// add this point
			points[trailSize].pos = newPos;
			points[trailSize].side = d;
			points[trailSize].uAdd = Mathf.Sqrt(len2)*fTrailIndent;
			points[trailSize].timeout = trailtimeout;
			++trailSize;
			
			needRecreate = true;
		}
		
		public void RecreateMesh()
		{
			if(!needRecreate)
				return;
			mesh.Clear();
			
			Vector3[] verts = null;
			Vector2[] uvs = null;
			int[] ids = null;
			
			if(trailSize>1)
			{
				// Each point gives two vertices and each segment gives two triangles, (0,1,2) and
				// (1,3,2) relative to its first vertex. Three points give 6 vertices and 12
				// indices.
				verts = new Vector3[trailSize*2];
				uvs = new Vector2[trailSize*2];
				ids = new int[(trailSize-1)*6];
				
				for(int i=0;i<trailSize-1;++i)
				{
					int offs = i*6;
					int verOffs = i*2;
					ids[offs++] = verOffs + 0;
					ids[offs++] = verOffs + 1;
					ids[offs++] = verOffs + 2;
					ids[offs++] = verOffs + 1;
					ids[offs++] = verOffs + 3;
					ids[offs] = verOffs + 2;
				}
				
				float toInvert = 1.0f/TrailManager.instance.trails[templateIndex].visibleTimeout;
				for(int i=0;i<trailSize;++i)
				{
					int offs = i*2;
					// Vertices sit at the point plus and minus its side, scaled by the share of
					// visibleTimeout still left, so the ribbon narrows to nothing as the point
					// ages.
					Vector2 shiftVec = points[i].side*(points[i].timeout*toInvert);
					Vector3 pos3D = points[i].pos + shiftVec;
					pos3D.z = 10.0f;
					verts[offs++] = pos3D;
					pos3D = points[i].pos - shiftVec;
					pos3D.z = 10.0f;
					verts[offs] = pos3D;
 				}
				
				// The newest point gets u 0. Going back through older points, u starts at the
				// newest point's uAdd and then moves by each point's uAdd, bouncing between 0.5
				// and lastUValue. v is 1 on one edge and 0.5 on the other.
				int uvId = trailSize*2 - 2;
				uvs[uvId++] = Vector2.up;
				uvs[uvId] = Vector2.up*0.5f;
				
				bool goUp = true;
				Vector2 curv = Vector2.zero;
				curv.x = points[trailSize-1].uAdd;
				if(curv.x > lastUValue) curv.x = lastUValue;
				for(int i=trailSize-2;i>=0;--i)
				{
					int offs = i*2;
					curv.y = 1.0f;
					uvs[offs++] = curv;
					curv.y -= 0.5f;
					uvs[offs] = curv;
					if(goUp)
					{
						curv.x += points[i].uAdd;
						if(curv.x >= lastUValue)
						{
							curv.x = lastUValue;
							goUp = false;
						}
					}
					else
					{
						curv.x -= points[i].uAdd;
						if(curv.x <= 0.5f)
						{
							curv.x = 0.5f;
							goUp = true;
						}
					}
				}
			}
			if(verts!=null)
				mesh.vertices = verts;
			if(uvs!=null)
				mesh.uv = uvs;
			if(ids!=null)
				mesh.triangles = ids;
			
			needRecreate = false;
		}
		
		public void ClearTrail()
		{
			trailSize = 0;
			trailRedirect = false;
			haveBegDir = false;
			
			mesh.Clear();
		}
		
		public void Draw()
		{
			if(IsHaveTrail)
				Graphics.DrawMesh(mesh, Matrix4x4.identity, TrailManager.instance.trails[templateIndex].trailMaterial, TrailManager.instance.layerIdx,
				                  TrailManager.instance.refCamera, 0);
		}
	};
	
	static TrailManager _instance;
	public static TrailManager instance
	{
		get { return _instance; }
	}
	
	public TrailTemplate[] trails;
	public Camera refCamera;
	[System.NonSerialized] public int layerIdx = 30;
	
	TrailInst rootTrail;
	
	int lastSlideNumber = -1;
	ETrailDirection lastTrailDirection = ETrailDirection.none;
	
	public ETrailDirection TrailDirection { get { return lastTrailDirection; } }
	
	public string TrailId
	{
		get
		{
			return (rootTrail==null || rootTrail.TemplateIndex<0) ? null : trails[rootTrail.TemplateIndex].id;
		}
	}
	
	public int TrailLength
	{
		get { return rootTrail!=null ? rootTrail.trailSize : 0; }
	}
	
	public bool TrailRedirected
	{
		get { return rootTrail!=null ? rootTrail.IsRedirected : false; }
	}
	
	void Awake()
	{
		_instance = this;
		layerIdx = gameObject.layer;
		lastSlideNumber = -1;
		lastTrailDirection = ETrailDirection.none;
		
		rootTrail = new TrailInst(0, null);
	}
	
	public int CreateTrail(int trailTemplate)
	{
		TrailInst newTrail = new TrailInst(trailTemplate, rootTrail);
		return newTrail.id;
	}
	
	/// <summary>
	/// The matching trail is unlinked from its predecessor and its mesh released. The head trail
	/// has no predecessor, so it stays, and an unknown id changes nothing.
	/// </summary>
	public void DeleteTrail(int trailId)
	{
		TrailInst lastTrail = null;
		
		for(TrailInst curTrail=rootTrail;curTrail!=null;curTrail=curTrail.next)
		{
			if(curTrail.id==trailId)
			{
				if(lastTrail!=null)
				{
					lastTrail.next = curTrail.next;
					curTrail.next = null;
					curTrail.Release();
				}
				break;
			}
			lastTrail = curTrail;
		}
	}
	
	void Update()
	{
		for(TrailInst curTrail=rootTrail;curTrail!=null;curTrail=curTrail.next)
		{
			curTrail.Update();
			if(curTrail.NeedMeshUpdate)
				curTrail.RecreateMesh();
			if(curTrail.IsHaveTrail)
				curTrail.Draw();
		}
	}
	
	TrailInst TrailById(int trailId)
	{
		TrailInst curTrail = _instance.rootTrail;
		
		while((curTrail!=null)&&(curTrail.id!=trailId))
			curTrail = curTrail.next;
		
		return curTrail;
	}
	
	public static void AddTrail(Vector2 from, Vector2 to, int trailId)
	{
		if(_instance==null)
			return;
		
		TrailInst curTrail = _instance.TrailById(trailId);
		
		curTrail.AddTrail(from, to);
		
		// Only the head trail reacts to redirects. The second point always counts as one, so each
		// new head trail calls HandSlice and plays the sound, while slicePower is told only once
		// the trail has more than 2 points.
		if((trailId==0) && curTrail.IsRedirected)
		{
			if(curTrail.trailSize>2)
				PlayerController.instance.slicePower.TrailRedirected();
			
			PlayerController.instance.HandSlice();
			
			_instance.trails[curTrail.TemplateIndex].PlaySound();
		}
	}
	
	public static void MarkFinish(int trailId)
	{
		if(_instance==null)
			return;
		
		// The trail keeps fading; the flag only makes its next AddTrail clear it first.
		TrailInst curTrail = _instance.TrailById(trailId);
		if(curTrail!=null)
			curTrail.Finished = true;
	}
	
	public static void ClearTrail()
	{
		if(_instance==null)
			return;
		
		if(_instance.rootTrail!=null)
			_instance.rootTrail.ClearTrail();
 	}
	
	public void ChangeTrailType(string trailId)
	{
		if(rootTrail==null)
			return;
		
		// dont change same
		if(string.Compare(trails[rootTrail.TemplateIndex].id, trailId)==0)
			return;
		
		int templateIdx = TrailIndexById(trailId);
		if(templateIdx==-1)
			return;
		
		rootTrail.TemplateIndex = templateIdx;
	}
	
	public int TrailIndexById(string trailId)
	{
		if(trails==null)
			return -1;
		
		// find placement
		for(int i=0;i<trails.Length;++i)
			if(trails[i].id==trailId)
				return i;
		
		return -1;
	}
	
	public bool SetupTrailDirection()
	{
		if(rootTrail==null)
			return false;
		
		// The direction is worked out once per TouchController slice number. It needs the head
		// trail's offset from first to last point to be longer than 10 units, and only then is the
		// slice number stored.
		if(lastSlideNumber != TouchController.instance.SliceNumber)
		{
			// dont have trail - not have axis
			ETrailDirection curSlideDir = ETrailDirection.none;
			if(rootTrail.trailSize>1)
			{
				// calc trail ax
				Vector2 axis = rootTrail.GetLastOffset();
				if(axis.sqrMagnitude>10.0f*10.0f)
				{
					lastSlideNumber = TouchController.instance.SliceNumber;
					
					// normalize vector
					axis.Normalize();
					
					// calculate direction;
					float topDot = Vector2.Dot(axis, Vector2.up);
					// A dot product above 0.924 or below -0.924 with up, or otherwise with right,
					// gives a straight direction. Anything else becomes a diagonal chosen by the
					// signs of the two dot products.
					if(topDot>0.924f)
						curSlideDir = ETrailDirection.top;
					else if(topDot<-0.924f)
						curSlideDir = ETrailDirection.bottom;
					else
					{
						float rightDot = Vector2.Dot(axis, Vector2.right);
						if(rightDot>0.924f)
							curSlideDir = ETrailDirection.right;
						else if(rightDot<-0.924f)
							curSlideDir = ETrailDirection.left;
						else
						{
							if(topDot>0.0f)
								curSlideDir = (rightDot>0.0f) ? ETrailDirection.topright : ETrailDirection.topleft;
							else
								curSlideDir = (rightDot>0.0f) ? ETrailDirection.bottomright : ETrailDirection.bottomleft;
						}
					}
				}
			}
			// A short or single-point trail sets the direction to none without storing the slice
			// number, so the method returns false and the next call tries again.
			lastTrailDirection = curSlideDir;
		}
		
		return (lastSlideNumber==TouchController.instance.SliceNumber);
	}
}
