// Stand-in for OceanToolkit's Ocean and OceanCamera (OceanToolkit is not in this build): components holding the ocean's settings; nothing is drawn.
using UnityEngine;

namespace OceanToolkit
{
    /// <summary>
    /// The ocean's wind, four wave sets, two normal maps and the foam map (angles in degrees).
    /// </summary>
    public class Ocean : MonoBehaviour
    {
        public float WindAngle;

        public float WaveAngle0;
        public float WaveSpeed0;
        public float WaveScale0;
        public float WaveLength0;
        public float WaveSharpness0;

        public float WaveAngle1;
        public float WaveSpeed1;
        public float WaveScale1;
        public float WaveLength1;
        public float WaveSharpness1;

        public float WaveAngle2;
        public float WaveSpeed2;
        public float WaveScale2;
        public float WaveLength2;
        public float WaveSharpness2;

        public float WaveAngle3;
        public float WaveSpeed3;
        public float WaveScale3;
        public float WaveLength3;
        public float WaveSharpness3;

        public float NormalMapAngle0;
        public float NormalMapSpeed0;
        public float NormalMapAngle1;
        public float NormalMapSpeed1;

        public float FoamMapAngle;
        public float FoamMapSpeed;
    }

    /// <summary>
    /// Marks the camera that renders the ocean.
    /// </summary>
    public class OceanCamera : MonoBehaviour
    {
    }
}
