/*
 * Draws a health bar over one enemy as a two-quad mesh: a full-width background and a foreground
 * whose width follows the enemy's normalised hit points. The constructor builds the mesh once.
 * Update rebuilds only the foreground quad when Hp differs from the last drawn value or
 * MarkToUpdate was called, then draws the mesh above the enemy, turned toward the camera. Hiding
 * the bar through Visible skips both the rebuild and the draw, and an Hp change made while hidden
 * is picked up on the next visible frame.
 */
using UnityEngine;

public class UIEnemyState {
	private BaseEnemy refEnemy = null;
	private Mesh uiMesh = null;
	private Material refMaterial = null;
	private bool needMeshUpdate = false;
	bool   isVisible = true;
	float  yOffset = 100.0f;
	float  fLastUpdatedHp = 0.0f;

	public UIEnemyState(BaseEnemy enemy) {
		refEnemy = enemy;
		isVisible = true;
		yOffset = refEnemy.GetTemplate().guiOffsetY;
		refMaterial = GuiManager.instance.enemyGuiPanel.spriteShitMaterial;
		CreateMesh();
		needMeshUpdate = true;
	}

	void CreateMesh() {
		// Создание меша для прямоугольника 
		Vector2 size = GuiManager.instance.enemyGuiPanel.size;
		uiMesh = new Mesh();
		Vector3[] arrayVertices = new Vector3[8];
		Vector2[] arrayUVs = new Vector2[8];
		int[]     arrayTris = new int[12];

		SetSpriteData( arrayVertices, arrayUVs, 0, GuiManager.GuiEnemyStatus.ESpriteId.healthBack, Vector2.up * size.y - Vector2.right * size.x, size, 1.0f );
		SetSpriteData( arrayVertices, arrayUVs, 1, GuiManager.GuiEnemyStatus.ESpriteId.healthFore, Vector2.up * size.y - Vector2.right * size.x, size, 1.0f );

		// Vertices 0 and 2 are a quad's top corners and 1 and 3 its bottom ones, so each pair of
		// triangles covers one quad.
		arrayTris[0] = 0;	arrayTris[1] = 2;	arrayTris[2] = 1;	// Square 0
		arrayTris[3] = 1;	arrayTris[4] = 2;	arrayTris[5] = 3;	// Square 0, down
		arrayTris[6] = 4;	arrayTris[7] = 6;	arrayTris[8] = 5;	// Square 1
		arrayTris[9] = 5;	arrayTris[10]= 6;	arrayTris[11]= 7;	// Square 1, down
		uiMesh.vertices = arrayVertices;
		uiMesh.uv = arrayUVs;
		uiMesh.subMeshCount = 1; // Nothing to clip to mask - all geom is visible
		uiMesh.triangles = arrayTris;
		uiMesh.RecalculateBounds();
	}

	public void Update() {
		if( isVisible == false ) {
			return;
		}
		if( fLastUpdatedHp != refEnemy.hits.Hp ) {
			needMeshUpdate = true;
		}
		if( needMeshUpdate == true ) {
			fLastUpdatedHp = refEnemy.hits.Hp;
			needMeshUpdate = false;
			MeshUpdate();
		}
		Vector3 eyePos = refEnemy.GetPos();
		eyePos.y += yOffset;
		Quaternion qRotate = GameUtils.GetRotateToCamera( eyePos, false, true );
		// DrawMesh renders for a single frame only, so the bar vanishes on any frame where Update
		// is not called.
		Graphics.DrawMesh(uiMesh, eyePos, qRotate, refMaterial, 0, ExorcCamera.instance.camera);
	}

	public void MeshUpdate() {
		int squares = 2;
		Vector3[] verts = null;
		Vector2[] uvs = null;
		// Mesh.vertices and uv return copies, so they are edited here and assigned back for the
		// change to take effect.
		if( (uiMesh.triangles.Length/6) == squares ) {
			verts = uiMesh.vertices;
			uvs = uiMesh.uv;
		}

		Vector2 size = GuiManager.instance.enemyGuiPanel.size;
		SetSpriteData( verts, uvs, 1, GuiManager.GuiEnemyStatus.ESpriteId.healthFore, Vector2.up * size.y - Vector2.right * size.x, size, refEnemy.hits.HpNormalized );

		uiMesh.vertices = verts;
		uiMesh.uv = uvs;
	}

	// Пришлось переделать для нормального наложения
	private void SetSpriteData(Vector3[] pV, Vector2[] uvs, int squareNum, GuiManager.GuiEnemyStatus.ESpriteId spriteId, Vector2 ltCorner, Vector2 size, float rClamp) {
		int squareBase = squareNum * 4;
		Vector3 pos = ltCorner;
		// Each later quad sits one unit further toward -z, so the foreground overlaps the
		// background.
		pos.z = -1.0f * squareNum;
		// The quad starts at x = -size.x and spans 2*size.x at full health, so with rClamp 0.5 it
		// ends at x = 0. The UVs are shortened by the same factor, so the sprite is cropped rather
		// than squeezed.
		float width = (size.x*2.0f)*rClamp;

		pV[squareBase]   = pos;
		pos.y -= size.y;
		pV[squareBase+1] = pos;
		pos.x += width;
		pV[squareBase+3] = pos;
		pos.y += size.y;
		pV[squareBase+2] = pos;
		
		// Координаты текстуры: строчка снизу, преобразуются на материале и шейдере
		Vector2 uvPos = GuiManager.instance.enemyGuiPanel.GetUVs( spriteId );
		Vector2 uvSize= GuiManager.instance.enemyGuiPanel.uvSpriteSize;
		uvs[squareBase]   = uvPos;
		uvPos.y += uvSize.y;
		uvs[squareBase+1] = uvPos;
		uvPos.x += uvSize.x * rClamp;
		uvs[squareBase+3] = uvPos;
		uvPos.y -= uvSize.y;
		uvs[squareBase+2] = uvPos;
	}

	public bool Visible {
		get { return isVisible; }
		set { isVisible = value; }
	}
	public void MarkToUpdate() {
		needMeshUpdate = true;
	}
}
