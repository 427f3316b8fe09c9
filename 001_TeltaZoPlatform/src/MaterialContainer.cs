/*
 * Builds and keeps a fixed set of shared materials: eight coloured ones and a textured one, all
 * instantiated from the HighlightedTextured template, plus one from the Zebra template. Each is
 * also added as a child node, and InitializeNonSerializedComponents walks the children to rebuild
 * their effects and settings, which pushes each definition's colour into the shader.
 * GetOrCreateMaterial looks up a child by diffuse colour and, when none matches, instantiates a
 * new material from the textured template carrying that colour.
 */
using System;
using System.Collections;
using System.Text;

using TeltaZo.IwGeometry;
using TeltaZo.Power;

using SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
	[Serializable]
	public class MaterialContainer : NodeContainer
	{
		public Material BasicTexture;
		public Material BasicWhite;
		public Material BasicGray;
		public Material BasicBlue;
		public Material BasicRed;
		public Material BasicGreen;
		public Material BasicPurple;
		public Material BasicCyan;
		public Material BasicYellow;
		public Material ZebraMaterial;

		public MaterialContainer(PlatformContext context)
			: base(context)
		{
			Name = "Material Container";

			MaterialTemplate basicTexTemplate = context.MaterialTemlateContainer[BuiltinMaterialType.HighlightedTextured];

			IwMaterialDefinition white   = new IwMaterialDefinition("White",  new IwVector3d(1, 1, 1));
			IwMaterialDefinition gray    = new IwMaterialDefinition("Gray",   new IwVector3d(0.5, 0.5, 0.5));
			IwMaterialDefinition red     = new IwMaterialDefinition("Red",    new IwVector3d(1, 0, 0));
			IwMaterialDefinition green   = new IwMaterialDefinition("Green",  new IwVector3d(0, 1, 0));
			IwMaterialDefinition blue    = new IwMaterialDefinition("Blue",   new IwVector3d(0, 0, 1));
			IwMaterialDefinition purple  = new IwMaterialDefinition("Purple", new IwVector3d(1, 0, 1));
			IwMaterialDefinition cyan    = new IwMaterialDefinition("Cyan",   new IwVector3d(0, 1, 1));
			IwMaterialDefinition yellow  = new IwMaterialDefinition("Yellow", new IwVector3d(1, 1, 0));

			BasicTexture = basicTexTemplate.Instantiate();
			BasicWhite   = basicTexTemplate.Instantiate();
			BasicGray    = basicTexTemplate.Instantiate();
			BasicRed     = basicTexTemplate.Instantiate();
			BasicGreen   = basicTexTemplate.Instantiate();
			BasicBlue    = basicTexTemplate.Instantiate();
			BasicPurple  = basicTexTemplate.Instantiate();
			BasicCyan    = basicTexTemplate.Instantiate();
			BasicYellow  = basicTexTemplate.Instantiate();

			// BasicTexture and BasicWhite get the same white definition; they differ only in
			// TextureEnabled, which is set during initialization.
			BasicTexture.MaterialInformation = white;
			BasicWhite.MaterialInformation   = white;
			BasicGray.MaterialInformation    = gray;
			BasicRed.MaterialInformation     = red;
			BasicGreen.MaterialInformation   = green;
			BasicBlue.MaterialInformation    = blue;
			BasicPurple.MaterialInformation  = purple;
			BasicCyan.MaterialInformation    = cyan;
			BasicYellow.MaterialInformation  = yellow;

			ZebraMaterial = context.MaterialTemlateContainer[BuiltinMaterialType.Zebra].Instantiate();

			// Add children last so InitializeNonSerializedComponents() can get the proper materials

			AddChild(BasicTexture);
			AddChild(BasicWhite);
			AddChild(BasicGray);
			AddChild(BasicRed);
			AddChild(BasicGreen);
			AddChild(BasicBlue);
			AddChild(BasicPurple);
			AddChild(BasicCyan);
			AddChild(BasicYellow);
			AddChild(ZebraMaterial);

			// This runs after the definitions are assigned, so each child's SurfColor is taken
			// from its own colour.
			InitializeNonSerializedComponents(context);
		}

		public void InitializeNonSerializedComponents(PlatformContext context)
		{
			// Children is null after deserialization when no child list was restored; the fields
			// are then re-added and this local is refreshed, so the per-child pass below still
			// runs for that call.
			ArrayList children = Children;
			
			if (children == null)
			{
				AddChild(BasicTexture);
				AddChild(BasicWhite);
				AddChild(BasicGray);
				AddChild(BasicRed);
				AddChild(BasicGreen);
				AddChild(BasicBlue);
				AddChild(BasicPurple);
				AddChild(BasicCyan);
				AddChild(BasicYellow);
				AddChild(ZebraMaterial);
				children = Children;
			}
			
			if (children != null)
			{
				// A child that is not a Material would throw an InvalidCastException here.
				foreach (Material child in children)
				{
					child.InitializeNonSerializedComponents(context);
				}
			}

			if (BasicTexture.Settings != null)
			{
				// Only BasicTexture gets this flag; the other materials keep the shader's default
				// for the parameter.
				BasicTexture.Settings["TextureEnabled"] = true;
			}
		}

		public Material GetOrCreateMaterial(IwVector3d color)
		{
			ArrayList materials = Children;

			// Materials without a diffuse colour are skipped, and the first child within
			// IwMath.EffectiveZero of the requested colour wins: asking for (1, 1, 1) returns
			// BasicTexture rather than BasicWhite, because it was added first.
			foreach (Material material in materials)
			{
				if (!material.MaterialInformation.DiffuseColor.HasValue)
				{
					continue;
				}

				IwVector3d materialColor = material.MaterialInformation.DiffuseColor.Value;
				double distanceBetween = materialColor.DistanceBetween(color);

				if (distanceBetween < IwMath.EffectiveZero)
				{
					return material;
				}
			}

			// The new material is not added to Children.
			Material newMaterial = Global.OpenContext.MaterialTemlateContainer[BuiltinMaterialType.HighlightedTextured].Instantiate();

			int count = materials.Count;
			StringBuilder materialName = new StringBuilder();
			// The name uses the current child count, so with the ten built-in children it becomes
			// "Material_10".
			materialName.AppendFormat("Material_{0:d}", count);
			IwMaterialDefinition materialDefinition = new IwMaterialDefinition(materialName.ToString(), color);
			newMaterial.MaterialInformation = materialDefinition;

			return newMaterial;
		}
	}
}
