/*
 * Animates a square sea surface as a grid mesh whose vertex heights are recomputed from scrolling
 * Perlin noise and a radial sine term, then pushed to the MeshFilter. On its first frame Update
 * starts the Init coroutine, which builds two SeaState meshes with identical jittered layouts and
 * a height-map texture. After that, Update starts ProcessWaves about every 0.05 seconds whenever
 * no run is pending. Each run switches m_CurrentSeaState to the other SeaState and writes heights,
 * then normals, over three frames. Only then does it assign that mesh, so the two states alternate
 * as front and back buffers. Wave tuning lives in static fields shared by all instances and
 * round-trips through Serialize and DeSerialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))] // Ensure that this script MUST have a MeshFilter.
public class ClothWaterPlane : MonoBehaviour
{
    /// <summary>
    /// Vertices per grid side, so each SeaState holds 50 × 50 = 2500 vertices laid out x-major.
    /// Init sizes every array from it, so it must not change once Init has run.
    /// </summary>
    protected static int m_VertsWide = 50; // The number of vertices per side of the sea mesh

    // Wave height profiles
    float m_FPSTimer = 0;
    /// <summary>
    /// Minimum gap in seconds between wave recalculations, allowing at most 20 runs per second.
    /// </summary>
    float m_UpdateFrequency = 0.05f;
    /// <summary>
    /// For the default 200-unit size, Init sets this to (+100, 0, +100) and m_BR to (-100, 0,
    /// -100). positionToUV, GetHeightForUV and GetWaterHeight map between grid coordinates and
    /// positions through these two corners.
    /// </summary>
    Vector3 m_TL = new Vector3();
    Vector3 m_BR = new Vector3();
    private static float s_WaveFreq1 = 5.6f;
    private static float s_SinTileX = 22f;
    private static float s_SinTileZ = 25f;
    /// <summary>
    /// Rate of m_ScaledTimer relative to real time; at 0.1 the scaled timer gains one unit per ten
    /// seconds.
    /// </summary>
    private static float s_TimeScale = 0.1f;

    private static bool s_PerlinEnabled = true;
    private static bool s_SinWavesEnabled = true;

    private static float s_PerlinInfluence = 1f;
    private static float s_PerlinTileX = 20.3f;
    private static float s_PerlinTileZ = 20.3f;
    private static float s_PerlinSpeed1 = 7.29f;
    private static float s_PerlinSpeed2 = 8.2f;

    /// <summary>
    /// Every vertex height starts from this value before the Perlin and sine terms are added.
    /// </summary>
    private static float m_WaveMin = 0.2f; //value added to current position of a wave if on the lowest part of the curve

    private float m_Timer;
    private float m_ScaledTimer;
    /// <summary>
    /// When the random-change timer expires, ProcessWaves picks a new target for s_WaveMax
    /// uniformly in this range.
    /// </summary>
    private static float s_WaveMaxRangeMin = 2.65f;
    private static float s_WaveMaxRangeMax = 2.75f;
    /// <summary>
    /// Range in seconds for how long each blend toward a new s_WaveMax target lasts.
    /// </summary>
    private static float s_RandomChangeTimerMin = 0.3f;
    private static float s_RandomChangeTimerMax = 0.5f;
    private static float s_FoamBias = 5.5f;
    /// <summary>
    /// Amplitude multiplier for both wave terms. It starts at 1.21, and every ProcessWaves run
    /// overwrites it by blending toward a random target, so a value set directly lasts only until
    /// the next run.
    /// </summary>
    private static float s_WaveMax = 1.21f;
    private static float s_HeightMapRange = 2f;
    /// <summary>
    /// Has no initializer, so it starts at zero and the sine term adds nothing to heights until
    /// DeSerialize supplies a value.
    /// </summary>
    private static float s_SinInfluence;
    /// <summary>
    /// Counts down in Update and is refilled by ProcessWaves once it goes negative.
    /// m_RandomChangeTime keeps the full duration, so the ratio of the two gives the blend
    /// fraction.
    /// </summary>
    private float m_RandomChangeTimer = 0;
    private float m_RandomChangeTime = 0;
    private float m_WaveMaxFrom = 1f;
    private float m_WaveMaxTo = 1f;
    float m_Size = 200f;

    float _FPS = 15; // Frames per second to display.
    bool m_Init;

    /// <summary>
    /// One complete buffer of mesh data; Init creates two and ProcessWaves alternates between them.
    /// Arrays are indexed x * m_VertsWide + z, so (2, 3) is element 103.
    /// </summary>
    public class SeaState
    {
        public Vector2[] m_uv;
        public Vector3[] m_verts; //List of all vertexes
        public Vector3[] m_normals;
        public int[] m_Indices; // All the indexes to vertexes used in drawing

        public Mesh m_Mesh;

        /// <summary>
        /// Only y changes, so the jittered x and z chosen in Init survive every wave update.
        /// </summary>
        public void SetHeight(int x, int z, float height)
        {
            m_verts[x * m_VertsWide + z].y = height;
        }

        public float GetHeight(int x, int z)
        {
            return m_verts[x * m_VertsWide + z].y;
        }

        public void SetNormal(int x, int z, Vector3 n)
        {
            m_normals[x * m_VertsWide + z] = n;
        }
    }

    /// <summary>
    /// Holds two states after Init; m_CurrentSeaState indexes the one most recently chosen by
    /// ProcessWaves.
    /// </summary>
    List<SeaState> m_SeaStates = new List<SeaState>();
    MeshFilter m_MeshFilter;
    float m_QuadSize = 11;
    Texture2D m_Texture;
    int m_CurrentSeaState;

    /// <summary>
    /// Set in Start, so with several instances the one whose Start ran last is returned.
    /// </summary>
    static ClothWaterPlane s_Instance;

    /// <summary>
    /// Non-null while a ProcessWaves run is pending; Update starts a new run only when it is null.
    /// </summary>
    private Coroutine m_Coroutine;
    /// <summary>
    /// Non-null while Init is running; IsLoading and Update both test it.
    /// </summary>
    private Coroutine m_InitCoroutine;

    public static ClothWaterPlane GetInstance()
    {
        return s_Instance;
    }

    /// <summary>
    /// Writes fifteen of the static tuning values under their field names. s_WaveMax, the two
    /// enable flags and s_HeightMapRange are not included.
    /// </summary>
    public JObject Serialize()
    {
        JObject obj = new JObject
        {
            {"s_WaveMaxRangeMin", s_WaveMaxRangeMin},
            {"s_WaveMaxRangeMax", s_WaveMaxRangeMax},
            {"s_RandomChangeTimerMin", s_RandomChangeTimerMin},
            {"s_RandomChangeTimerMax", s_RandomChangeTimerMax},
            {"s_PerlinInfluence", s_PerlinInfluence},
            {"s_PerlinTileX", s_PerlinTileX},
            {"s_PerlinTileZ", s_PerlinTileZ},
            {"s_PerlinSpeed1", s_PerlinSpeed1},
            {"s_PerlinSpeed2", s_PerlinSpeed2},
            {"s_SinInfluence", s_SinInfluence},
            {"s_WaveFreq1", s_WaveFreq1},
            {"s_SinTileX", s_SinTileX},
            {"s_SinTileZ", s_SinTileZ},
            {"s_FoamBias", s_FoamBias},
            {"s_TimeScale", s_TimeScale}
        };

        return obj;
    }

    /// <summary>
    /// Reads the same keys Serialize writes, and any missing key keeps its current value. Because
    /// the fields are static, the values apply to every instance at once.
    /// </summary>
    public void DeSerialize(JToken data)
    {
        if (data["s_WaveMaxRangeMin"] != null)
            s_WaveMaxRangeMin = (float)data["s_WaveMaxRangeMin"];
        if (data["s_WaveMaxRangeMax"] != null)
            s_WaveMaxRangeMax = (float)data["s_WaveMaxRangeMax"];
        if (data["s_RandomChangeTimerMin"] != null)
            s_RandomChangeTimerMin = (float)data["s_RandomChangeTimerMin"];
        if (data["s_RandomChangeTimerMax"] != null)
            s_RandomChangeTimerMax = (float)data["s_RandomChangeTimerMax"];
        if (data["s_PerlinInfluence"] != null)
            s_PerlinInfluence = (float)data["s_PerlinInfluence"];
        if (data["s_PerlinTileX"] != null)
            s_PerlinTileX = (float)data["s_PerlinTileX"];
        if (data["s_PerlinTileZ"] != null)
            s_PerlinTileZ = (float)data["s_PerlinTileZ"];
        if (data["s_PerlinSpeed1"] != null)
            s_PerlinSpeed1 = (float)data["s_PerlinSpeed1"];
        if (data["s_PerlinSpeed2"] != null)
            s_PerlinSpeed2 = (float)data["s_PerlinSpeed2"];
        if (data["s_SinInfluence"] != null)
            s_SinInfluence = (float)data["s_SinInfluence"];
        if (data["s_WaveFreq1"] != null)
            s_WaveFreq1 = (float)data["s_WaveFreq1"];
        if (data["s_SinTileX"] != null)
            s_SinTileX = (float)data["s_SinTileX"];
        if (data["s_SinTileZ"] != null)
            s_SinTileZ = (float)data["s_SinTileZ"];
        if (data["s_FoamBias"] != null)
            s_FoamBias = (float)data["s_FoamBias"];
        if (data["s_TimeScale"] != null)
            s_TimeScale = (float)data["s_TimeScale"];
    }

    /// <summary>
    /// True from the frame Update starts Init until Init finishes.
    /// </summary>
    public bool IsLoading()
    {
        return m_InitCoroutine != null;
    }

    //Calculate the position and normal for each vertex
    public void Update()
    {
        // Nothing else runs while Init is loading, so the timers do not advance during loading.
        if (m_InitCoroutine != null)
        {
            return;
        }

        if (!m_Init)
        {
            // StartCoroutine runs Init up to its first yield before returning. Init yields before
            // it clears m_InitCoroutine, so the handle stored here is the one Init later sets to
            // null.
            m_InitCoroutine = StartCoroutine(Init());
            m_Init = true;
            return;
        }

        // m_Timer drives the foam at real speed, m_ScaledTimer drives the waves at s_TimeScale
        // speed, and m_RandomChangeTimer counts down the current amplitude blend.
        m_FPSTimer += Time.deltaTime;
        m_Timer += Time.deltaTime;
        m_ScaledTimer += Time.deltaTime * s_TimeScale;
        m_RandomChangeTimer -= Time.deltaTime;

        if (m_FPSTimer > m_UpdateFrequency)
        {
            // Only one ProcessWaves runs at a time. While one is pending, m_FPSTimer keeps
            // growing, so the next run starts on the first frame after it finishes.
            if (m_Coroutine == null)
            {
                m_FPSTimer = 0;
                // ProcessWaves yields before it sets m_Coroutine to null, so this assignment
                // happens first and the later null clears this handle.
                m_Coroutine = StartCoroutine(ProcessWaves());
            }
        }

        // The foam value swings between -1 and 1 once every 2π seconds of real time, independent
        // of s_TimeScale.
        GetComponent<Renderer>().material.SetFloat("_FoamTime", Mathf.Sin(m_Timer));
        GetComponent<Renderer>().material.SetFloat("_FoamBias", s_FoamBias);
    }

    /// <summary>
    /// Bakes a 1024 × 1024 greyscale map of terrain height over the sea area, used when no prebuilt
    /// texture loads. Pixel (x, z) samples GetHeightForUV at (x/1024, z/1024).
    /// </summary>
    void BuildTexture()
    {
        int size = 1024;

        m_Texture = new Texture2D(size, size, TextureFormat.ARGB32, false);

        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                float height = GetHeightForUV(x / (float)size, z / (float)size);
                m_Texture.SetPixel(x, z, new Color(height, height, height));
            }
        }

        m_Texture.Apply();

        // Two blur passes with different settings run first. Each pixel then keeps the brighter of
        // the blurred and original values, so bright areas only spread outward and no original
        // value is lowered.
        Blur blur = new Blur();
        Texture2D blurred;

        blurred = blur.FastBlur(m_Texture, 1, 2);
        blurred = blur.FastBlur(blurred, 3, 3);

        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                float b = Mathf.Max(blurred.GetPixel(x, z).r, m_Texture.GetPixel(x, z).r);
                m_Texture.SetPixel(x, z, new Color(b, b, b));
            }
        }

        m_Texture.Apply();

        GetComponent<Renderer>().material.mainTexture = m_Texture;

        m_Coroutine = null;
    }

    /// <summary>
    /// Builds the two SeaState buffers over several frames. It yields once after setup, again after
    /// each state's vertices, and again after each finished state.
    /// </summary>
    IEnumerator Init()
    {
        m_Init = true;
        List<Vector2> uv = new List<Vector2>();
        List<Vector3> normals = new List<Vector3>();
        List<float> surf = new List<float>();

        Dictionary<Vector3, Vector3> offsetPositions = new Dictionary<Vector3, Vector3>();

        Vector2 uv1 = new Vector2(1, 1);
        Vector3 normal = new Vector3(0, 1, 0);
        // With m_Size 200 and 50 vertices per side, each quad is 4 units. Vertices run from -100
        // to 96 on each axis because 50 vertices span 49 quads.
        m_QuadSize = m_Size / m_VertsWide; //This is the dimension of each quad on our mesh which consists of 4 points.
        float offset = -m_Size * 0.5f;
        Vector3 vOffset = new Vector3(offset, 0, offset);

        // m_TL becomes (+100, 0, +100) and m_BR becomes (-100, 0, -100), the opposite of the
        // offset.
        m_TL = -vOffset;
        m_BR = vOffset;

        yield return null;

        // Builds states until the list holds two. Both share the offsetPositions cache, so their
        // vertex x and z match exactly and ProcessWaves can swap meshes without the grid shifting.
        while (m_SeaStates.Count < 2)
        {
            SeaState ss = new SeaState();

            ss.m_Mesh = new Mesh();

            ss.m_verts = new Vector3[m_VertsWide * m_VertsWide];
            ss.m_Indices = new int[m_VertsWide * m_VertsWide * 6]; //Two triangles for each quad.

            uv.Clear();
            normals.Clear();

            //Build the vertex arrays
            for (int x = 0; x < m_VertsWide; x++)
            {
                for (int z = 0; z < m_VertsWide; z++)
                {
                    Vector3 pos = new Vector3(x * m_QuadSize, 0, z * m_QuadSize) + vOffset;
                    // Grid points are moved by up to a quarter quad (±1 unit) on x and z; the
                    // cache hands the second state the same offsets.
                    pos = GetOffsetPos(offsetPositions, pos);

                    ss.m_verts[(x * m_VertsWide) + z] = pos;
                    normals.Add(normal);

                    // UV comes from the jittered position; unjittered, x = -100 gives u = 0 and x
                    // = 96 gives u = 0.98.
                    uv.Add(positionToUV(pos));
                }
            }

            yield return null;

            int index = 0;
            //Generate the indicies that describe each quad on our mesh.
            for (int x = 0; x < m_VertsWide - 1; x++)
            {
                for (int z = 0; z < m_VertsWide - 1; z++)
                {
                    // With W = m_VertsWide, each quad with lower-left vertex q becomes triangles
                    // (q, q+1, q+W) and (q+1, q+W+1, q+W); for q = 0 that is (0, 1, 50) and (1,
                    // 51, 50). The loops stop one short because the last row and column have no
                    // quad beyond them.
                    int q = (x * m_VertsWide) + z;

                    ss.m_Indices[index] = (short)(q); //First tri.
                    ss.m_Indices[index + 1] = (short)((q) + 1);
                    ss.m_Indices[index + 2] = (short)((q) + m_VertsWide);
                    ss.m_Indices[index + 3] = (short)((q) + 1); //Second tri.
                    ss.m_Indices[index + 4] = (short)(q + m_VertsWide + 1);
                    ss.m_Indices[index + 5] = (short)(q + m_VertsWide);
                    index += 6;
                }
            }

            ss.m_normals = normals.ToArray();
            ss.m_uv = uv.ToArray();


            // The SeaState keeps these arrays, so ProcessWaves can edit them in place and reassign
            // them to the mesh.
            ss.m_Mesh.vertices = ss.m_verts; //Vertices.
            ss.m_Mesh.triangles = ss.m_Indices; //Indicies.
            ss.m_Mesh.uv = ss.m_uv;
            ss.m_Mesh.normals = ss.m_normals;

            m_SeaStates.Add(ss);

            yield return null;
        }

        // Shows state 0 first, since m_CurrentSeaState is still 0; the first ProcessWaves run then
        // writes state 1.
        m_MeshFilter.mesh = m_SeaStates[m_CurrentSeaState].m_Mesh;

        // A height-map texture loaded from Resources by scene is preferred; BuildTexture bakes one
        // only when none loads.
        if (m_Texture == null)
        {
            m_Texture = Resources.Load<Texture2D>(GetTexturePath());
            if(m_Texture == null)
            {
                BuildTexture();
            }
            else
            {
                GetComponent<Renderer>().material.mainTexture = m_Texture;
            }
        }

        // Clearing both handles lets Update start ProcessWaves on later frames.
        m_InitCoroutine = null;
        m_Coroutine = null;

    }

    IEnumerator ProcessWaves()
    {
        // Once the blend has run out, start a new one from the current s_WaveMax toward a random
        // target. By default it lasts a random 0.3 to 0.5 seconds.
        if (m_RandomChangeTimer < 0)
        {
            m_RandomChangeTimer = m_RandomChangeTime = UnityEngine.Random.Range(s_RandomChangeTimerMin, s_RandomChangeTimerMax);

            m_WaveMaxFrom = s_WaveMax;
            m_WaveMaxTo = UnityEngine.Random.Range(s_WaveMaxRangeMin, s_WaveMaxRangeMax);
        }

        // The fraction m_RandomChangeTimer / m_RandomChangeTime falls from 1 to 0 as Update counts
        // down, moving s_WaveMax from its old value to the target. Example: from 1.21 to 2.7 over
        // 0.4 s with 0.1 s left gives t = 0.25 and s_WaveMax = 2.7 + (1.21 - 2.7) × 0.25 ≈ 2.33.
        // Lerp clamps t, so a timer below zero holds the target.
        s_WaveMax = Mathf.Lerp(m_WaveMaxTo, m_WaveMaxFrom, m_RandomChangeTimer / m_RandomChangeTime);

        SeaState previousState = m_SeaStates[m_CurrentSeaState];
        // Switches to the other buffer, so the index alternates 0, 1, 0. The mesh on screen stays
        // the old one until this run ends.
        m_CurrentSeaState++;

        if (m_CurrentSeaState >= m_SeaStates.Count)
        {
            m_CurrentSeaState = 0;
        }

        SeaState currentState = m_SeaStates[m_CurrentSeaState];

        //Calculate the heights of each vertex.
        //Loop through each vertex.
        
        float perlinMotionX = m_ScaledTimer * s_PerlinSpeed1;
        // Both Perlin coordinates scroll with the scaled timer at different speeds, so the noise
        // pattern drifts diagonally.
        float perlinMotionZ = m_ScaledTimer * s_PerlinSpeed2;
        float sinWaveTimer = m_ScaledTimer * s_WaveFreq1;

        float offset = -m_Size * 0.5f;
        Vector3 vOffset = new Vector3(offset, 0, offset);

        for (int x = 0; x < m_VertsWide; x++)
        {
            for (int z = 0; z < m_VertsWide; z++)
            {
                // u and v come from the grid index, not the jittered position, so they run from 0
                // to 0.98 in steps of 0.02.
                float u = (float)(x) / m_VertsWide;
                float v = (float)(z) / m_VertsWide;

                // The unjittered grid position feeds only the sine term; the vertex keeps its
                // jittered x and z.
                Vector3 pos = new Vector3(x * m_QuadSize, 0, z * m_QuadSize) + vOffset;

                // Height = 0.2 + s_WaveMax × perlin × s_PerlinInfluence + s_WaveMax × sin(phase) ×
                // s_SinInfluence.
                float height = m_WaveMin;

                if(s_PerlinEnabled)
                {
                    float perlin = Mathf.PerlinNoise(u * s_PerlinTileX + perlinMotionX, v * s_PerlinTileZ + perlinMotionZ);
                    height += s_WaveMax * perlin * s_PerlinInfluence;
                }

                if(s_SinWavesEnabled)
                {
                    // The phase depends on squared distance from the grid centre, so crests form
                    // rings around it. For the corner vertex (-100, -100), sqrMagnitude is 20000.
                    float sinWave = Mathf.Sin(sinWaveTimer + (s_SinTileX * (pos.sqrMagnitude)));
                    height += s_WaveMax * sinWave * s_SinInfluence;
                }

                currentState.SetHeight(x, z, height);
            }
        }

        // Yielding spreads the work over frames. This state's mesh is not shown and its arrays are
        // not assigned to it until the last step, so no half-updated surface is drawn.
        yield return null;

        Vector3 surfaceNormal = new Vector3(0, 1, 0);
        Vector3 dirA = new Vector3(); //Direction of normal along the u.
        Vector3 dirB = new Vector3(); //Direction of normal along the y.
        //Loop through each vertex.
        for (int x = 0; x < m_VertsWide; x++)
        {
            for (int z = 0; z < m_VertsWide; z++)
            {
                int u = x;
                int v = z;

                // A is the next x index and D the next z index, each clamped to the last row or
                // column.
                int A = u + 1;
                int B = u - 1;
                int C = v - 1;
                int D = v + 1;

                if (A < 0)
                    A = 0;
                if (B < 0)
                    B = 0;
                if (C < 0)
                    C = 0;
                if (D < 0)
                    D = 0;

                if (A > m_VertsWide - 1)
                    A = m_VertsWide - 1;
                if (B > m_VertsWide - 1)
                    B = m_VertsWide - 1;
                if (C > m_VertsWide - 1)
                    C = m_VertsWide - 1;
                if (D > m_VertsWide - 1)
                    D = m_VertsWide - 1;

                Vector3 P = currentState.m_verts[(u * m_VertsWide) + v];
                Vector3 U = currentState.m_verts[(A * m_VertsWide) + v];
                Vector3 V = currentState.m_verts[(u * m_VertsWide) + D];

                // The normal is the cross product of the edges to the +x and +z neighbours.
                // Ignoring jitter, a flat patch gives dirA = (-4, 0, 0) and dirB = (0, 0, -4),
                // whose cross is (0, -16, 0), that is y = -1 after normalising; hence the sign
                // flip below.
                dirA = P - U;
                dirB = P - V;

                //Calculate the normal of the surface.
                surfaceNormal = Vector3.Cross(dirA, dirB).normalized;

                if (surfaceNormal.y < 0)
                    surfaceNormal.y *= -1;

                // This clamp runs after normalising, so the result is not unit length when it
                // applies. On the last row or column the clamped neighbour is the vertex itself,
                // one edge is zero, and the cross product normalises to zero. The stored normal
                // then becomes (0, 0.85, 0).
                surfaceNormal.y = Mathf.Clamp(surfaceNormal.y, 0.85f, 1);

                currentState.SetNormal(u, v, surfaceNormal);
            }
        }
        yield return null;

        // Reassigning the arrays uploads the new heights and normals, and swapping the mesh filter
        // makes this buffer visible. The other state is then free for the next run.
        currentState.m_Mesh.normals = currentState.m_normals;
        currentState.m_Mesh.vertices = currentState.m_verts; //Vertices.

        m_MeshFilter.mesh = currentState.m_Mesh;

        m_Coroutine = null;

    }

    /// <summary>
    /// Same buffering and amplitude blending as ProcessWaves, but with a different height formula
    /// and normal stencil.
    /// </summary>
    IEnumerator ProcessWavesV1()
    {
        if (m_RandomChangeTimer < 0)
        {
            m_RandomChangeTimer = m_RandomChangeTime = UnityEngine.Random.Range(s_RandomChangeTimerMin, s_RandomChangeTimerMax);

            m_WaveMaxFrom = s_WaveMax;
            m_WaveMaxTo = UnityEngine.Random.Range(s_WaveMaxRangeMin, s_WaveMaxRangeMax);
        }

        s_WaveMax = Mathf.Lerp(m_WaveMaxTo, m_WaveMaxFrom, m_RandomChangeTimer / m_RandomChangeTime);

        SeaState previousState = m_SeaStates[m_CurrentSeaState];
        m_CurrentSeaState++;

        if (m_CurrentSeaState >= m_SeaStates.Count)
        {
            m_CurrentSeaState = 0;
        }

        SeaState currentState = m_SeaStates[m_CurrentSeaState];

        //Calculate the heights of each vertex.
        //Loop through each vertex.

        float perlinMotionX = m_ScaledTimer * s_PerlinSpeed1;
        float perlinMotionZ = m_ScaledTimer * s_PerlinSpeed2;
        for (int x = 0; x < m_VertsWide; x++)
        {
            for (int z = 0; z < m_VertsWide; z++)
            {
                float u = (float)(x) / m_VertsWide;
                float v = (float)(z) / m_VertsWide;

                float height = m_WaveMin;

                if(s_PerlinEnabled)
                {
                    float perlin = Mathf.PerlinNoise(u * s_PerlinTileX + perlinMotionX, v * s_PerlinTileZ + perlinMotionZ);
                    // For noise in 0..1, Lerp(0, s_WaveMax, perlin) equals s_WaveMax × perlin.
                    height += Mathf.Lerp(0.0f, s_WaveMax, perlin) * s_PerlinInfluence;
                }

                if(s_SinWavesEnabled)
                {
                    // Abs keeps this sine term in 0..1, and it varies with u and v separately
                    // rather than with distance from the centre.
                    float sinWave = Mathf.Abs(Mathf.Sin((m_ScaledTimer * s_WaveFreq1) + Mathf.Sin(u * s_SinTileX) + Mathf.Sin(v * s_SinTileZ)));
                    height += Mathf.Lerp(0.0f, s_WaveMax, sinWave) * s_SinInfluence;
                }

                currentState.SetHeight(x, z, height);
            }
        }

        yield return null;

        Vector3 surfaceNormal = new Vector3(0, 1, 0);
        Vector3 dirA = new Vector3(); //Direction of normal along the u.
        Vector3 dirB = new Vector3(); //Direction of normal along the y.
        //Loop through each vertex.
        for (int x = 0; x < m_VertsWide; x++)
        {
            for (int z = 0; z < m_VertsWide; z++)
            {
                int u = x;
                int v = z;

                int A = u + 1;
                int B = u - 1;
                int C = v - 1;
                int D = v + 1;

                if (A < 0)
                    A = 0;
                if (B < 0)
                    B = 0;
                if (C < 0)
                    C = 0;
                if (D < 0)
                    D = 0;

                if (A > m_VertsWide - 1)
                    A = m_VertsWide - 1;
                if (B > m_VertsWide - 1)
                    B = m_VertsWide - 1;
                if (C > m_VertsWide - 1)
                    C = m_VertsWide - 1;
                if (D > m_VertsWide - 1)
                    D = m_VertsWide - 1;

                Vector3 P = currentState.m_verts[(u * m_VertsWide) + v];
                // This variant uses the diagonal neighbours (x+1, z-1) and (x-1, z+1), clamped to
                // the grid. It clamps the normal's y to 0.75 instead of 0.85.
                Vector3 U = currentState.m_verts[(A * m_VertsWide) + C];
                Vector3 V = currentState.m_verts[(B * m_VertsWide) + D];

                dirA = P - U;
                dirB = P - V;

                //Calculate the normal of the surface.
                surfaceNormal = Vector3.Cross(dirA, dirB).normalized;

                if (surfaceNormal.y < 0)
                    surfaceNormal.y *= -1;

                surfaceNormal.y = Mathf.Clamp(surfaceNormal.y, 0.75f, 1);

                currentState.SetNormal(u, v, surfaceNormal);
            }
        }
        yield return null;

        currentState.m_Mesh.normals = currentState.m_normals;
        currentState.m_Mesh.vertices = currentState.m_verts; //Vertices.

        m_MeshFilter.mesh = currentState.m_Mesh;

        m_Coroutine = null;
    }

    /// <summary>
    /// Scans all vertices of the current state for the smallest squared distance to pos; on a tie
    /// the earlier vertex wins. The returned normal is Cross((1,0,0), n), a tangent perpendicular
    /// to the x axis rather than the vertex normal: for n = (0,1,0) it gives (0,0,1).
    /// </summary>
    public void GetNearestVertex(Vector3 pos, ref Vector3 vert, ref Vector3 normal)
    {
        float sqrMag = float.MaxValue;

        for (int i = 0; i < m_SeaStates[m_CurrentSeaState].m_verts.Length; i++)
        {
            float nextDist = (pos - m_SeaStates[m_CurrentSeaState].m_verts[i]).sqrMagnitude;

            if (nextDist < sqrMag)
            {
                sqrMag = nextDist;
                vert = m_SeaStates[m_CurrentSeaState].m_verts[i];
                normal = Vector3.Cross(new Vector3(1, 0, 0), m_SeaStates[m_CurrentSeaState].m_normals[i]);
            }
        }
    }

    /// <summary>
    /// Returns a cached jittered copy of a grid point, creating it on first request with x and z
    /// each moved by up to a quarter of m_QuadSize. The key is the exact unjittered position, so a
    /// grid point computed the same way always gets the same jitter.
    /// </summary>
    private Vector3 GetOffsetPos(Dictionary<Vector3, Vector3> offsetPositions, Vector3 pos)
    {
        if (offsetPositions.ContainsKey(pos))
        {
            return offsetPositions[pos];
        }

        Vector3 offsetPos = pos;
        offsetPos.x += UnityEngine.Random.Range(-m_QuadSize * 0.25f, m_QuadSize * 0.25f);
        offsetPos.z += UnityEngine.Random.Range(-m_QuadSize * 0.25f, m_QuadSize * 0.25f);
        offsetPositions[pos] = offsetPos;

        return offsetPos;
    }

    /// <summary>
    /// Maps a position to 0..1 across the area between m_TL and m_BR. For the default size u =
    /// (pos.x + 100) / 200, so x = 0 gives 0.5; positions outside the area give values outside
    /// 0..1.
    /// </summary>
    public Vector2 positionToUV(Vector3 pos)
    {
        float lengthX = m_BR.x - m_TL.x;
        float length = m_BR.z - m_TL.z;
        Vector3 dist = m_BR - pos;

        float u = dist.x / lengthX;
        float v = dist.z / length;

        return new Vector2(u, v);
    }

    /// <summary>
    /// Reverses that mapping, where x = 0 gives -100 and x = 1 gives +100, and samples the terrain
    /// there. Negative heights become 0 and the rest are divided by s_HeightMapRange, so a terrain
    /// height of 1 becomes 0.5.
    /// </summary>
    public float GetHeightForUV(float x, float z)
    {
        float posX = Mathf.Lerp(m_BR.x, m_TL.x, x);
        float posZ = Mathf.Lerp(m_BR.z, m_TL.z, z);

        float height = GetTerrainHeight(posX, posZ);
        if (height < 0)
        {
            height = 0;
        }

        height /=  s_HeightMapRange;

        return height;
    }

    public float GetTerrainHeight(float xPos, float zPos)
    {
        return WorldUtils.GetTerrainHeight(xPos, zPos, false);
    }

    /// <summary>
    /// Finds the grid cell with the same mapping as positionToUV and returns that vertex's height
    /// in the current state plus 0.15. For example, xPos = 0 gives u = 0.5 and index 25. The int
    /// cast truncates toward zero, so u between -0.02 and 0 still maps to index 0. Outside the grid
    /// it falls back to the object's y position plus 0.15.
    /// </summary>
    public float GetWaterHeight(float xPos, float zPos)
    {
        Vector3 pos = new Vector3(xPos, 0, zPos);
        float height = transform.position.y;

        float lengthX = m_BR.x - m_TL.x;
        float length = m_BR.z - m_TL.z;
        Vector3 dist = m_BR - pos;

        float u = dist.x / lengthX;
        float v = dist.z / length;

        //Index into the two dimensional array
        int X = (int)(m_VertsWide * u);
        int Z = (int)(m_VertsWide * v);

        if (X >= 0 && X < m_VertsWide &&
            Z >= 0 && Z < m_VertsWide)
        {
            height = m_SeaStates[m_CurrentSeaState].GetHeight(X, Z);
        }

        return height + 0.15f;
    }

    /// <summary>
    /// Builds a scene-specific resource path under Sea/HeightMaps only when a SceneManager instance
    /// exists.
    /// </summary>
    string GetTexturePath()
    {
        if (!SceneManager.IsInstanced())
            return string.Empty;

        return "Sea/HeightMaps/Sea_" + SceneManager.Instance().GetCurrentSceneID();
    }

    //Get reference to the components.
    public void Start()
    {
        m_MeshFilter = GetComponent<MeshFilter>();

        // Registers this object as the one GetInstance returns, and clears m_Init so the first
        // Update starts Init.
        s_Instance = this;
        m_Init = false;
    }
}
