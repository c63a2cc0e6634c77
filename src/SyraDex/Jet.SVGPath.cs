/*
 * Draws a polyline as a textured strip of quads. Points are stored in m_Points and can be smoothed
 * through m_Spline into m_RenderPoints. Render then widens each segment by m_LineWidth into a
 * quad, or into several quads when tiling, and caches them as sprites in m_Sprite. The texture
 * comes from a named texture-page mapping or from a loaded file, and its UV range is copied into
 * m_TexCoord. Point changes set m_SplineDirty, and Render rebuilds the cache only while a dirty
 * flag is set, so unchanged frames just resubmit the cached sprites.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SyraDex
{
    // SVGPath
    public class SVGPath : SVGEntity
    {
        
        // Constructor 
        public SVGPath() 
        {
            SetSVGEntityType(SVGEntityType.SVGEntityType_Path);

            m_TexCoord = new Vector2[2];
            m_TexCoord[0] = new Vector2(0.0f, 0.0f);
            m_TexCoord[1] = new Vector2(1.0f, 1.0f);
        }
        
        /// <summary>
        /// Copies size, image size, line width, position and a fresh copy of the template's point
        /// list. No texture mapping is taken over, so Render draws nothing until a texture is set
        /// on the copy.
        /// </summary>
        public SVGPath(SVGPath pTemplate)
        {
            SetSVGEntityType(SVGEntityType.SVGEntityType_Path);

            m_TexCoord = new Vector2[2];
            m_TexCoord[0] = new Vector2(0.0f, 0.0f);
            m_TexCoord[1] = new Vector2(1.0f, 1.0f);

            m_Size = pTemplate.m_Size;
            m_ImageSize = pTemplate.m_ImageSize;

            m_LineWidth = pTemplate.GetLineWidth();

            m_SplineDirty = true;
            // The list is copied so that later edits to the template's points do not reach this
            // path.
            m_Points = new List<Vector3>(pTemplate.GetPoints());
            
            SetPosition(pTemplate.GetPosition());
        }
        public void SetSplineFactor(int sf)
        {
            m_SplineFactor = sf;
        }
        public int GetSplineFactor()
        {
            return m_SplineFactor;
        }
        
        public void SetLineWidth(float w)
        {
            m_LineWidth = w;
        }
        public float GetLineWidth()
        {
            return m_LineWidth;
        }
        /// <summary>
        /// Returns the live list. Adding to it directly does not set m_SplineDirty, so Render keeps
        /// the old geometry until another setter marks it dirty.
        /// </summary>
        public List<Vector3> GetPoints()
        {
            return m_Points;
        }
        /// <summary>
        /// Keeps the caller's list by reference rather than copying it.
        /// </summary>
        public void SetPoints(List<Vector3> points)
        {
            m_Points = points;
            m_SplineDirty = true;
        }
        public void ClearPoints()
        {
            m_Points = new List<Vector3>();
            m_SplineDirty = true;
        }
        public void AddPoint(Vector3 p)
        {
            m_Points.Add(p);
            m_SplineDirty = true;
        }
        
        // Destructor
        ~SVGPath() 
        {
        }

        public void SetTexture(string textureFile)
        {
            m_ImageDirty = true;

            // Expects textureFile to contain ".png" after its last '/'. For "Menus/icon.png",
            // lastIndexPNG is 10, firstIndex is 6 and Substring(6, 4) gives "icon".
            int lastIndexPNG = textureFile.LastIndexOf(".png");
            int firstIndex = 0;
            if ( textureFile.Contains("/") )
            {
                firstIndex = textureFile.LastIndexOf("/") + 1;
            }
            string textureName = textureFile.Substring(firstIndex, lastIndexPNG - firstIndex);

            // The bare name is looked up first in the loaded texture pages.
            TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(textureName);
            
            if ( mapping != null )
            {
                SetTextureInternal(mapping);
            }
            else
            {
                // When no page holds the name, it is loaded as a standalone file, e.g.
                // "SVG/PNG/icon".
                SetTextureFromPath("SVG/PNG/" + textureName);
            }
        }

        public void SetTextureFromPath(string path)
        {
            // When the load returns null, nothing changes and any previous mapping stays in place.
            Texture2D texture = PlatformUtils.LoadTexture(Jet.EngineConfig.ASSET_MANAGER_ROOT + path, true);
            if(texture != null)
            {
                SetTexture(texture, "Custom/SpriteShader");
            }
        }

        public void SetTexture(Texture2D texture, string shaderToUse, bool resize = false, Vector2 resizeScale = new Vector2())
        {
            // Builds a one-off mapping whose UV range covers the whole texture (0,0 to 1,1), with
            // its own page and a new material bound to the texture as _MainTex.
            TexturePageLoader.TextureMapping mapping = new TexturePageLoader.TextureMapping();

            mapping.m_ImageSourceSize = texture.texelSize;
            mapping.m_Name = texture.name;
            mapping.m_UVRange = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);

            mapping.m_TexturePageRef = new TexturePageLoader.TexturePage();
            mapping.m_TexturePageRef.m_Name = texture.name;
            mapping.m_TexturePageRef.m_Texture = texture;

            mapping.m_TexturePageRef.m_Material = new Material( Shader.Find(shaderToUse) );
            mapping.m_TexturePageRef.m_Material.SetTexture("_MainTex", texture);

            SetTextureInternal(mapping);
        }

        private void SetTextureInternal(TexturePageLoader.TextureMapping mapping)
        {
            // The UV range is stored as offset (x,y) plus extent (z,w). For example, (0.25, 0.5,
            // 0.25, 0.5) gives corners (0.25, 0.5) and (0.5, 1.0).
            m_TextureMapping = mapping;

            if ( m_TextureMapping != null )
            {
                Material matl = m_TextureMapping.m_TexturePageRef.m_Material;

                Vector4 uvRange = m_TextureMapping.m_UVRange;
                m_TexCoord[0].x = uvRange.x;
                m_TexCoord[0].y = uvRange.y;
                m_TexCoord[1].x = uvRange.x + uvRange.z;
                m_TexCoord[1].y = uvRange.y + uvRange.w;
            }
            else
            {
                Debug.Assert(false, "Texture not found for SVGImage");
            }
        }

        public override void RefreshAssets()
        {
            RefreshTextureMapping();
        }

        public void RefreshTextureMapping()
        {
            if ( m_TextureMapping != null )
            {
                // Re-resolves the mapping by its stored name when its page is missing or has been
                // unloaded.
                if ( m_TextureMapping.m_TexturePageRef == null || m_TextureMapping.m_TexturePageRef.m_IsUnloaded == true )
                {
                    TexturePageLoader.TextureMapping mapping = MenuRoot.Instance().GetTexturePages().GetTextureMapping(m_TextureMapping.m_Name);
                    // Swaps only when the lookup returns a different, non-null mapping, so an
                    // unchanged mapping is not re-applied.
                    if ( mapping != null && mapping != m_TextureMapping )
                    {
                        SetTextureInternal(mapping);
                    }
                }
            }
        }

        
        // METHODS //
        public override void Render()
        {
            base.Render();

            Color worldColour = GetRenderColour();
            // Nearly transparent paths return before any rebuild or submit, leaving dirty flags
            // set for a later frame.
            if ( worldColour.a <= 0.01f ) { return; }

            Matrix4x4 worldMatrix = GetWorldMatrix();
            Vector4 worldMatRow3 = worldMatrix.GetRow(3);

            // With no texture mapping, nothing is built or drawn.
            if (m_TextureMapping == null) { return; }

            Vector4 uvRange = m_TextureMapping.m_UVRange;

            // Build the render data
            if ( m_ImageDirty || m_SplineDirty || m_Flags.m_MetricsDirty != 0.0f )
            {
                // A strip needs at least one segment. With fewer than two points the dirty flags
                // stay set and previously cached sprites are still submitted below.
                if ( m_Points.Count >= 2 )
                {
                    m_ImageDirty = false;
                    m_Flags.m_MetricsDirty = 0;

                    // Spline needs regen
                    if ( m_SplineDirty == true )
                    {
                        if ( m_SplineFactor > 1)
                        {
                            m_Spline.SetPoints(m_Points);
                            // Asks the spline for points-count times factor samples. For example,
                            // 5 points at the default factor 4 passes 20.
                            m_Spline.Approximate( (m_Points.Count * m_SplineFactor), ref m_RenderPoints );
                        }
                        else
                        {
                            // With a factor of 1 or less the control points are drawn as straight
                            // segments, copied so later point edits do not alias the render list.
                            m_RenderPoints = new List<Vector3>(m_Points);
                        }
                        m_SplineDirty = false;
                    }

                    // Build the quad mesh
                    Material matl = m_TextureMapping.m_TexturePageRef.m_Material;

                    m_Sprite.Clear();

                    // Populate fan
                    Vector3 pos1 = new Vector3();
                    Vector3 pos2 = new Vector3();
                    Vector3 pos3 = new Vector3();
                    Vector3 pos4 = new Vector3();

                    float uCoordFrom = 0.0f;
                    float uCoordTo = m_TileRate;

                    // Each pair of consecutive render points forms one segment, so N points give
                    // N-1 segments.
                    for ( int i = 0; i < m_RenderPoints.Count - 1; i++)
                    {
                        Vector3 startPoint = m_RenderPoints[i];
                        Vector3 endPoint = m_RenderPoints[i + 1];
                        // Crossing +Z with the segment direction gives the in-plane perpendicular,
                        // and each side is offset by half the width. For a segment from (0,0) to
                        // (10,0) at width 100, the offset is (0,-50,0), giving pos1 (0,-50) and
                        // pos2 (0,50).
                        Vector3 offsetDir = startPoint - endPoint;
                        Vector3 offsetDirN = offsetDir.normalized;
                        Vector3 B = Vector3.Cross(new Vector3(0.0f, 0.0f, 1.0f), offsetDirN);
                        Vector3 N = B.normalized;
                        Vector3 offset = N * (m_LineWidth * 0.5f);

                        float startU = m_ImageSize.x;
                        float startV = m_ImageSize.y;
                        float endU = startU + m_Size.x;
                        float endV = startV + m_Size.y;

                        // Only the first quad builds its start edge from its own normal. Later
                        // quads reuse the previous end edge, so neighbouring quads share vertices
                        // and leave no gap.
                        if ( i == 0 ) 
                        { 
                            pos1 = startPoint + offset;
                            pos2 = startPoint - offset;
                        }
                        else
                        {
                            pos1 = pos3;
                            pos2 = pos4;
                        }
                        pos3 = endPoint   + offset;
                        pos4 = endPoint   - offset;
                        
                        // Fix problem with any overhang
                        if ( i < m_RenderPoints.Count - 2 )
                        {
                            // For every segment except the last, the end edge is moved to the
                            // joint using a normal halfway (Slerp 0.5) between this segment's and
                            // the next one's. This overwrites pos3/pos4 so both quads meet on one
                            // mitred edge.
                            Vector3 startPoint2 = m_RenderPoints[i + 1];
                            Vector3 endPoint2 = m_RenderPoints[i + 2];
                            Vector3 offsetDir2 = startPoint2 - endPoint2;
                            Vector3 offsetDirN2 = offsetDir2.normalized;

                            Vector3 B2 = Vector3.Cross(new Vector3(0.0f, 0.0f, 1.0f), offsetDirN2);
                            B2 = Vector3.Slerp(B2, B, 0.5f);
                            Vector3 N2 = B2.normalized;
                            Vector3 offset2 = N2 * (m_LineWidth * 0.5f);

                            Vector3 pos3_new = startPoint2 + offset2;
                            Vector3 pos4_new = startPoint2 - offset2;
                            pos3 = pos3_new;
                            pos4 = pos4_new;
                        }

                        // At a tile rate of 1, each segment gets one quad spanning the full UV
                        // range of the mapping.
                        if (m_TileRate == 1.0f)
                        {
                            // Corner order is start and end of one side, then start and end of the
                            // other side.
                            m_TmpCoords[0] = pos1;
                            m_TmpCoords[1] = pos3;
                            m_TmpCoords[2] = pos2;
                            m_TmpCoords[3] = pos4;

                            m_TexCoord[0].x = uvRange.x;
                            m_TexCoord[0].y = uvRange.y;
                            m_TexCoord[1].x = uvRange.x + uvRange.z;
                            m_TexCoord[1].y = uvRange.y + uvRange.w;


                            // Transform verts into world space
                            for ( int j = 0; j < 4; j++ )
                            {
                                // Points go through the affine part of the world matrix, then row
                                // 3's x and y are added on top.
                                m_TmpCoords[j] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[j]);
                                m_TmpCoords[j].x += worldMatRow3.x;
                                m_TmpCoords[j].y += worldMatRow3.y;
                            }
                            
                            DRABETROSpriteRenderer.Sprite sprite = new DRABETROSpriteRenderer.Sprite();
                            sprite.SetMaterial(matl);
                            sprite.SetTextureUV(m_TexCoord);
                            sprite.SetVerts(m_TmpCoords);
                            sprite.SetTextureUV(m_TexCoord);
                            sprite.SetColor(worldColour);

                            m_Sprite.Add(sprite);
                        }
                        else
                        {
                            // Splits the segment into chunks of at most one texture repeat. At
                            // tile rate 2.5 on the first segment, the chunks cover 40%, 40% and
                            // 20% of its length with U spans 0–1, 0–1 and 0–0.5.
                            float newUCoordFrom = Mathf.Ceil(uCoordTo);
                            
                            float uOldFrom = uCoordFrom;
                            float uOldTo = uCoordTo;
                            float uOldWidth = uCoordTo - uCoordFrom;

                            Vector3 pos1_Curr = pos1;
                            Vector3 pos2_Curr = pos2;

                            // Start tiling - initialize
                            float uFrom = uOldFrom;
                            if ( uOldTo > 1.0f ) { uOldTo = 1.0f; };
                            float uTo = uOldTo;
                            float uUsed = uTo;
                            float uOldLeft = 0.0f;

                            do
                            {
                                // uUsed is the cumulative U consumed, so dividing by the segment's
                                // total U width gives how far along the segment this chunk ends.
                                float lerpAmt = uUsed / uOldWidth;

                                m_TmpCoords[0] = pos1_Curr;
                                m_TmpCoords[1] = Vector3.Lerp(pos1, pos3, lerpAmt);
                                m_TmpCoords[2] = pos2_Curr;
                                m_TmpCoords[3] = Vector3.Lerp(pos2, pos4, lerpAmt);

                                pos1_Curr = m_TmpCoords[1];
                                pos2_Curr = m_TmpCoords[3];
                                
                                m_TexCoord[0].x = uvRange.x +  uvRange.z * uFrom;
                                m_TexCoord[0].y = uvRange.y;
                                m_TexCoord[1].x = uvRange.x +  uvRange.z * uTo;
                                m_TexCoord[1].y = uvRange.y + uvRange.w;
                                
                                // Transform verts into world space
                                for ( int j = 0; j < 4; j++ )
                                {
                                    m_TmpCoords[j] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[j]);
                                    m_TmpCoords[j].x += worldMatRow3.x;
                                    m_TmpCoords[j].y += worldMatRow3.y;
                                }
                                
                                DRABETROSpriteRenderer.Sprite sprite = new DRABETROSpriteRenderer.Sprite();
                                sprite.SetMaterial(matl);
                                sprite.SetTextureUV(m_TexCoord);
                                sprite.SetVerts(m_TmpCoords);
                                sprite.SetTextureUV(m_TexCoord);
                                sprite.SetColor(worldColour);

                                m_Sprite.Add(sprite);

                                // Next chunk
                                uFrom = 0.0f;
                                // The loop ends once the whole U width of the segment has been
                                // emitted.
                                uOldLeft = uOldWidth - uUsed;

                                if ( uOldLeft > 0.0f )
                                {
                                    // Get next chunk
                                    uTo = uOldLeft;
                                    if ( uTo > 1.0f ) { uTo = 1.0f; }

                                    // Accumulate used width
                                    uUsed += uTo;
                                }
                            } while ( uOldLeft > 0.0f );

                            // The last chunk's end U carries into the next segment. In the 2.5
                            // example that is 0.5, so the next segment starts at U 0.5.
                            uCoordTo = uTo;
                        }
                        
                        // Calculate next quad - generate new uCoordFrom and uCoordTo
                        if ( uCoordTo == 1.0f )
                        {
                            // A segment that ended exactly at the texture's edge starts the next
                            // one from U 0, so a tile rate of 1 always gives 0 to 1.
                            uCoordTo = 0.0f;
                        }
                        uCoordFrom = uCoordTo;
                        uCoordTo = uCoordFrom + m_TileRate;
                    }
                }
            }

            // Cached sprites are submitted every visible frame, whether or not they were rebuilt
            // above.
            for ( int i = 0; i < m_Sprite.Count; i++ )
            {
                MenuRoot.Instance().GetSpriteRenderer().SubmitSprite( m_Sprite[i] );
            }

            
        }

        /// <summary>
        /// Applies the same world transform as Render's inline loops to the four scratch corners in
        /// m_TmpCoords.
        /// </summary>
        private void TransformCoords(ref Vector4 worldMatRow3, ref Matrix4x4 worldMatrix)
        {
            for ( int j = 0; j < 4; j++ )
            {
                m_TmpCoords[j] = worldMatrix.MultiplyPoint3x4(m_TmpCoords[j]);
                m_TmpCoords[j].x += worldMatRow3.x;
                m_TmpCoords[j].y += worldMatRow3.y;
            }
        }


        // Members //
        TexturePageLoader.TextureMapping m_TextureMapping;
        /// <summary>
        /// Holds the min and max UV corners, which SetTextureInternal and Render overwrite before
        /// use.
        /// </summary>
        protected Vector2[] m_TexCoord;

        protected bool m_ImageDirty = true;

        /// <summary>
        /// Set by every point setter and the copy constructor, and cleared only after
        /// m_RenderPoints is regenerated.
        /// </summary>
        bool m_SplineDirty;

        // Textures and stuff
        static Vector3[] m_TmpCoords = new Vector3[4];
        /// <summary>
        /// Sprites from the last rebuild, cleared and refilled only when Render rebuilds.
        /// </summary>
        List<DRABETROSpriteRenderer.Sprite> m_Sprite = new List<DRABETROSpriteRenderer.Sprite>();

        /// <summary>
        /// Control points as given by callers. m_RenderPoints holds the points actually drawn,
        /// either spline samples or a copy.
        /// </summary>
        List<Vector3> m_Points = new List<Vector3>();
        List<Vector3> m_RenderPoints = new List<Vector3>();
        /// <summary>
        /// Total strip width, half applied on each side of the centre line.
        /// </summary>
        float m_LineWidth = 100.0f;
        Spline m_Spline = new Spline();
        /// <summary>
        /// Multiplier for spline sample count. Values of 1 or less turn smoothing off.
        /// </summary>
        int m_SplineFactor = 4;
        /// <summary>
        /// U units per segment. At 1.0 each segment maps the texture once, and other values take
        /// the chunked tiling path.
        /// </summary>
        float m_TileRate = 1.0f;
        
        
    }
}
