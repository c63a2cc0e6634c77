using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace SyraDex
{
	/// <summary>
	/// One emitter of a Jet2dParticleSystem: while enabled it spawns m_Rate particles a second
	/// (at most m_MaxParticles alive) at random points of m_Area, with a random velocity between
	/// m_VelocityMin and m_VelocityMax, and m_Burst at once on a trigger. Particles fall with
	/// m_Gravity and fade out over their life. Positions are relative to the system's root.
	/// </summary>
	public class Jet2dParticleEmitter
	{
		class Particle
		{
			public Vector2 m_Position;
			public Vector2 m_Velocity;
			public float m_Age;
			public float m_Life;
		}

		public Material m_Material;
		public bool m_Enabled = true;
		public float m_Rate = 10.0f;
		public int m_Burst = 0;
		public int m_MaxParticles = 100;
		public float m_LifeMin = 1.0f;
		public float m_LifeMax = 1.0f;
		public Rect m_Area = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
		public Vector2 m_VelocityMin = Vector2.zero;
		public Vector2 m_VelocityMax = Vector2.zero;
		public Vector2 m_Gravity = Vector2.zero;
		public Vector2 m_Size = new Vector2(8.0f, 8.0f);
		public Color m_Colour = Color.white;

		List<Particle> m_Particles = new List<Particle>();
		float m_SpawnDebt = 0.0f;

		/// <summary>
		/// A new emitter with this one's settings and no particles.
		/// </summary>
		public Jet2dParticleEmitter Copy()
		{
			Jet2dParticleEmitter copy = (Jet2dParticleEmitter)MemberwiseClone();
			copy.m_Particles = new List<Particle>();
			copy.m_SpawnDebt = 0.0f;
			return copy;
		}

		public int GetNumActiveParticles()
		{
			return m_Particles.Count;
		}

		public bool IsActive()
		{
			return m_Enabled || m_Particles.Count > 0;
		}

		public void Clear()
		{
			m_Particles.Clear();
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
			{
				Particle p = new Particle();
				p.m_Position = new Vector2(Random.Range(m_Area.x, m_Area.x + m_Area.width), Random.Range(m_Area.y, m_Area.y + m_Area.height));
				p.m_Velocity = new Vector2(Random.Range(m_VelocityMin.x, m_VelocityMax.x), Random.Range(m_VelocityMin.y, m_VelocityMax.y));
				p.m_Life = Random.Range(m_LifeMin, m_LifeMax);
				m_Particles.Add(p);
			}
		}

		public void Update(float dt)
		{
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				Particle p = m_Particles[i];
				p.m_Age += dt;
				if (p.m_Age >= p.m_Life)
				{
					m_Particles.RemoveAt(i);
					continue;
				}
				p.m_Velocity += m_Gravity * dt;
				p.m_Position += p.m_Velocity * dt;
			}

			if (m_Enabled)
			{
				m_SpawnDebt += m_Rate * dt;
				int count = (int)m_SpawnDebt;
				m_SpawnDebt -= count;
				Emit(count);
			}
		}

		/// <summary>
		/// One quad per particle, centred on it, its alpha fading from the emitter's to zero.
		/// </summary>
		public void Render(DRABETROSpriteRenderer renderer, Vector2 rootOffset)
		{
			Vector2[] uvs = { Vector2.zero, Vector2.one };
			for (int i = 0; i < m_Particles.Count; i++)
			{
				Particle p = m_Particles[i];
				Vector2 min = rootOffset + p.m_Position - (m_Size * 0.5f);
				Vector2 max = min + m_Size;
				Color colour = m_Colour;
				colour.a *= 1.0f - (p.m_Age / p.m_Life);

				DRABETROSpriteRenderer.Sprite sprite = new DRABETROSpriteRenderer.Sprite();
				sprite.SetVerts(new Vector3[] { new Vector3(min.x, min.y, 0.0f), new Vector3(max.x, min.y, 0.0f), new Vector3(min.x, max.y, 0.0f), new Vector3(max.x, max.y, 0.0f) });
				sprite.SetTextureUV(uvs);
				sprite.SetMaterial(m_Material);
				sprite.SetColor(colour);
				renderer.SubmitSprite(sprite);
				SVGMetrics.QuadsRendered++;
			}
		}
	}

	/// <summary>
	/// CPU 2D particle system drawn as sprites, made of emitters. LoadSystem reads a definition
	/// from a Resources text asset: "emitter &lt;texture path&gt;" starts an emitter, and the lines
	/// after it set it: "rate &lt;per second&gt;", "burst &lt;count&gt;", "max &lt;count&gt;",
	/// "life &lt;min&gt; &lt;max&gt;", "area &lt;x&gt; &lt;y&gt; &lt;width&gt; &lt;height&gt;",
	/// "velocity &lt;min x&gt; &lt;min y&gt; &lt;max x&gt; &lt;max y&gt;", "gravity &lt;x&gt; &lt;y&gt;",
	/// "size &lt;width&gt; &lt;height&gt;", "colour &lt;r&gt; &lt;g&gt; &lt;b&gt; &lt;a&gt;". Blank lines and
	/// lines starting with "//" are skipped. Paths are under the asset manager root unless
	/// useRawPath is set.
	/// </summary>
	public class Jet2dParticleSystem
	{
		List<Jet2dParticleEmitter> m_Emitters = new List<Jet2dParticleEmitter>();
		Vector2 m_RootOffset = Vector2.zero;

		public Jet2dParticleSystem()
		{
		}

		/// <summary>
		/// Copies the emitters' settings, not their particles.
		/// </summary>
		public Jet2dParticleSystem(Jet2dParticleSystem other)
		{
			for (int i = 0; i < other.m_Emitters.Count; i++)
			{
				m_Emitters.Add(other.m_Emitters[i].Copy());
			}
			m_RootOffset = other.m_RootOffset;
		}

		public Jet2dParticleEmitter CreateEmitter(string texturePath, bool useRawPath)
		{
			Jet2dParticleEmitter emitter = new Jet2dParticleEmitter();
			string path = System.IO.Path.ChangeExtension(useRawPath ? texturePath : Jet.EngineConfig.ASSET_MANAGER_ROOT + texturePath, null);
			emitter.m_Material = new Material(Shader.Find("Custom/SpriteShader"));
			emitter.m_Material.mainTexture = PlatformUtils.LoadTexture(path, true);
			m_Emitters.Add(emitter);
			return emitter;
		}

		public void RemoveEmitter(Jet2dParticleEmitter emitter)
		{
			m_Emitters.Remove(emitter);
		}

		/// <summary>
		/// Replaces the emitters with those of the definition at path. A missing definition is
		/// logged and leaves the system as it was.
		/// </summary>
		public void LoadSystem(string path, bool useRawPath)
		{
			string resource = useRawPath ? path : Jet.EngineConfig.ASSET_MANAGER_ROOT + path;
			TextAsset asset = Resources.Load(resource) as TextAsset;
			if (asset == null)
			{
				Jet.Debug.LogError("Jet2dParticleSystem: missing " + resource);
				return;
			}

			m_Emitters.Clear();
			Jet2dParticleEmitter emitter = null;
			foreach (string rawLine in asset.text.Split('\n'))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("//"))
				{
					continue;
				}
				string[] f = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
				if (f[0] == "emitter")
				{
					emitter = CreateEmitter(f[1], useRawPath);
					continue;
				}
				switch (f[0])
				{
					case "rate":
						emitter.m_Rate = Number(f[1]);
						break;
					case "burst":
						emitter.m_Burst = (int)Number(f[1]);
						break;
					case "max":
						emitter.m_MaxParticles = (int)Number(f[1]);
						break;
					case "life":
						emitter.m_LifeMin = Number(f[1]);
						emitter.m_LifeMax = Number(f[2]);
						break;
					case "area":
						emitter.m_Area = new Rect(Number(f[1]), Number(f[2]), Number(f[3]), Number(f[4]));
						break;
					case "velocity":
						emitter.m_VelocityMin = new Vector2(Number(f[1]), Number(f[2]));
						emitter.m_VelocityMax = new Vector2(Number(f[3]), Number(f[4]));
						break;
					case "gravity":
						emitter.m_Gravity = new Vector2(Number(f[1]), Number(f[2]));
						break;
					case "size":
						emitter.m_Size = new Vector2(Number(f[1]), Number(f[2]));
						break;
					case "colour":
						emitter.m_Colour = new Color(Number(f[1]), Number(f[2]), Number(f[3]), Number(f[4]));
						break;
				}
			}
		}

		static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		public void EnableAllEmitters(bool enable)
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				m_Emitters[i].m_Enabled = enable;
			}
		}

		/// <summary>
		/// Each emitter emits its burst at once.
		/// </summary>
		public void TriggerEmitters()
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				m_Emitters[i].Emit(m_Emitters[i].m_Burst);
			}
		}

		/// <summary>
		/// Where the system sits in SVG space; particles are drawn relative to it.
		/// </summary>
		public void SetRootOffset(Vector2 offset)
		{
			m_RootOffset = offset;
		}

		public void Update(float dt)
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				m_Emitters[i].Update(dt);
			}
		}

		public void Render(DRABETROSpriteRenderer renderer)
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				m_Emitters[i].Render(renderer, m_RootOffset);
			}
		}

		public void ClearAllParticles()
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				m_Emitters[i].Clear();
			}
		}

		public int GetNumActiveParticles()
		{
			int count = 0;
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				count += m_Emitters[i].GetNumActiveParticles();
			}
			return count;
		}

		/// <summary>
		/// True while an emitter is enabled or still has live particles.
		/// </summary>
		public bool HasActiveEmitters()
		{
			for (int i = 0; i < m_Emitters.Count; i++)
			{
				if (m_Emitters[i].IsActive())
				{
					return true;
				}
			}
			return false;
		}
	}
}
