using System;
using System.Collections.Generic;
using TeltaZo.Platform;

using SlimDX;
using SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
	/// <summary>
	/// A collection of materials
	/// </summary>
	public class MaterialTemplateContainer : IDisposable
	{
		private Dictionary<string, MaterialTemplate> m_registry = new Dictionary<string, MaterialTemplate>();

		public MaterialTemplateContainer(PlatformContext context)
		{
			// If not DirectX, build default with reflective metal
			if (context.EffectContainer is null)
			{
				AddMaterialTemplate(context, BuiltinMaterialType.Zebra, null);
				AddMaterialTemplate(context, BuiltinMaterialType.ReflectiveMetal, null);
				AddMaterialTemplate(context, BuiltinMaterialType.Wood, null);
				AddMaterialTemplate(context, BuiltinMaterialType.HighlightedTextured, null);
				return;
			}

			AddMaterialTemplate(context, BuiltinMaterialType.Zebra,					context.EffectContainer[BuiltinEffect.Zebra] as NVidiaShader);
			AddMaterialTemplate(context, BuiltinMaterialType.ReflectiveMetal,	context.EffectContainer[BuiltinEffect.ReflectiveMetal] as NVidiaShader);
			AddMaterialTemplate(context, BuiltinMaterialType.Wood,							context.EffectContainer[BuiltinEffect.Wood] as NVidiaShader);
			AddMaterialTemplate(context, BuiltinMaterialType.HighlightedTextured,	context.EffectContainer[BuiltinEffect.HighlightedTextured] as NVidiaShader);
		}

		/// <summary>
		/// Add a new Material Template with the given templateName and effect.
		/// If an effect template already exists with this name, this method will throw an exception.
		/// Each material template may have any number of materials that instantiate itself.
		/// There are no restrictions on how the template determines its effect template.
		/// </summary>
		/// <param name="templateName">A unique identifier for the templateName</param>
		/// <param name="effect">An NVidiaShader instance template. This effect must have the techniques for Shading (Clip, nonClip, and FaceSelect)</param>
		public void AddMaterialTemplate(PlatformContext context, string templateName, NVidiaShader effect)
		{
			MaterialTemplate template = new MaterialTemplate(context, templateName, effect);
			// Dictionary.Add throws ArgumentException on a duplicate name, so each name can be
			// registered only once.
			m_registry.Add(templateName, template);
		}

		private void AddMaterialTemplate(PlatformContext context, BuiltinMaterialType material, NVidiaShader effect)
		{
			// Built-in templates are keyed by the enum's name, which is what the
			// BuiltinMaterialType indexer looks up.
			string materialName = (material).ToString();
			AddMaterialTemplate(context, materialName, effect);
		}

		public MaterialTemplate this[string templateName]
		{
			get
			{
				if (templateName == null)
				{
					throw new ArgumentNullException("materialName");
				}
				// Unknown names throw rather than return null.
				if (!(m_registry.ContainsKey(templateName)))
				{
					throw new KeyNotFoundException("Unknown material name " + templateName);
				}
				return m_registry[templateName];
			}
		}
		public MaterialTemplate this[BuiltinMaterialType template]
		{
			get
			{
				string materialName = (template).ToString();
				return this[materialName];
			}
		}
		/// <summary>
		/// Releases the effect templates
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Disposes each template, but the registry keeps the disposed entries.
				foreach (KeyValuePair<string, MaterialTemplate> entry in m_registry)
				{
					entry.Value.Dispose();
				}
			}
		}
	}

	/// <summary>
	/// Effect Templates are NVidiaShader instances that 
	/// are used to keep a connection to the runtime
	/// implementation of MaterialTemplate interface.
	/// This indirection mechanism keeps IwObject data separate 
	/// from any implementation specific (DirectX) code.
	/// The MaterialTemplate instance contain template 
	/// Material instance which follow the Template design pattern.
	/// The MT template material should be copied/clonned
	/// into new instances everytime we do not use the MT default
	/// which is "lazily" instantiated when checking the
	/// DefaultMaterialInstance member.
	/// </summary>
	public class MaterialTemplate : IDisposable
	{
		public string Name { get; private set; }
		public Material DefaultMaterialInstance { get; set; }

		public MaterialTemplate(PlatformContext context, string templateName, NVidiaShader effect)
		{
			this.Name = templateName;
			this.DefaultMaterialInstance = Material.CreateMaterial(templateName, effect, context);
		}
		public MaterialTemplate(string templateName, Material material)
		{
			this.Name = templateName;
			// Stores the result of Copy(), not the caller's instance.
			this.DefaultMaterialInstance = material.Copy() as Material;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DefaultMaterialInstance.Dispose();
				this.DefaultMaterialInstance = null;
				this.Name = null;

			}
		}

		public Material Instantiate()
		{
			// Each call returns a fresh copy of the default. After Dispose the default is null, so
			// a call then throws NullReferenceException.
			Material instance = this.DefaultMaterialInstance.Copy() as Material;
			return instance;
		}
	}
}
