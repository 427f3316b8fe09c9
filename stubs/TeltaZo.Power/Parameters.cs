// Stand-in for TeltaZo.Power (outside scene-graph framework): named parameters with defaults (limits are taken but not kept).
using System;
using System.Collections.Generic;

namespace TeltaZo.Power
{
    /// <summary>
    /// The description of a parameter that objects of one type carry: name and the registered
    /// default. Templates are registered once per owner type and found by name.
    /// </summary>
    public abstract class ParameterTemplate
    {
        private static readonly Dictionary<Type, List<ParameterTemplate>> s_registry =
            new Dictionary<Type, List<ParameterTemplate>>();

        protected ParameterTemplate(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public static ParameterTemplate<T> Register<T>(string name, Type ownerType, T defaultValue, T min, T max, T increment)
        {
            ParameterTemplate<T> template = new ParameterTemplate<T>(name, defaultValue);
            lock (s_registry)
            {
                List<ParameterTemplate> templates;
                if (!s_registry.TryGetValue(ownerType, out templates))
                {
                    templates = new List<ParameterTemplate>();
                    s_registry.Add(ownerType, templates);
                }
                if (templates.Exists(t => t.Name == name))
                {
                    throw new ArgumentException("A parameter named " + name + " is already registered for " + ownerType.Name);
                }
                templates.Add(template);
            }
            return template;
        }

        /// <summary>The template registered under this name for the type or one of its bases, or null.</summary>
        internal static ParameterTemplate Find(Type type, string name)
        {
            lock (s_registry)
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    List<ParameterTemplate> templates;
                    if (s_registry.TryGetValue(t, out templates))
                    {
                        ParameterTemplate found = templates.Find(p => p.Name == name)
                            ?? templates.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
            return null;
        }

        internal abstract object DefaultObject { get; }
    }

    public sealed class ParameterTemplate<T> : ParameterTemplate
    {
        internal ParameterTemplate(string name, T defaultValue) : base(name)
        {
            Default = defaultValue;
        }

        public T Default { get; private set; }

        internal override object DefaultObject
        {
            get { return Default; }
        }
    }

    /// <summary>A parameter of one object: its template.</summary>
    public class Parameter
    {
        public Parameter(ParameterTemplate template)
        {
            Template = template;
        }

        public ParameterTemplate Template { get; private set; }
    }

    /// <summary>
    /// An object whose settings are parameters: values that were never set read as the
    /// registered default.
    /// </summary>
    [Serializable]
    public class BaseObject
    {
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        public T GetValue<T>(ParameterTemplate<T> template)
        {
            object value;
            return m_values.TryGetValue(template.Name, out value) ? (T)value : template.Default;
        }

        /// <summary>The value stored under the name, else the registered default, else default(T).</summary>
        public T GetValue<T>(string name)
        {
            object value;
            if (m_values.TryGetValue(name, out value))
            {
                return (T)value;
            }
            ParameterTemplate template = ParameterTemplate.Find(GetType(), name);
            return template != null ? (T)template.DefaultObject : default(T);
        }

        public void SetValue<T>(ParameterTemplate<T> template, T value)
        {
            m_values[template.Name] = value;
        }

        /// <summary>Stores a value by name; a name with no template nor value is refused unless addIfMissing.</summary>
        public void SetValue(string name, object value, bool addIfMissing)
        {
            if (!addIfMissing && !m_values.ContainsKey(name) && ParameterTemplate.Find(GetType(), name) == null)
            {
                throw new ArgumentException("No parameter named " + name + " on " + GetType().Name);
            }
            m_values[name] = value;
        }

        /// <summary>The parameter registered under the name; its Template is null when there is none.</summary>
        public Parameter GetParameter(string name)
        {
            return new Parameter(ParameterTemplate.Find(GetType(), name));
        }
    }

    /// <summary>Marks a property as a parameter shown in the edit panel.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class ParamAttribute : Attribute
    {
        public string Title { get; set; }

        public double Min { get; set; }

        public double Max { get; set; }

        public double Inc { get; set; }

        public object Default { get; set; }
    }
}
