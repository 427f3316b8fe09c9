// Stand-in for SlimDX.Direct3D9 (outside Direct3D wrapper): Effect and its handles.
// No shader is compiled here: an effect keeps the values and textures set on it, by parameter name,
// and its parameters are the names asked for or set so far.
using System;
using System.Collections.Generic;

namespace SlimDX.Direct3D9
{
    public class EffectHandle
    {
        public EffectHandle(string name) { Name = name; }

        public string Name { get; private set; }

        public static implicit operator EffectHandle(string name) { return name == null ? null : new EffectHandle(name); }
    }

    public struct EffectDescription
    {
        public int Parameters { get; set; }
    }

    public struct ParameterDescription
    {
        public string Name { get; set; }
        public ParameterClass Class { get; set; }
        public ParameterType Type { get; set; }
        public int Columns { get; set; }
    }

    public class Effect : IDisposable
    {
        private readonly List<string> m_names = new List<string>();
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public EffectHandle Technique { get; set; }

        public EffectDescription Description
        {
            get { return new EffectDescription { Parameters = m_names.Count }; }
        }

        /// <summary>The named parameter; it is added to the effect's parameters if new.</summary>
        public EffectHandle GetParameter(EffectHandle parameter, string name)
        {
            if (!m_names.Contains(name)) m_names.Add(name);
            return new EffectHandle(name);
        }

        /// <summary>The parameter at index, or null past the end.</summary>
        public EffectHandle GetParameter(EffectHandle parameter, int index)
        {
            return index >= 0 && index < m_names.Count ? new EffectHandle(m_names[index]) : null;
        }

        public EffectHandle GetTechnique(string name) { return new EffectHandle(name); }

        public void SetValue<T>(EffectHandle parameter, T value) where T : struct { Store(parameter, value); }

        public T GetValue<T>(EffectHandle parameter) where T : struct
        {
            object value;
            return m_values.TryGetValue(parameter.Name, out value) && value is T ? (T)value : default(T);
        }

        public void SetTexture(EffectHandle parameter, BaseTexture texture) { Store(parameter, texture); }

        public BaseTexture GetTexture(EffectHandle parameter)
        {
            object value;
            return m_values.TryGetValue(parameter.Name, out value) ? value as BaseTexture : null;
        }

        /// <summary>Describes a parameter from the kind of value it holds.</summary>
        public ParameterDescription GetParameterDescription(EffectHandle parameter)
        {
            object value;
            m_values.TryGetValue(parameter.Name, out value);
            ParameterDescription d = new ParameterDescription { Name = parameter.Name, Class = ParameterClass.Scalar, Type = ParameterType.Float, Columns = 1 };
            if (value is Matrix) { d.Class = ParameterClass.MatrixRows; d.Columns = 4; }
            else if (value is Vector2) { d.Class = ParameterClass.Vector; d.Columns = 2; }
            else if (value is Vector3) { d.Class = ParameterClass.Vector; d.Columns = 3; }
            else if (value is Vector4 || value is Color4) { d.Class = ParameterClass.Vector; d.Columns = 4; }
            else if (value is int) d.Type = ParameterType.Int;
            else if (value is bool) d.Type = ParameterType.Bool;
            else if (value is BaseTexture) { d.Class = ParameterClass.Object; d.Type = ParameterType.Texture; }
            else if (!(value is float)) { d.Class = ParameterClass.Object; d.Type = ParameterType.Void; }
            return d;
        }

        /// <summary>Returns the number of passes of the technique: one.</summary>
        public int Begin(FX flags) { return 1; }
        public void BeginPass(int pass) { }
        public void EndPass() { }
        public void End() { }
        public void CommitChanges() { }
        public void Dispose() { }

        private void Store(EffectHandle parameter, object value)
        {
            if (!m_names.Contains(parameter.Name)) m_names.Add(parameter.Name);
            m_values[parameter.Name] = value;
        }
    }
}
