// Stand-in for UnityEngine's Camera (Unity is not in this build): a pinhole (or orthographic) projection from its transform; renders nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Camera with Unity's defaults (vertical fieldOfView 60, near 0.3, far 1000, orthographicSize 5).
    /// The view is the transform's position and rotation looking along +z; the pixel size is the
    /// screen's, or the target texture's when one is set. A projectionMatrix that is set replaces the
    /// one built from the fields, as in Unity.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        RenderTexture m_TargetTexture;
        bool m_CustomProjection;
        Matrix4x4 m_ProjectionMatrix;

        internal Camera()
        {
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public int pixelWidth
        {
            get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_CustomProjection)
                {
                    return m_ProjectionMatrix;
                }
                float aspect = (float)pixelWidth / pixelHeight;
                if (m_Orthographic)
                {
                    return Matrix4x4.Ortho(-m_OrthographicSize * aspect, m_OrthographicSize * aspect, -m_OrthographicSize, m_OrthographicSize, m_NearClipPlane, m_FarClipPlane);
                }
                return Matrix4x4.Perspective(m_FieldOfView, aspect, m_NearClipPlane, m_FarClipPlane);
            }
            set
            {
                m_ProjectionMatrix = value;
                m_CustomProjection = true;
            }
        }

        /// <summary>Renders nothing (no graphics in this build).</summary>
        public void Render()
        {
        }

        /// <summary>World to camera space: camera at the origin looking down -z (OpenGL style, as in Unity).</summary>
        Matrix4x4 WorldToCamera()
        {
            return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
        }

        /// <summary>x, y in 0..1 across the view (0,0 bottom left); z the depth in world units in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = WorldToCamera().MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            if (clip.w == 0f)
            {
                return new Vector3(0.5f, 0.5f, -view.z);
            }
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -view.z);
        }

        /// <summary>x, y in pixels (0,0 bottom left); z the depth in world units in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        /// <summary>The ray from the near plane through the pixel (z of pos ignored).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float ndcX = pos.x / pixelWidth * 2f - 1f;
            float ndcY = pos.y / pixelHeight * 2f - 1f;
            Matrix4x4 inverseProjection = projectionMatrix.inverse;
            Vector3 nearView = inverseProjection.MultiplyPoint(new Vector3(ndcX, ndcY, -1f));
            Vector3 farView = inverseProjection.MultiplyPoint(new Vector3(ndcX, ndcY, 1f));
            Matrix4x4 cameraToWorld = WorldToCamera().inverse;
            Vector3 near = cameraToWorld.MultiplyPoint3x4(nearView);
            Vector3 far = cameraToWorld.MultiplyPoint3x4(farView);
            return new Ray(near, far - near);
        }
    }
}
