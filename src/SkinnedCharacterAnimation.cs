/*
 * Adds remapped clips to the Animation component in Start, naming each one with the string
 * AnimationMappings gives its ID. Clips are then played by those names, and playback speed is
 * scaled by each remap's sync factor. m_CurrentClipName records the clip last started and is
 * cleared in Update once nothing is playing; GetCurrentRemap and the speed methods look up by that
 * name. Only PlayAnimation checks m_Animation for null, so the other methods depend on Start
 * having run.
 */
using UnityEngine;
using System.Collections.Generic;


[RequireComponent(typeof(Animation))]
public class SkinnedCharacterAnimation : MonoBehaviour
{
	[System.Serializable]
	public class AnimationRemap
	{
		public AnimationClip m_SkinnedAnimationClip;
		public AnimationMappings.AnimationID m_RemapID = AnimationMappings.AnimationID.Invalid;
		public float m_SyncSpeed = 1.0f;
		public bool m_ShouldHideProps = true;

		AnimationRemap()
		{
			m_RemapID = AnimationMappings.AnimationID.Invalid;
			m_SyncSpeed = 1.0f;
		}
	}
	
	public Renderer baseMesh;	// MAKE SURE THIS IS THE SAME FOR ALL CLOTHES FOR THIS MODEL!!!

	private Animation m_Animation;
	public AnimationRemap[] m_Remaps = new AnimationRemap[0];
	private string m_CurrentClipName = string.Empty;

	private Dictionary<string, AnimationRemap> m_RemapsByID = new Dictionary<string, AnimationRemap>();

	private void Start()
	{
		m_Animation = GetComponent<Animation>();

		// Remaps with the Invalid ID are skipped, and a second remap for the same ID is logged and
		// ignored. A remap without a clip is neither added nor stored, so GetSyncSpeed treats its
		// name as having speed 1.
		for( int i = 0; i < m_Remaps.Length; ++i )
		{
			if( m_Remaps[ i ].m_RemapID != AnimationMappings.AnimationID.Invalid )
			{
				if( m_RemapsByID.ContainsKey( AnimationMappings.GetAnimationName( m_Remaps[ i ].m_RemapID ) ) )
				{
					Debug.LogError ("ALREADY HAVE ANIMATION REMAP FOR " + m_Remaps[i].m_RemapID +"  "+ gameObject.name );
				}
				else
				{
					string actionName = AnimationMappings.GetAnimationName( m_Remaps[ i ].m_RemapID );

					if( m_Remaps[i].m_SkinnedAnimationClip != null )
					{
						m_Remaps[i].m_SkinnedAnimationClip.name = actionName;
						m_Animation.AddClip( m_Remaps[ i ].m_SkinnedAnimationClip, actionName );
						m_RemapsByID[AnimationMappings.GetAnimationName(m_Remaps[i].m_RemapID)] = m_Remaps[i];
					}
				}
			}
		}
	}

	private void Update()
	{
		if( IsAnimationFinished() == true )
		{
			m_CurrentClipName = string.Empty;
		}
	}

	/// <summary>
	/// Without allowInterruption, any playing clip blocks the request. Even with interruption
	/// allowed, a clip already playing under the same name is not restarted. Names with no clip are
	/// ignored, and the current name stays unchanged.
	/// </summary>
	public void PlayAnimation( string name, bool allowInterruption = false )
	{
		if( m_Animation == null )
		{
			return;
		}

		if( allowInterruption == false && IsAnimationFinished() == false )
		{
			// refuse animation
			return;
		}

		if( m_CurrentClipName == name && IsAnimationFinished() == false )
		{
			// If the requested animation is already playing, 
			// and it's not finished, there is no need to play it again.
			return;
		}

		AnimationClip clip = m_Animation.GetClip( name );
		if( clip != null )
		{
			m_CurrentClipName = name;
			m_Animation.Play( name, PlayMode.StopAll );
		}
	}

	public string GetCurrentAnimation()
	{
		return m_CurrentClipName;
	}

	public AnimationRemap GetCurrentRemap()
	{
		if( m_RemapsByID.ContainsKey( m_CurrentClipName ) )
		{
			return m_RemapsByID[ m_CurrentClipName ];
		}
		return null;
	}

	public bool HasAnimation( string name )
	{
		AnimationClip clip = m_Animation.GetClip( name );
		return( clip != null );
	}

	public bool IsAnimationFinished()
	{
		if( m_Animation.isPlaying == false )
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Does nothing when idle. The speed is clamped to 0–100 and then multiplied by the clip's sync
	/// speed if that is positive; for example, speed 2 with a sync speed of 0.5 gives a state speed
	/// of 1. A sync speed of zero or less applies the raw value.
	/// </summary>
	public void SetSpeedModifier( float speed )
	{
		if( m_Animation.isPlaying == false )
		{
			return;
		}

		if( speed < 0.0f )
		{
			speed = 0.0f;
		}

		if( speed > 100.0f )
		{
			speed = 100.0f;
		}

		float syncSpeed = GetSyncSpeed( m_CurrentClipName );
		if( syncSpeed > 0.0f )
		{
			if( m_Animation[ m_CurrentClipName ] != null )
			{
				m_Animation[ m_CurrentClipName ].speed = speed * syncSpeed;
			}
		}
		else
		{

			if( m_Animation[ m_CurrentClipName ] != null )
			{
				m_Animation[ m_CurrentClipName ].speed = speed;
			}

		}

	}

	/// <summary>
	/// Returns the speed as stored on the state, with the sync factor included, so it is not the
	/// value passed to SetSpeedModifier unless the sync speed is 1.
	/// </summary>
	public float GetSpeedModifier()
	{
		if( m_Animation.isPlaying == false )
		{
			return 1.0f;
		}

		if( m_Animation[ m_CurrentClipName ] != null )
		{
			return m_Animation[ m_CurrentClipName ].speed;
		}

		return 1.0f;
	}

	/// <summary>
	/// Names with no remap use a sync speed of 1, which leaves the requested speed unchanged.
	/// </summary>
	private float GetSyncSpeed( string animationName )
	{
		if( m_RemapsByID.ContainsKey( animationName ) )
		{
			return m_RemapsByID[ animationName ].m_SyncSpeed;
		}

		return 1.0f;
	}
}
