/*
 * Declares an image kind enum where popup is zero and star is one.
 */
using UnityEngine;

public enum ImageType
{
	popup = 0,
	star,
}
