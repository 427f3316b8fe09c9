/*
 * Extends a material with a colour texture stored in the effect settings under "ColorTexture".
 * LoadTexture looks for the texture bytes in the context's saved memory streams first, then on
 * disk, and saves a file it loaded from disk into the context so the next load of that path finds
 * the stream. The path is kept in TextureFileWithPath so InitializeNonSerializedComponents can
 * load the texture again and GetBitmap can read the same source as an image. Dispose releases the
 * texture before the base class disposes the settings.
 */
using System.Drawing;
using System.IO;

using SlimDX.Direct3D9;
using Texture=SlimDX.Direct3D9.Texture;

using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
	[System.Serializable]
	public class BasicMaterial : Material
	{
		public string TextureFileWithPath { get; set; }

		public Texture LoadTexture(PlatformContext context, string texturePath, out string textureWithPath)
		{
			textureWithPath = null;
			Texture texture = null;

			// A stream saved by an earlier load takes precedence over the file system.
			MemoryStream savedMemStream = context.GetSavedMemoryStream(texturePath);

			if (savedMemStream != null)
			{
				textureWithPath = texturePath;
				texture = GraphicEffect.LoadTextureFromMemoryStream(Global.Device, savedMemStream);
			}

			if (texture == null)
			{
				string fullpathMaterialName = GraphicEffect.FindMaterialWithPath(texturePath);

				if (fullpathMaterialName != null)
				{
					// The out path is set once a source is found, even if decoding then returns
					// null.
					textureWithPath = texturePath;
					texture = GraphicEffect.LoadTextureFromFile(Global.Device, fullpathMaterialName);

					if (texture != null)
					{
						// The file is saved only after a successful load, so a file that fails to
						// decode is not cached.
						context.SaveFileAsMemoryStream(fullpathMaterialName);
					}
				}
			}

			return texture;
		}

		public BasicMaterial(string templateName, PlatformContext context, HighlightedTexturedFx effect, string texturePath)
			: base(templateName, context, effect)
		{
			if (texturePath == null)
			{
				// A null path falls back to this default texture, which is how CreateMaterial
				// builds its textured materials.
				texturePath = @"HLSL_textures\default_color.dds";
			}

			string textureWithPath;
			Texture texture = LoadTexture(context, texturePath, out textureWithPath);
			TextureFileWithPath = textureWithPath;

			if (texture != null)
			{
				TextureFileWithPath = texturePath;
				Settings["ColorTexture"] = texture;
			}
		}

		public BasicMaterial(BasicMaterial other)
			: base((Material)other)
		{
			TextureFileWithPath = other.TextureFileWithPath;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (Settings != null)
				{
					Texture tex = Settings["ColorTexture"] as Texture;
					if (tex != null)
					{
						tex.Dispose();
					}
				}
			}

			base.Dispose(disposing);
		}

		public override Material Copy()
		{
			return new BasicMaterial(this);
		}

		public Bitmap GetBitmap()
		{
			MemoryStream savedMemStream = Global.OpenContext.GetSavedMemoryStream(TextureFileWithPath);

			if (savedMemStream != null)
			{
				return new Bitmap(savedMemStream);
			}

			string fullpathMaterialName = GraphicEffect.FindMaterialWithPath(TextureFileWithPath);

			if (fullpathMaterialName == null)
			{
				IwAssert.Fails();
				return null;
			}
			
			return new Bitmap(fullpathMaterialName);
		}

		public override void InitializeNonSerializedComponents(PlatformContext context)
		{
			base.InitializeNonSerializedComponents(context);

			if (TextureFileWithPath != null)
			{
				string textureWithPath;
				Texture texture = LoadTexture(context, TextureFileWithPath, out textureWithPath);

				if (texture != null)
				{
					Settings["ColorTexture"] = texture;
				}
			}
		}
	}
}
