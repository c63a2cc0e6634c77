/*
 * Picks animation clip names for the character animation system. GetAnimationName turns an
 * AnimationID into a clip name by using the enum's position as an index into s_AnimationNames, so
 * the two lists must stay in the same order. Invalid is the last member and has no entry. The two
 * resource helpers choose a carry or idle variant from the name of the resource being held.
 */
using UnityEngine;

public class AnimationMappings
{
	public enum AnimationID
	{
		Celebrate,
		Walk,
		Run,
		Idle,
		Idle_Special,
		Idle_Special2,

		Interact,

		Carry_Water,
		Carry_Wood,
		Carry_Box,

		IdleWith_Water,
		IdleWith_Wood,
		IdleWith_Box,

		Interact_WithAxe,
		Interact_WithHammer,

		RowingBoat_Left,
		RowingBoat_Right,

		Interact_WithScythe,	// Chop trees
		Interact_WithSpade,		// Dig bait
		Interact_Build,			// Working at the forge, basic fishing pole
		Interact_Build2,		// Working at workbench. Fishing net
		Interact_WithBucket,	// Fill up with water

		Fishing_Cast,
		Fishing_Idle,

		Interact_Scavenge,

		Swim,

		Fail,

		Invalid,
	}

	
	/// <summary>
	/// Invalid returns an empty string; every other ID is looked up by its number, e.g. Run is 2
	/// and maps to "Run", while Idle is 3 and maps to lower-case "idle".
	/// </summary>
	public static string GetAnimationName( AnimationID id )
	{
		if( id == AnimationID.Invalid )
		{
			return string.Empty;
		}

		return s_AnimationNames[ (int)id ];
	}

	/// <summary>
	/// Null or empty means nothing is carried, so the plain Walk is used. Any resource other than
	/// "Water" or "Wood" falls through to the box variant.
	/// </summary>
	public static AnimationID GetWalkAnimationForResource( string resource )
	{
		if( string.IsNullOrEmpty( resource ) )
			return AnimationID.Walk;

		if( resource == "Water" )
			return AnimationID.Carry_Water;

		if( resource == "Wood" )
			return AnimationID.Carry_Wood;

		return AnimationID.Carry_Box;
	}

	/// <summary>
	/// Uses the same rules as the walk variant: empty gives Idle, and unknown resources give
	/// IdleWith_Box.
	/// </summary>
	public static AnimationID GetIdleAnimationForResource( string resource )
	{
		if( string.IsNullOrEmpty( resource ) )
			return AnimationID.Idle;

		if( resource == "Water" )
			return AnimationID.IdleWith_Water;

		if( resource == "Wood" )
			return AnimationID.IdleWith_Wood;

		return AnimationID.IdleWith_Box;
	}


	/// <summary>
	/// Must hold one entry per AnimationID except Invalid, in enum order. An enum member added
	/// without a matching entry here makes the index go out of range or return the wrong clip.
	/// </summary>
	public static string[] s_AnimationNames = new string[] { 
		"celebrate", 
		"walk",
		"Run",
		"idle",
		"idle_special",
		"idle_special2",

		"interact",

		"Carry_Water",
		"Carry_Wood",
		"Carry_Box",

		"IdleWith_Water",
		"IdleWith_Wood",
		"IdleWith_Box",

		"Interact_WithAxe", 
		"Interact_WithHammer",

		"RowingBoat_Left",
		"RowingBoat_Right",

		"Interact_WithScythe",
		"Interact_WithSpade",
		"Interact_Build",
		"Interact_Build2",
		"Interact_WithBucket",

		"Fishing_Cast",
		"Fishing_Idle",

		"Interact_Scavenge",

		"Swim",

		"Fail",
	};

}
