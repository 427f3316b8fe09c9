/*
 * Holds a shader effect, its per-material parameter settings and a material definition whose
 * diffuse colour is pushed into the "SurfColor" parameter with alpha 1. The effect is not
 * serialized, so InitializeNonSerializedComponents looks it up again through the context's
 * template container by TemplateName. The Settings getter calls that method with the global open
 * context whenever settings are still null. Load binds the settings to the effect, applies them
 * with the matrices and can commit them, and CreateMaterial picks the textured subclass for
 * HighlightedTexturedFx effects.
 */
using System.Runtime.Serialization;

using SlimDX;
using SlimDX.Direct3D9;

using TeltaZo.IwGeometry;
using TeltaZo.Power;

namespace TeltaZo.Platform
{
	[System.Serializable]
	public class Material : Node
	{
		[OptionalField(VersionAdded = 2)]
		public IwMaterialDefinition MaterialInformation;

		[System.NonSerialized]
		private GraphicEffect m_effect;

		private GraphicEffectSettings m_settings;

		public IwMaterial MaterialDefinition { get; set; }

		public GraphicEffect Effect
		{
			get { return m_effect; }
			private set { m_effect = value; }
		}

		private string TemplateName { get; set; }

		public GraphicEffectSettings Settings
		{
			get
			{
				// Reading Settings while they are null triggers a full reinitialization from
				// Global.OpenContext, which still leaves them null if that context has no effect
				// container.
				if (m_settings == null)
				{
					InitializeNonSerializedComponents(Global.OpenContext);
				}

				return m_settings;
			}
			private set { m_settings = value; }
		}

		public Material(string templateName, PlatformContext context, NVidiaShader effect)
			: base(null)
		{
			TemplateName = templateName;

			if (effect != null)
			{
				Effect = effect;
				Settings = new GraphicEffectSettings(effect.DefaultSettings);
			}

			MaterialInformation = new IwMaterialDefinition(templateName + "_Material");
		}

		public Material(Material other)
			: base(other.Parent)
		{
			MaterialInformation = other.MaterialInformation;
			TemplateName = other.TemplateName;
			Name = other.Name;
			Effect = other.Effect;

			if (other.Settings != null)
			{
				Settings = new GraphicEffectSettings(other.Settings);

				if (MaterialInformation.DiffuseColor.HasValue)
				{
					IwVector3d c = MaterialInformation.DiffuseColor.Value;
                    // For example a diffuse colour of (0.5, 0.5, 0.5) becomes (0.5, 0.5, 0.5, 1),
                    // replacing whatever SurfColor the copied settings held.
                    Settings["SurfColor"] = new Vector4((float)c.x, (float)c.y, (float)c.z, 1);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes every Dispose call after the first do nothing.
			if (!disposed)
			{
				if (disposing)
				{
					if (Settings != null)
					{
						Settings.Dispose();
					}
				}

				base.Dispose(disposing);
				disposed = true;
			}
		}

		[OnDeserialized]
		void OnDeserializingInit(StreamingContext sc)
		{
			// Copies the diffuse colour from the MaterialDefinition property into
			// MaterialInformation, which OptionalField allows to be missing from the stream.
			if (MaterialDefinition != null)
			{
				if (MaterialInformation == null)
				{
					MaterialInformation = new IwMaterialDefinition("Unknown Material");
				}

				IwMaterialDefinition info = MaterialInformation;
				info.DiffuseColor = MaterialDefinition.DiffuseColor;
				MaterialInformation = info;
			}
		}

		public virtual Material Copy()
		{
			return new Material(this);
		}

		public virtual void InitializeNonSerializedComponents(PlatformContext context)
		{
			if (context == null || context.EffectContainer == null)
			{
				return;
			}

			MaterialTemplate templateMat = context.MaterialTemlateContainer[TemplateName];

			Effect = templateMat.DefaultMaterialInstance.Effect;

			NVidiaShader shader = Effect as NVidiaShader;

			if (MaterialInformation == null)
			{
				MaterialInformation = new IwMaterialDefinition("Unknown Material");
			}

			if (shader == null)
			{
				return;
			}

			// Existing settings are kept, so calling this twice does not overwrite a loaded
			// texture; the definition's colour below is pushed into them again.
			if (m_settings == null)
			{
				Settings = new GraphicEffectSettings(shader.DefaultSettings);
				Settings.InitializeNonSerializedComponents(Effect);
			}

			if (!MaterialInformation.DiffuseColor.HasValue)
			{
				// A missing colour defaults to mid gray here, but in this branch SurfColor keeps
				// the shader's default value.
				MaterialInformation.DiffuseColor = new IwVector3d(0.5, 0.5, 0.5);
			}
			else
			{
				IwVector3d c = MaterialInformation.DiffuseColor.Value;
                Settings["SurfColor"] = new Vector4((float)c.x, (float)c.y, (float)c.z, 1);
			}
		}

		public void Load(Matrix world, Matrix view, Matrix projection, bool commitChanges = true)
		{
			if (Settings.Effect == null)
			{
				// The settings are bound to the Direct3D effect on the first load only.
				Settings.Effect = Effect.DXEffect;
			}

			Settings.Load();

			Effect.SetMatrices(world, view, projection);

			// Passing false leaves the CommitChanges call to the caller.
			if (commitChanges)
			{
				Effect.DXEffect.CommitChanges();
			}
		}
		
		public static Material CreateMaterial(string templateName, NVidiaShader effect, PlatformContext context)
		{
			if (effect is HighlightedTexturedFx)
			{
				return new BasicMaterial(templateName, context, effect as HighlightedTexturedFx, null);
			}
			else
			{
				return new Material(templateName, context, effect);
			}
		}
	}
}
