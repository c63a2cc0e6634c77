using System.Collections.Generic;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// Catmull-Rom curve through a list of control points; the curve passes through every point.
	/// </summary>
	public class Spline
	{
		List<Vector3> m_Points = new List<Vector3>();

		public Spline()
		{
		}

		public void SetPoints(List<Vector3> points)
		{
			m_Points = points;
		}

		/// <summary>
		/// Replaces output with numPoints samples spaced evenly along the curve's parameter, from
		/// the first control point to the last. Needs at least two control points.
		/// </summary>
		public void Approximate(int numPoints, ref List<Vector3> output)
		{
			output = new List<Vector3>(numPoints);
			int last = m_Points.Count - 1;
			for (int i = 0; i < numPoints; i++)
			{
				float t = numPoints > 1 ? (float)i / (numPoints - 1) * last : 0.0f;
				int k = Mathf.Min((int)t, last - 1);
				float u = t - k;
				Vector3 p0 = m_Points[Mathf.Max(k - 1, 0)];
				Vector3 p1 = m_Points[k];
				Vector3 p2 = m_Points[k + 1];
				Vector3 p3 = m_Points[Mathf.Min(k + 2, last)];
				output.Add(0.5f * ((2.0f * p1) + (p2 - p0) * u + (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3) * u * u + (3.0f * p1 - p0 - 3.0f * p2 + p3) * u * u * u));
			}
		}
	}
}
