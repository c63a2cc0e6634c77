/*
 * Declares two source formats: eSVG is zero and eUIT is one.
 */
using UnityEngine;

namespace SyraDex
{
	public enum SVGSourceFormat
	{
		eSVG = 0,
		eUIT = 1
	}
}
