/*
 * Batches every registered Billboard quad into one mesh and draws it each frame with the material
 * of the first texture page. Each frame Update counts lifetimes down and, if no rebuild is
 * running, starts one. The rebuild refreshes each billboard's animation frame and corners, drops
 * expired non-looping ones, and packs the visible ones into shared vertex, UV, colour and index
 * lists. It then copies the used part into the next of two meshes, which becomes the one drawn.
 * Billboard constructors read UV ranges through the static s_BillboadManager, so Awake and Start
 * must already have run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jet;

public class BillboadManager : MonoBehaviour {
    /// <summary>
    /// Non-null while a rebuild is in flight; Update starts a new one only when this is null, so at
    /// most one runs at a time.
    /// </summary>
    Coroutine m_Coroutine;
    TexturePageLoader m_TexturePages = null;    
    /// <summary>
    /// Stays null until the first rebuild finishes, then is refreshed from the first texture page
    /// at the end of each rebuild.
    /// </summary>
    Material m_mat = null;
    /// <summary>
    /// One textured quad whose four corners run bottom-left, bottom-right, top-right, top-left in
    /// its own plane, with m_uvs and m_VColour in the same order.
    /// </summary>
    public class Billboard {
        public bool m_Visible = true;
        public Vector3[] m_pos = new Vector3[4];
        public Vector2[] m_uvs = new Vector2[4];

        public Color m_Colour = Color.white;
        public Color[] m_VColour = new Color[4];

        /// <summary>
        /// Update lowers this every frame; the time used so far, m_LifeSpan minus m_LifeTime, picks
        /// the animation frame.
        /// </summary>
        public float m_LifeTime = 1.0f;
        public float m_LifeSpan = 1.0f;

        public bool m_Looping;
        private int m_NumFramesX = 1;
        private int m_NumFramesY = 1;

        List<Vector2[]> m_UVFrames = null;
        private int m_NumUVFrames = 0;

        private Quaternion m_OrientationQuat;
        private bool m_UseOrientationQuat = false;

        public bool m_CanMove;
        public bool m_AutoBillboard;
        public Vector3 m_CentrePos;
        public Vector2 m_size;
        private Vector3 m_Orientation;

        public float m_yAxisDirectionScale = 1.0f;

        public bool m_AllowZoomScale = true;
        public float m_SpawnScaleAnim = 1.0f;
        /// <summary>
        /// Only x and y are read, as the scale at zoom ratio 0 and at zoom ratio 1.
        /// </summary>
        public Vector3 m_BillboardZoomScale = new Vector2(1.0f, 2.0f);

        /// <summary>
        /// x and y are the lower corner inside the texture page, z and w the width and height; all
        /// zero when the texture name has no mapping.
        /// </summary>
        Vector4 m_uvRange;

        public Billboard(Vector3 centre, Vector2 size, string texture, float lifeTime, int numFramesX, int numFramesY, Vector3 orientation, bool looping, Color colour) {
            m_Colour = colour;
			// Corners come straight from the range, e.g. (0.5, 0, 0.25, 0.5) gives (0.5,0),
			// (0.75,0), (0.75,0.5), (0.5,0.5).
			m_uvRange = s_BillboadManager.GetUVRange(texture);
			m_uvs[0] = new Vector2(m_uvRange.x, m_uvRange.y);
			m_uvs[1] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y);
			m_uvs[2] = new Vector2(m_uvRange.x + m_uvRange.z, m_uvRange.y + m_uvRange.w);
			m_uvs[3] = new Vector2(m_uvRange.x, m_uvRange.y + m_uvRange.w);
			// m_size holds half-extents, so a 2×1 size puts the corners at ±1 across and ±0.5 up.
			size *= 0.5f;			
			m_CentrePos = centre;
			m_size = size;
            m_Orientation = orientation;
			GenerateVerts(m_Orientation, 1.0f);
			m_LifeTime = lifeTime;
			m_LifeSpan = lifeTime;
            m_NumFramesX = numFramesX;
            m_NumFramesY = numFramesY;
            m_Looping = looping;
            // BuildUVFrames must come before GenerateUVs, which indexes the frame list it fills.
            BuildUVFrames();
            GenerateUVs();
		}

        /// <summary>
        /// Once set, this rotation replaces any direction later passed to GenerateVerts, including
        /// the camera-facing one.
        /// </summary>
        public void OverrideOrientation(Quaternion orient)
        {
            m_OrientationQuat = orient;
            m_UseOrientationQuat = true;
        }

		public void GenerateVerts() {
			GenerateVerts(m_Orientation, 1.0f);
		}

		/// <summary>
		/// Quaternion.LookRotation turns local +Z toward the given direction, so the quad lies
		/// across it; scaleMod multiplies the half-extents. Vertex colours are re-copied from
		/// m_Colour here, so a colour change shows on the next vertex rebuild.
		/// </summary>
		public void GenerateVerts(Vector3 orientation, float scaleMod) {
            Quaternion rot = Quaternion.identity;
            if (m_UseOrientationQuat)
            {
                rot = m_OrientationQuat;
            }
            else
            {
                rot = Quaternion.LookRotation(orientation);
            }
            Vector2 realSize = m_size * scaleMod;
			m_pos[0] = m_CentrePos + rot * new Vector3(-realSize.x, -realSize.y, 0.0f);
			m_pos[1] = m_CentrePos + rot * new Vector3(realSize.x, -realSize.y, 0.0f);
			m_pos[2] = m_CentrePos + rot * new Vector3(realSize.x, realSize.y, 0.0f);
			m_pos[3] = m_CentrePos + rot * new Vector3(-realSize.x, realSize.y, 0.0f);

			m_VColour[0] = m_Colour;
			m_VColour[1] = m_Colour;
			m_VColour[2] = m_Colour;
			m_VColour[3] = m_Colour;            

		}

		/// <summary>
		/// Projects the last generated corners to screen space and tests the point strictly inside
		/// their bounding rectangle; a point on an edge returns false.
		/// </summary>
		public bool HitTest(Vector2 screenPos, Camera cam) {
			Vector2 minV = cam.WorldToScreenPoint(m_pos[0]);
			Vector2 maxV = cam.WorldToScreenPoint(m_pos[0]);

			for(int i = 1; i < m_pos.Length; i++) {
				Vector2 tmp = cam.WorldToScreenPoint(m_pos[i]);
				if(tmp.x < minV.x) {
					minV.x = tmp.x;
				}
				if(tmp.x > maxV.x) {
					maxV.x = tmp.x;
				}
				if(tmp.y < minV.y) {
					minV.y = tmp.y;
				}
				if(tmp.y > maxV.y) {
					maxV.y = tmp.y;
				}
			}

			if(screenPos.x > minV.x && screenPos.y > minV.y && screenPos.x < maxV.x && screenPos.y < maxV.y) {
				return true;
			}
			return false;
		}
        
        /// <summary>
        /// Frame index is floor(elapsed / (span / frameCount)); e.g. 8 frames, span 2 s, 1.3 s left
        /// gives elapsed 0.7, 0.25 s per frame, frame 2. Elapsed is capped at the span, and an
        /// index that reaches the frame count wraps to 0. Single-frame billboards keep the
        /// constructor's UVs.
        /// </summary>
        public void GenerateUVs() {
            if(m_NumFramesX <= 1 && m_NumFramesY <= 1) {
                return;
            }

            float totalSeconds = m_LifeSpan;
            float timePerUV = totalSeconds / m_NumUVFrames;
            float elapsedTime = (m_LifeSpan - m_LifeTime);
            if (elapsedTime > m_LifeSpan)
            {
                elapsedTime = m_LifeSpan;
            }
            int UVIDx = Mathf.FloorToInt(elapsedTime / timePerUV);
            if(UVIDx >= m_UVFrames.Count) {
                UVIDx = 0;
            }
            Vector2[] uvs = m_UVFrames[UVIDx];
            // Each stored frame is its lower and upper corner, expanded here into the four corners
            // in constructor order.
            m_uvs[0] = new Vector2(uvs[0].x, uvs[0].y);
            m_uvs[1] = new Vector2(uvs[1].x, uvs[0].y);
            m_uvs[2] = new Vector2(uvs[1].x, uvs[1].y);
            m_uvs[3] = new Vector2(uvs[0].x, uvs[1].y);
        }        

        /// <summary>
        /// Splits the UV range into an X-by-Y grid, rows from the highest y down and left to right
        /// in each row, so frame 0 is the top-left cell. For 2×2 on range (0,0,1,1) the lower
        /// corners are (0,0.5), (0.5,0.5), (0,0), (0.5,0), each cell 0.5 wide and high.
        /// </summary>
        void BuildUVFrames() {
            if(m_NumFramesX <= 1 && m_NumFramesY <= 1) {
                return;
            }
            m_UVFrames = new List<Vector2[]>();
            
            float Uvx = 1.0f / m_NumFramesX;
            float Uvy = 1.0f / m_NumFramesY;

            Vector2 min = new Vector2(m_uvRange.x, m_uvRange.y);
            Vector2 size = new Vector2(m_uvRange.z, m_uvRange.w);

            Vector2 UvSize = new Vector2(size.x * Uvx, size.y * Uvy);

            for(float y = m_NumFramesY - 1; y >= 0.0f; y--) {
                float uvMinY = min.y + UvSize.y * y;
                for(float x = 0.0f; x < m_NumFramesX; x++) {
                    float uvMinX = min.x + UvSize.x * x;
                    Vector2 uvMin = new Vector2(uvMinX, uvMinY);
                    m_UVFrames.Add(new Vector2[] {uvMin, uvMin + UvSize});
                }
            }

            m_NumUVFrames = m_UVFrames.Count;
        }

        /// <summary>
        /// Stored as given, as half-extents, without the constructor's halving; it takes effect at
        /// the next GenerateVerts.
        /// </summary>
        public void SetSize(Vector2 size) {
            m_size = size;
        }

	}

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; Billboard constructors and BillboardObject reach the
    /// manager through it.
    /// </summary>
    public static BillboadManager s_BillboadManager = null;

	// Meshes
	private const int c_NumMeshBuffers = 2;
	/// <summary>
	/// Two meshes are alternated so the one being refilled is not the one Update draws.
	/// </summary>
	private List<Mesh> m_Meshes = new List<Mesh>();
	
	protected Mesh m_Mesh = null;
	private Mesh m_MeshBeingUpdated = null;
	private int m_currentMesh = 0;

	/// <summary>
	/// These lists only grow; the first m_Count quads are current and later entries are left out by
	/// GetRange.
	/// </summary>
	protected List<Vector3> m_Vertices = null;
	protected List<int> m_TriIndices = null;
	protected List<Vector2> m_UVs = null;
    protected List<Color> m_VColour = null;

	private List<Billboard> m_Billboards = new List<Billboard>(200);

    /// <summary>
    /// Number of visible quads written by the last completed packing pass.
    /// </summary>
    int m_Count = 0;

	/// <summary>
	/// An unknown name yields Vector4.zero, which puts all of that billboard's UVs at (0,0).
	/// </summary>
	public Vector4 GetUVRange(string billboardTextureName) {
		TexturePageLoader.TextureMapping textureMapping = m_TexturePages.GetTextureMapping(billboardTextureName); 
		if(textureMapping == null) {
			return Vector4.zero;
		}
		return textureMapping.m_UVRange;
	}

    /// <summary>
    /// A second instance logs an error but still replaces the static reference.
    /// </summary>
    void Awake() {
        if(s_BillboadManager != null) {
            Jet.Debug.LogError("There should only be one BillboadManager instance");
        }
        s_BillboadManager = this;

        // An identity transform makes the draw matrix neutral, so billboard positions act as world
        // coordinates.
        transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;

        m_VColour = new List<Color>();
        m_Vertices = new List<Vector3>();
        m_UVs = new List<Vector2>();
        m_TriIndices = new List<int>();
    }

    public Billboard AddBillboard(Billboard b) {
        m_Billboards.Add(b);
        return b;
    }

    public void RemoveBillboard(Billboard b) {
        m_Billboards.Remove(b);
    }

    void Start() {
        m_TexturePages = GetComponent<TexturePageLoader>();        
    }

    void OnDestroy() {
        s_BillboadManager = null;
    }

    void OnDisable() {
        // Deactivation stops running coroutines, so let Update start a fresh rebuild.
        m_Coroutine = null;
    }

	/// <summary>
	/// Without a camera the pass stops before touching any billboard, leaving the buffers and
	/// m_Count as they were. The loop runs backward so RemoveAt(i) does not skip an element, and it
	/// yields whenever i is a multiple of 500, spreading large lists over frames.
	/// </summary>
	public IEnumerator UpdateBillboardMeshData() {
		if(CameraController.GetInstance() == null) {
			yield break;
		}
		Camera Cam = CameraController.GetInstance().GetCamera();
		if(Cam == null) {
			yield break;
		}
		if(Cam.transform == null) {
			yield break;
		}

        Vector3 campPos = Cam.transform.position;
		float zoom = CameraController.GetInstance().GetZoomRatio();
		for(int i = m_Billboards.Count - 1; i >= 0;  i--) {
            if(i % 500 == 0) {
                yield return null;
            }
			Billboard b = m_Billboards[i];
			b.GenerateUVs();
            // Growth is 2.5 per second capped at 1, so a billboard starting at 0 reaches full size
            // after 0.4 s of accumulated deltaTime.
            bool scaleAnim = b.m_SpawnScaleAnim < 1.0f;
            if(scaleAnim) {
                b.m_SpawnScaleAnim += Time.deltaTime * 2.5f;
                if(b.m_SpawnScaleAnim > 1.0f) {
                    b.m_SpawnScaleAnim = 1.0f;
                }
            }
			if(b.m_AutoBillboard) {
				// Points the quad toward the camera position; m_yAxisDirectionScale of 0 drops the
				// vertical part so the quad stays upright.
				Vector3 orientation = (campPos - b.m_CentrePos).normalized;
				orientation.y *= b.m_yAxisDirectionScale;
				if(b.m_AllowZoomScale) {
					// Mathf.Lerp clamps the zoom ratio to 0..1; with the default (1, 2) a ratio of
					// 0.5 gives scale 1.5.
					float zoomScaleProgress = Mathf.Lerp(b.m_BillboardZoomScale.x, b.m_BillboardZoomScale.y, zoom);
					b.GenerateVerts(orientation, zoomScaleProgress * b.m_SpawnScaleAnim);
				} else {
					b.GenerateVerts(orientation, b.m_SpawnScaleAnim);
				}
			} else if(b.m_CanMove) {
                b.GenerateVerts();
            }

			// Looping billboards restart their lifetime, and with it the animation from frame 0;
			// others are removed.
			if(b.m_LifeTime < 0.0f) {
				if(b.m_Looping) {
					b.m_LifeTime = b.m_LifeSpan;
				} else {
					m_Billboards.RemoveAt(i);
				}
			}
		}

        m_Count = 0;

        // Hidden billboards take no slot, so visible quads stay packed. Existing slots are
        // overwritten, and index entries are appended only when a new slot is created because slot
        // n always uses the same six indices.
        foreach(Billboard b in m_Billboards) {
            if(!b.m_Visible) {
                continue;
            }
			if(m_Count * 4 < m_Vertices.Count) {
				// Corners go in reversed, so slot 0 holds corner 3 and slot 3 holds corner 0,
				// matching the index pattern below.
				m_Vertices[m_Count * 4] = b.m_pos[3];
				m_Vertices[m_Count * 4 + 1] = b.m_pos[2];
				m_Vertices[m_Count * 4 + 2] = b.m_pos[1];
				m_Vertices[m_Count * 4 + 3] = b.m_pos[0];
				m_UVs[m_Count * 4] = b.m_uvs[3];
				m_UVs[m_Count * 4 + 1] = b.m_uvs[2];
				m_UVs[m_Count * 4 + 2] = b.m_uvs[1];
				m_UVs[m_Count * 4 + 3] = b.m_uvs[0];
				m_VColour[m_Count * 4] = b.m_VColour[3];
				m_VColour[m_Count * 4 + 1] = b.m_VColour[2];
				m_VColour[m_Count * 4 + 2] = b.m_VColour[1];
				m_VColour[m_Count * 4 + 3] = b.m_VColour[0];
			} else {
				m_Vertices.Add(b.m_pos[3]);
				m_Vertices.Add(b.m_pos[2]);
				m_Vertices.Add(b.m_pos[1]);
				m_Vertices.Add(b.m_pos[0]);
				m_UVs.Add(b.m_uvs[3]);
				m_UVs.Add(b.m_uvs[2]);
				m_UVs.Add(b.m_uvs[1]);
				m_UVs.Add(b.m_uvs[0]);
				m_VColour.Add(b.m_VColour[3]);
				m_VColour.Add(b.m_VColour[2]);
				m_VColour.Add(b.m_VColour[1]);
				m_VColour.Add(b.m_VColour[0]);
				m_TriIndices.Add(m_Count * 4);
				m_TriIndices.Add(m_Count * 4 + 3);
				m_TriIndices.Add(m_Count * 4 + 2);
				m_TriIndices.Add(m_Count * 4);
				m_TriIndices.Add(m_Count * 4 + 2);
				m_TriIndices.Add(m_Count * 4 + 1);
			}
            m_Count++;
        }
    }

    /// <summary>
    /// Nothing is built or drawn until a texture page is loaded; until then this only requests
    /// loading.
    /// </summary>
    void Update() {
        if(!m_TexturePages.AreAnyTexturePagesLoaded()) {
            m_TexturePages.LoadTexturePages();
            return;
        }

        if(m_Meshes.Count < c_NumMeshBuffers) {
            while(m_Meshes.Count < c_NumMeshBuffers) {
                m_Meshes.Add(new Mesh());
            }
        }

		// Lifetimes fall every frame even while a rebuild is still yielding.
		for(int i = m_Billboards.Count - 1; i >= 0;  i--) {
			Billboard b = m_Billboards[i];
			b.m_LifeTime -= Time.deltaTime;
        }        

        if(m_Coroutine == null) {
            m_Coroutine = StartCoroutine(UpdateRoutine());
        }

        if(m_Mesh != null) {
            // Graphics.DrawMesh draws for the current frame only, so the last finished mesh is
            // submitted again every frame.
            Graphics.DrawMesh(m_Mesh, transform.localToWorldMatrix, m_mat, gameObject.layer);
        }
    }

    /// <summary>
    /// Takes the next mesh round-robin, runs the packing pass as a nested coroutine and waits one
    /// more frame before publishing.
    /// </summary>
    IEnumerator UpdateRoutine() {
        m_MeshBeingUpdated = m_Meshes[m_currentMesh];
        m_currentMesh++;
        if(m_currentMesh >= m_Meshes.Count) {
            m_currentMesh = 0;
        }

        yield return UpdateBillboardMeshData();
        yield return null;

		// Clearing first lets a smaller vertex array be assigned without conflicting with the old
		// triangle indices.
		m_MeshBeingUpdated.Clear();

        m_mat = m_TexturePages.GetFirstTexturePage().m_Material;
        m_MeshBeingUpdated.vertices = m_Vertices.GetRange(0, m_Count * 4).ToArray();
        m_MeshBeingUpdated.colors = m_VColour.GetRange(0, m_Count * 4).ToArray();
        m_MeshBeingUpdated.uv = m_UVs.GetRange(0, m_Count * 4).ToArray();
        // Six indices per quad, against four vertices, UVs and colours.
        m_MeshBeingUpdated.triangles = m_TriIndices.GetRange(0, m_Count * 6).ToArray();

        m_Mesh = m_MeshBeingUpdated;
        m_Coroutine = null;
    }
}
