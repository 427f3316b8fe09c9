/*
 * Keeps a registry of shader effects for a Direct3D 9 device in two parallel arrays, where the
 * name at each index identifies the shader at the same index. Init registers the ten built-in
 * effects under their enum names and makes the highlighted textured effect the active child. It
 * then initialises each child effect with the device and registers a type description provider for
 * that child's runtime type. Both indexers scan the name array, and disposal releases each shader,
 * both arrays and the resource cache.
 */
using System;
using System.ComponentModel;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using SlimDX.Direct3D9;

namespace TeltaZo.Platform
{
    [Serializable]
    public class EffectContainer : NodeContainer
    {
        /// <summary>
        /// Entry i names the shader at m_effect[i], so the two arrays must always be appended
        /// together and in the same order.
        /// </summary>
        private IwTArray<string> m_effectName = new IwTArray<string>();

        private IwTArray<NVidiaShader> m_effect = new IwTArray<NVidiaShader>();

        /// <summary>
        /// Runs the base component setup first, so the built-in effects are registered after the
        /// container itself is initialised.
        /// </summary>
        public void InitializeComponent(Device device)
        {
            base.InitializeComponent();
            Init(device);
        }

        public void Init(Device device)
        {
            Name = "Effects Container";

            AddBuiltinEffect(BuiltinEffect.Wireframe, new WireframeFX(device, this));
            AddBuiltinEffect(BuiltinEffect.ViewDependent, new ViewDependentFx(device, this));
            AddBuiltinEffect(BuiltinEffect.ReflectiveMetal, new ReflectiveMetalFx(device, this));
            AddBuiltinEffect(BuiltinEffect.Wood, new WoodFx(device, this));
            AddBuiltinEffect(BuiltinEffect.HighlightedTextured, new HighlightedTexturedFx(device, this));
            AddBuiltinEffect(BuiltinEffect.VariableRadiusCylinder, new VariableRadiusCylinderFx(device, this));
            AddBuiltinEffect(BuiltinEffect.InstancedVariableRadiusCylinder, new InstancedVariableRadiusCylinderFx(device, this));
            AddBuiltinEffect(BuiltinEffect.VariableRadiusSphere, new VariableRadiusSphereFx(device, this));
            AddBuiltinEffect(BuiltinEffect.InstancedVariableRadiusSphere, new InstancedVariableRadiusSphereFx(device, this));
            AddBuiltinEffect(BuiltinEffect.Zebra, new ZebraFX(device, this));

            // The enum indexer selects this effect, so the line must follow the AddBuiltinEffect
            // calls or the lookup finds no match.
            ActiveChild = this[BuiltinEffect.HighlightedTextured];

            foreach (GraphicEffect effectInstance in Children)
            {
                effectInstance.Init(device);
                TypeDescriptor.AddProvider(new UITypeDescriptionProvider(effectInstance.GetType()), effectInstance.GetType());
            }
        }

        public EffectContainer(Device device)
            : base(null)
        {
            Init(device);
        }

        protected override void Dispose(bool disposing)
        {
            // Shaders are disposed before the arrays that hold them, and the resource cache is
            // cleared before base disposal runs.
            if (disposing)
            {
                if (m_effectName != null)
                {
                    m_effectName.Dispose();
                }
                m_effectName = null;
                if (m_effect != null)
                {
                    foreach (NVidiaShader effectInstance in m_effect)
                    {
                        effectInstance.Dispose();
                    }
                    m_effect.Dispose();
                }
                ResourceCache.ClearResourceCache();
                base.Dispose(disposing);
            }
        }

        public NVidiaShader this[BuiltinEffect effectId]
        {
            get
            {
                // Enum ToString gives the member name, so BuiltinEffect.Wood is found under
                // "Wood", the name AddBuiltinEffect stored for it.
                string effectName = effectId.ToString();
                for (int i = 0; i < m_effectName.Size; i++)
                {
                    if (effectName == m_effectName[i])
                    {
                        return m_effect[i];
                    }
                }
                // When no name matches, the assertion fires and null is returned; if a name
                // repeats, the first matching index wins.
                IwAssert.Fails();
                return null;
            }
        }

        public NVidiaShader this[string effectName]
        {
            get
            {
                for (int i = 0; i < m_effectName.Size; i++)
                {
                    if (effectName == m_effectName[i])
                    {
                        return m_effect[i];
                    }
                }
                IwAssert.Fails();
                return null;
            }
        }

        private void AddBuiltinEffect<TEffect>(BuiltinEffect effectId, TEffect effect)
            where TEffect : NVidiaShader
        {
            // Any ArgumentException raised while adding is logged, then replaced by a new one that
            // names the effect and points callers to the string indexer.
            try
            {
                string displayName = effectId.ToString();
                //Add Effect to Container
                m_effectName.Add(displayName);
                m_effect.Add(effect);
            }
            catch (ArgumentException ex)
            {
                IwDebug.WriteLine(ex.ToString());
                throw new ArgumentException(
                    String.Format("An effect of name {0} has already been added" +
                                  "to the effect container. To retrieve the effect, use EffectContainer[effectName]", effect.Name));
            }
        }

        /// <summary>
        /// Registers an external shader under a name the caller chooses; the string indexer finds
        /// it by that exact name.
        /// </summary>
        public void AddEffect(string name, string path)
        {
            m_effectName.Add(name);
            m_effect.Add(new NVidiaShader(this, path, name));
        }

        public GraphicEffect ActiveEffect
        {
            get { return (GraphicEffect)ActiveChild; }
        }

        public GraphicEffect[] Effects
        {
            get
            {
                // Each child is cast to GraphicEffect, so a child of any other type throws
                // InvalidCastException here.
                System.Collections.ArrayList children = base.Children;
                int length = children.Count;
                GraphicEffect[] effects = new GraphicEffect[length];
                for (int i = 0; i < length; i++)
                {
                    effects[i] = (GraphicEffect)children[i];
                }
                return effects;
            }
        }
    }
}
