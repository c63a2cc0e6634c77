/*
 * Builds a jittered grid mesh for the water and animates it by baking up to m_MaxFrames wave
 * meshes, then replaying them back and forth at _FPS. Update runs a small state machine: the first
 * call starts the Init coroutine, while m_Coroutine is set every call is skipped, and once ready
 * each animation tick either bakes a new frame or steps through the cached ones. Wave heights and
 * normals are computed across several frames by ProcessWaves, which resumes from two cursor
 * fields. The surface texture is loaded per scene, or else built from downward raycasts onto the
 * "Ground" layer and blurred.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class ProceduralWaterPlane : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, so GetInstance returns null until a plane has started, and a later plane
	/// replaces an earlier one.
	/// </summary>
	static ProceduralWaterPlane s_Instance = null;

	float m_WaveSpeedX = -2f;
	float m_WaveSpeedZ = -1f;
	// Change these to generate different types of water
	float m_WaveFreq = 2.3f;
	float m_WaveFreq2 = 0.5f;
	float m_WaveHeight = 0.1f;

	float m_NormalBias = 0.5f;

	bool m_MovementEnabled = true;

	Texture2D m_Texture;
	float m_Timer;
	float m_Wave;
	float m_Wave2;
	Vector2[] m_uv;
	Vector3[] m_verts;
	Vector3[] m_normals;
	int[] m_Indices;
	bool m_Init = false;
	MeshFilter m_MeshFilter;
	int m_CurrentMesh;

	/// <summary>
	/// Resume points for ProcessWaves, so one mesh's vertices and normals can be finished over
	/// several frames; Update zeroes them when a new frame begins.
	/// </summary>
	int m_NumVertsProcessed;
	int m_NumNormalsProcessed;
	bool m_ProcessingVerts;

	/// <summary>
	/// Animation rate: with 10, a tick happens once the timer reaches 0.1 seconds.
	/// </summary>
	float _FPS = 10f;
	float m_Size = 180;

	/// <summary>
	/// Vertices per side of the grid: 80 gives 6400 vertices, and with m_Size 180 each quad is 2.25
	/// units wide.
	/// </summary>
	int m_VertsWide = 80;

	Vector3 m_TL;
	Vector3 m_BR;

	bool m_Dirty = true;

	/// <summary>
	/// Frame cache: entry 0 is the flat mesh made by Init, and each animation tick appends one more
	/// until m_MaxFrames is reached.
	/// </summary>
	List<Mesh> m_Meshes = new List<Mesh>();

    Coroutine m_Coroutine;

	public static ProceduralWaterPlane GetInstance()
	{
		return s_Instance;
	}

	public void Update()
	{
        // Pass for main coroutine
        if (m_Coroutine != null)
        {
            return;
        }
        // Main update loop
        if (!m_Init) 
		{
            m_Coroutine = StartCoroutine(Init());
            return;
		}
		else if (m_Dirty && !m_ProcessingVerts)
		{
			// Runs the frame after ProcessWaves finishes, putting the freshly computed arrays into
			// the mesh that was just added.
			m_Meshes [m_CurrentMesh].vertices = m_verts;
			m_Meshes [m_CurrentMesh].triangles = m_Indices;
			m_Meshes [m_CurrentMesh].uv = m_uv;
			m_Meshes [m_CurrentMesh].normals = m_normals;

			m_MeshFilter.mesh = m_Meshes [m_CurrentMesh];

			m_Dirty = false;

			m_Timer += Time.deltaTime;
		}
		else if (m_ProcessingVerts) 
		{
			// keep processing this until done
			m_Timer += Time.deltaTime;
			// Each call does at most 1000 steps, so 6400 vertices plus 6400 normals take 13 frames
			// before one wave frame is ready.
			bool finished = ProcessWaves (m_Timer);

			if (finished)
			{
				m_ProcessingVerts = false;
				m_Dirty = true;
			}
		}
		else if (m_MovementEnabled) 
		{
			// normal wave processing
			m_Timer += Time.deltaTime;

			if (m_Timer >= 1f / _FPS) {
				// only allow x fps on water, to save calcs and offer "choppy" water
				if (m_Meshes.Count < m_MaxFrames) {
					m_Meshes.Add (new Mesh ());
					m_CurrentMesh = m_Meshes.Count - 1;

					// only process if generating new meshes
					m_ProcessingVerts = true;
				} else {
					// Ping-pong playback: with 50 meshes the index rises to 49, then falls to 1
					// and rises again, so the flat mesh 0 is never shown again.
					m_CurrentMesh += m_AnimDir;

					if (m_CurrentMesh <= 1 && m_AnimDir < 0) {
						m_CurrentMesh = 1;
						m_AnimDir = 1;
					}
					if (m_CurrentMesh >= m_Meshes.Count) {
						m_CurrentMesh = m_Meshes.Count - 1;
						m_AnimDir = -1;
					}

					m_MeshFilter.mesh = m_Meshes [m_CurrentMesh];
				}

				m_NumVertsProcessed = 0;
				m_NumNormalsProcessed = 0;

				m_Timer = 0f;
			}
		}

	}

	/// <summary>
	/// Bakes a 1024 by 1024 grayscale map of terrain height under the plane, one raycast per pixel,
	/// then applies two blur passes.
	/// </summary>
	void BuildTexture()
	{
		int chunkSize = 0;
		int size = 1024;

		m_Texture = new Texture2D (size, size, TextureFormat.ARGB32, false);

		for (int x = 0; x < size; x++) 
		{
			for (int y = 0; y < size; y++) 
			{
				float h = GetHeightForUV ((float)x / (float)size, (float)y / (float)size);

				m_Texture.SetPixel (x, y, new Color (h, h, h));

				chunkSize++;
				if (chunkSize > 2000)
				{
					chunkSize = 0;
				}
			}
		}

		m_Texture.Apply ();

		Blur blurr = new Blur ();

		m_Texture = blurr.FastBlur (m_Texture, 1, 2);
		m_Texture = blurr.FastBlur (m_Texture, 3, 3);

		GetComponent<Renderer> ().material.mainTexture = m_Texture;

        // Lets Update resume, because this runs inside the Init coroutine.
        m_Coroutine = null;
	}

	
	/// <summary>
	/// Runs as a coroutine, yielding between stages so that building the grid, assigning mesh data
	/// and setting normals land on separate frames.
	/// </summary>
	System.Collections.IEnumerator Init()
	{
        m_Init = true;
		m_Meshes.Clear ();

		m_Meshes.Add (new Mesh ());
		m_CurrentMesh = 0;

		m_MeshFilter.mesh = m_Meshes [m_CurrentMesh];

		List<Vector2> uv = new List<Vector2> ();
		List<Vector3> normals = new List<Vector3> ();
		List<float> surf = new List<float> ();

		Dictionary<Vector3, Vector3> offsetPositions = new Dictionary<Vector3, Vector3> ();
		Dictionary<Vector3, float> surfMap = new Dictionary<Vector3, float> ();


		Vector2 _uv1 = new Vector2 (1, 1);
		Vector3 normal = new Vector3 (0, 1, 0);

		m_QuadSize = m_Size / m_VertsWide;

		// center the mesh at the origin
		float offset = -m_Size * 0.5f;
		Vector3 offsetVec = new Vector3 (offset, 0, offset);

		// With m_Size 180 this gives m_TL (90, 0, 90) and m_BR (-90, 0, -90), which positionToUV
		// and GetHeightForUV map onto 0 to 1.
		m_TL = -offsetVec;
		m_BR = offsetVec;

		m_verts = new Vector3[m_VertsWide * m_VertsWide];
		m_Indices = new int[m_VertsWide * m_VertsWide * 6];

		for (int x = 0; x < m_VertsWide; x++) 
		{
			for (int z = 0; z < m_VertsWide; z++) 
			{
				// Vertex (x, z) is stored at index x * m_VertsWide + z; ProcessWaves and the
				// triangle loop rely on this layout.
				Vector3 p = new Vector3 (x * m_QuadSize, 0, z * m_QuadSize) + offsetVec;

				p = GetOffsetPos (offsetPositions, p);

				m_verts [x * m_VertsWide + z] = p;

				normals.Add (normal);

				Vector2 uv1 = positionToUV (p);

				uv.Add (uv1);
			}
		}

		int index = 0;

		// Two triangles per grid cell, six indices each, built from the cell's corner id1 and its
		// neighbours at +1 and +m_VertsWide.
		for (int x = 0; x < m_VertsWide - 1; x++) 
		{
			for (int z = 0; z < m_VertsWide - 1; z++) 
			{		
				int id1 = x * m_VertsWide + z;

				m_Indices [index] = (short)id1;
				m_Indices [index + 1] = (short)(id1 + 1);
				m_Indices [index + 2] = (short)(id1 + m_VertsWide);

				m_Indices [index + 3] = (short)(id1 + 1);
				m_Indices [index + 4] = (short)(id1 + m_VertsWide + 1);
				m_Indices [index + 5] = (short)(id1 + m_VertsWide);

				index += 6;
			}
		}

        yield return null;

		m_normals = normals.ToArray ();
		m_uv = uv.ToArray ();

		m_Meshes [m_CurrentMesh].vertices = m_verts;
		m_Meshes [m_CurrentMesh].triangles = m_Indices;
		m_Meshes [m_CurrentMesh].uv = m_uv;

        yield return null;

        m_Meshes [m_CurrentMesh].normals = m_normals;

		m_MeshFilter.mesh = m_Meshes [m_CurrentMesh];

        m_Coroutine = null;

		// A texture from Resources is preferred, and BuildTexture runs only if loading returns
		// null.
		if (m_Texture == null) 
		{
			m_Texture = Resources.Load<Texture2D> (GetTexturePath ());
			GetComponent<Renderer> ().material.mainTexture = m_Texture;

			if(m_Texture == null)
			{
				BuildTexture ();
			}		
		}
	}

	/// <summary>
	/// Replaced in Init by m_Size / m_VertsWide.
	/// </summary>
	float m_QuadSize = 10;

	/// <summary>
	/// Playback direction, +1 or -1, flipped at either end of the cache.
	/// </summary>
	int m_AnimDir = 1;

	int m_MaxFrames = 50;

	/// <summary>
	/// Returns true when the current frame is done or cannot be processed; vertex heights are all
	/// computed before any normal, since normals read neighbour heights.
	/// </summary>
	bool ProcessWaves (float delta)
	{
		// Phase comes from how many meshes exist: with 3 meshes m_Wave is 0.3 and m_Wave2 is
		// cos(0.3), about 0.955.
		m_Wave = m_Meshes.Count * _FPS * 0.01f;

		m_Wave2 = Mathf.Cos (m_Wave);

		if (m_verts == null || m_normals == null) 
		{
			return true;
		}

		if (m_verts.Length != m_normals.Length) 
		{
			Debug.LogError ("Broken water mesh!!!");
			return true;
		}

		bool bail = false;

		Vector3 normal = new Vector3 (0, 1, 0);

		Vector3 va = new Vector3 ();
		Vector3 vb = new Vector3 ();

		// Step budget per call, shared by vertex and normal work.
		int safety = 1000;

		while (!bail) 
		{	
			if (m_NumVertsProcessed < m_verts.Length) 
			{
				ProcessVertex (ref m_verts [m_NumVertsProcessed], m_NumVertsProcessed);
				m_NumVertsProcessed++;
			}
			else if (m_NumNormalsProcessed < m_normals.Length) 
			{
				// Turns the flat index back into grid coordinates: index 165 gives x 2 and z 5.
				int x = m_NumNormalsProcessed / m_VertsWide;
				int z = m_NumNormalsProcessed - (x * m_VertsWide);

				int ri;
				int ti;

				int li;
				int bi;

				// Neighbours are clamped into the grid; on the last row or column the neighbour is
				// the vertex itself, so the cross product is zero and the stored normal ends up
				// (0, 0.75, 0).
				ri = x + 1;
				ti = x - 1;
				bi = z - 1;
				li = z + 1;

				if (ri < 0) 
				{
					ri = 0;
				}
				if (ti < 0) 
				{
					ti = 0;
				}
				if (bi < 0) 
				{
					bi = 0;
				}
				if (li < 0) 
				{
					li = 0;
				}

				if (ri > m_VertsWide - 1) 
				{
					ri = m_VertsWide - 1;
				}
				if (ti > m_VertsWide - 1) 
				{
					ti = m_VertsWide - 1;
				}
				if (bi > m_VertsWide - 1) 
				{
					bi = m_VertsWide - 1;
				}
				if (li > m_VertsWide - 1) 
				{
					li = m_VertsWide - 1;
				}

				Vector3 pos = m_verts [m_NumNormalsProcessed];

				Vector3 vert1 = m_verts [ri * m_VertsWide + z];
				Vector3 vert2 = m_verts [x * m_VertsWide + li];

				va = pos - vert1;
				vb = pos - vert2;

				va.y *= m_NormalBias;
				va.y *= m_NormalBias;

				normal = Vector3.Cross (va, vb).normalized;

				// Forces the normal to face up whatever the winding of va and vb.
				if (normal.y < 0) 
				{
					normal.y *= -1;
				}

				// Limits tilt so the surface never shades steeper than a y of 0.75; the vector is
				// not renormalised afterwards.
				normal.y = Mathf.Clamp (normal.y, 0.75f, 1f);

				m_normals [m_NumNormalsProcessed] = normal;

				m_NumNormalsProcessed++;
			}

			if (m_NumVertsProcessed >= m_verts.Length && m_NumNormalsProcessed >= m_normals.Length) 
			{
				bail = true;
			}

			safety--;
			if (safety <= 0) 
			{
				bail = true;
			}
		}

		if (m_NumVertsProcessed >= m_verts.Length && m_NumNormalsProcessed >= m_normals.Length) 
		{
			m_Dirty = true;
			// we are finished
			return true;
		}

		return false;
	}

	/// <summary>
	/// Sum of two sine waves along x and z, scaled by m_WaveHeight, so with 0.1 each height stays
	/// between -0.2 and 0.2.
	/// </summary>
	void ProcessVertex (ref Vector3 vert, int index)
	{
		// sin and cos waves
		float h = (Mathf.Sin (m_Wave * m_WaveSpeedX + vert.x * m_WaveFreq) + Mathf.Sin (m_Wave * (m_WaveSpeedZ * m_Wave2) + vert.z * m_WaveFreq2)) * m_WaveHeight;

		vert.y = h;
	}

	/// <summary>
	/// Linear scan for the closest vertex by squared distance, keeping the first on ties; the
	/// normal returned is the X axis crossed with that vertex's stored normal.
	/// </summary>
	public void GetNearestVertex(Vector3 pos, ref Vector3 vert, ref Vector3 normal)
	{
		float dist = float.MaxValue;

		for (int i = 0; i < m_verts.Length; i++) {
			float d = (pos - m_verts[i]).sqrMagnitude;

			if(d < dist)
			{
				dist = d;
				vert = m_verts[i];
				normal = Vector3.Cross (new Vector3(1, 0, 0), m_normals [i]);
			}
		}
	}

	/// <summary>
	/// Moves a grid point by up to a quarter quad in x and z (0.5625 for 2.25 quads), remembering
	/// the result under the unjittered position.
	/// </summary>
	Vector3 GetOffsetPos(Dictionary<Vector3, Vector3> offsetPositions, Vector3 pos)
	{
		if (offsetPositions.ContainsKey (pos)) 
		{
			return offsetPositions [pos];
		}

		Vector3 ret = pos; 

		ret.x += UnityEngine.Random.Range(-m_QuadSize * 0.25f, m_QuadSize * 0.25f);
		ret.z += UnityEngine.Random.Range(-m_QuadSize * 0.25f, m_QuadSize * 0.25f);

		offsetPositions[pos] = ret;

		return ret;
	}

	/// <summary>
	/// Because m_BR is the negative corner, width is -180 and u works out to (x + 90) / 180, so x
	/// -90 maps to 0 and x 90 maps to 1.
	/// </summary>
	public Vector2 positionToUV(Vector3 pos)
	{
		float width = m_BR.x - m_TL.x;
		float height = m_BR.z - m_TL.z;
			
		Vector3 localPos = m_BR - pos;

		float u = localPos.x / width;
		float v = localPos.z / height;

		return new Vector2 (u, v);
	}


	/// <summary>
	/// Inverse of positionToUV: 0 maps to the m_BR side and 1 to the m_TL side.
	/// </summary>
	public float GetHeightForUV(float x, float z)
	{
		float xPos = Mathf.Lerp (m_BR.x, m_TL.x, x);
		float zPos = Mathf.Lerp (m_BR.z, m_TL.z, z);

		float terrHeight = GetTerrainHeight (xPos, zPos);

		return terrHeight;
	}

	/// <summary>
	/// Casts down 200 units from height 40 and returns the highest "Ground" hit, or -1 when nothing
	/// is hit.
	/// </summary>
	public float GetTerrainHeight(float xPos, float zPos)
	{
		Ray ray = new Ray (new Vector3 (xPos, 40f, zPos), new Vector3 (0, -1, 0));

		float maxY = -1f;

		RaycastHit[] hits = Physics.RaycastAll (ray, 200f, LayerMask.GetMask ("Ground"));

		for(int i = 0; i < hits.Length; i++)
		{
			GameObject hitObject = hits[i].collider.gameObject;
			if(hitObject != null)
			{
				float newY = hits[i].point.y;

				if(newY > maxY)
				{
					maxY = newY;
				}
			}
		}

		return maxY;
	}

	private string GetTexturePath()
	{
		if (!SceneManager.IsInstanced ()) 
		{
			return string.Empty;
		}

		string result = "Sea/Textures/Sea_" + SceneManager.Instance ().GetCurrentSceneID ();

		return result;
	}

	/// <summary>
	/// Clearing m_Init makes the next Update start the Init coroutine.
	/// </summary>
	public void Start()
	{
		m_MeshFilter = GetComponent<MeshFilter> ();

		s_Instance = this;

		m_Dirty = false;

		m_Init = false;
	}
}
