/*
 * A timer bar drawn over the game world by the in-world UI layer. CreateProgressBar gets an
 * element from that layer; Instance binds the timer text, icon and fill under the given root; the
 * icon is set and state reset. Each frame, SetProperties places the bar 3 units above a world
 * position and updates the fill and timer. Animate then sets screen position and scale and runs a
 * 0.1-second fade. ReleaseProgressBar starts the fade-out, and IsFinished reports true once it
 * completes.
 */
using UnityEngine;

using Jet;
using SyraDex;

public class ProgressBar : MenuLayerInWorldUI.IInWorldUIElement {

	private const float k_FadeInDuration = 0.1f;
	private SVGEntity m_Root;
	private SVGText m_TimerText;
	private SVGImage m_Icon;
	private SVGPanel m_BarFill;
	private Vector3 m_Position = new Vector3();
	private int m_TimerValue = -1;
	private int m_TimerRange = -1;
	/// <summary>
	/// Opacity before the fade is applied: 0.5 while paused, otherwise 1.
	/// </summary>
	private float m_BaseOpacity = 1.0f;
	private bool m_ToBeReleased = false;
	/// <summary>
	/// Runs between 0 and k_FadeInDuration. Its ratio to that duration scales the opacity.
	/// </summary>
	private float m_FadeTimer = 0.0f;
	private bool m_Finished = false;


	/// <summary>
	/// A texture, when given, is used as the icon instead of the path.
	/// </summary>
	public static ProgressBar CreateProgressBar(string icon, Vector3 position, Texture2D image = null) {

		ProgressBar retVal = MenuLayerInWorldUI.GetInstance().CreateUIElement(typeof(ProgressBar)) as ProgressBar;
		
		if(image == null) {
			retVal.SetIcon(icon);
		} else {
			retVal.SetIcon(image);
		}

		retVal.Reset();

		return retVal;

	}

	public static void ReleaseProgressBar(ProgressBar bar) {

		// Check for null.
		if (bar != null) {
		
			bar.ReleaseProgressBar();
		
		}

	}

	public void ReleaseProgressBar() {

		// Begin fade-out, set process for removal when the fade is over.
		if(!m_ToBeReleased) {
			// The timer starts at full, so the fade-out begins at full opacity and lasts
			// k_FadeInDuration. The guard stops a repeated release from restarting the fade.
			m_FadeTimer = k_FadeInDuration;
			m_ToBeReleased = true;
		}
	
	}

	public Vector3 GetWorldPos() {
		return m_Position;
	}

	private void Reset() {
		m_Root.SetVisible(true);
		m_TimerValue = -1;
		m_TimerRange = -1;
		m_ToBeReleased = false;
		// The fade timer restarts at 0, so a new bar fades in from transparent.
		m_FadeTimer = 0.0f;
		m_Finished = false;
	}
	
	public void SetProperties(Vector3 position, int secondsLeft, int totalSeconds, bool isPaused) {

		m_Position = position;
		m_Position.y += 3.0f;

		if(secondsLeft != m_TimerValue || totalSeconds != m_TimerRange) {

			// Update bar fill
			float cropAmount = 1.0f - ((float)secondsLeft / (float)totalSeconds);
			m_BarFill.SetHorizontalFillCrop(cropAmount);

			// Opacity and timer text change only inside this block, so they update only when the
			// seconds left or the total differ from the stored values.
			m_BaseOpacity = isPaused ? 0.5f : 1.0f;

			m_TimerText.SetNumber(secondsLeft, SVGTextNumberFormat.SVGTextNumberFormat_dD_hH_mM_sS_Longest2);
		}

	}

	public void Animate(Vector2 svgWorldPos, float scaleMod, float pulse) {

		m_Root.SetPos(svgWorldPos);
		m_Root.SetScale(scaleMod);

		if (m_ToBeReleased)
		{
			// While releasing, the timer counts down, and reaching zero sets m_Finished.
			m_FadeTimer -= Time.deltaTime;

			if (m_FadeTimer <= 0.0f)
			{
				m_Finished = true;
			}
		}
		else
		{
			// Otherwise the timer counts up and is clamped at the fade duration.
			m_FadeTimer += Time.deltaTime;

			if (m_FadeTimer >= k_FadeInDuration)
			{
				m_FadeTimer = k_FadeInDuration;
			}
		}

		// For example, a paused bar halfway through its fade has opacity 0.5 × 0.05 / 0.1 = 0.25.
		m_Root.SetOpacity(m_BaseOpacity * (m_FadeTimer / k_FadeInDuration));
	}

	public void SetIcon(string path) {
		// A null or empty path hides the icon instead of loading a texture.
		if(string.IsNullOrEmpty(path)) {
			m_Icon.SetVisible(false);
		} else {
			m_Icon.SetTexture(path);
			m_Icon.SetVisible(true);
		}

	}

	public void SetIcon(Texture2D image) {
		m_Icon.SetTexture(image, "Custom/SpriteShader");
		m_Icon.SetVisible(true);
	}

	public bool IsFinished() {
		return m_Finished;
	}

	public string GetTemplateName() {
		return "ProgressBar";
	}

	public void Instance(SVGEntity root) {

		m_Root			= root;
		m_TimerText		= root.Find(root, "Timer",	typeof(SVGText)) as SVGText;
		m_Icon			= root.Find(root, "Icon",	typeof(SVGImage)) as SVGImage;
		m_BarFill		= root.Find(root, "Fill",	typeof(SVGPanel)) as SVGPanel;
	}

	public void OnRemove() {

		// Disable root visuals.
		if(m_Root != null) {
			m_Root.SetVisible(false);
		}
		m_TimerValue = -1;
	}
}
