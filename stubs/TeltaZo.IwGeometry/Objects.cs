// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): the base object with attributes,
// identifiable elements, attributes, assemblies and small kernel utilities (asserts, timer, progress).
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace TeltaZo.IwGeometry
{
    /// <summary>An element with an id that is unique within its owner.</summary>
    public interface IIdentifiable
    {
        int UniqueId { get; }
    }

    public interface IIdentifiableContainer
    {
    }

    /// <summary>Kernel base object: disposable, and carries a list of attributes.</summary>
    [Serializable]
    public class IwAObject : IDisposable
    {
        protected bool disposed;
        private IwTArray<IwAttribute> m_attributes;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            disposed = true;
        }

        public void AddAttribute(IwAttribute attribute)
        {
            if (m_attributes == null)
                m_attributes = new IwTArray<IwAttribute>();
            m_attributes.Add(attribute);
        }

        /// <summary>The first attribute with the given id, or null.</summary>
        public IwAttribute FindAttribute(int attributeId)
        {
            if (m_attributes != null)
            {
                foreach (IwAttribute a in m_attributes)
                    if (a != null && a.AttributeID == attributeId)
                        return a;
            }
            return null;
        }

        public void GetAttributes(IwTArray<IwAttribute> attributes)
        {
            attributes.ReSet();
            if (m_attributes != null)
                attributes.Append(m_attributes);
        }
    }

    [Serializable]
    public class IwAttribute : IwAObject
    {
        public IwAttribute() { }

        public IwAttribute(int attributeId, IwAttributeBehaviorType behavior)
        {
            AttributeID = attributeId;
        }

        public int AttributeID { get; protected set; }
    }

    [Serializable]
    public class IwVector3dAttribute : IwAttribute
    {
        private IwVector3d m_value;

        public IwVector3dAttribute(int attributeId, IwVector3d value, IwAttributeBehaviorType behavior)
            : base(attributeId, behavior)
        {
            m_value = value;
        }

        public IwVector3d GetValue() => m_value;
    }

    /// <summary>Base of the topological objects: breps, assemblies and assembly instances.</summary>
    [Serializable]
    public class IwTopology : IwAObject
    {
    }

    /// <summary>Nothing here makes assemblies (file input reads none): no name, no components.</summary>
    [Serializable]
    public class IwAssembly : IwTopology
    {
        public string GetName() => null;

        public void GetComponents(IwTArray<IwTopology> components) => components.ReSet();
    }

    /// <summary>Nothing here makes assembly instances (file input reads none): the getters give empty results.</summary>
    [Serializable]
    public class IwAssemblyInstance : IwTopology
    {
        public IwAssembly GetAssembly() => null;
        public IwAxis2Placement GetPlacement() => null;
        public IwVector3d GetScale() => default(IwVector3d);
        public string GetName() => null;
    }

    /// <summary>Base of the selection sets of libraries that build on the kernel.</summary>
    [Serializable]
    public class IwSelection : IwAObject
    {
    }

    public class IwPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public IwPropertyChangedEventArgs(string propertyName, bool updateCommand = false) : base(propertyName)
        {
            UpdateCommand = updateCommand;
        }

        public bool UpdateCommand { get; }
    }

    public class IwInvalidDataException : IwException
    {
        public IwInvalidDataException() : base("Invalid data.") { }
    }

    /// <summary>Receives progress reports from long kernel operations.</summary>
    public class IwProgressTracker
    {
    }

    /// <summary>Progress tracker for a BackgroundWorker (no operation here reports progress).</summary>
    public class IwProgressPrinter : IwProgressTracker
    {
        public IwProgressPrinter() { }

        public IwProgressPrinter(BackgroundWorker worker) { }
    }

    /// <summary>Kernel assertions: failures are reported on the trace output and do not stop the caller.</summary>
    public static class IwAssert
    {
        public static void Fails() => Trace.WriteLine("IwAssert: failure");

        public static void IsTrue(bool condition)
        {
            if (!condition)
                Fails();
        }

        public static void NotNull(object value) => IsTrue(value != null);

        public static void Message(string message) => Trace.WriteLine("IwAssert: " + message);

        public static void Warning(string message) => Trace.WriteLine("IwAssert warning: " + message);

        public static void Throw(IwThrowExceptions kind) => throw new IwException(kind.ToString());
    }

    public static class IwDebug
    {
        public static void WriteLine(string message) => Debug.WriteLine(message);
    }

    /// <summary>Stopwatch; Duration is in seconds.</summary>
    public class HiPerfTimer
    {
        private readonly Stopwatch m_watch = new Stopwatch();

        public void Start() => m_watch.Restart();

        public void Stop() => m_watch.Stop();

        public double Duration => m_watch.Elapsed.TotalSeconds;

        public double TimeSinceStart() => m_watch.Elapsed.TotalSeconds;

        public void ShowAndReStart(string label)
        {
            Trace.WriteLine(label + ": " + TimeSinceStart() + " s");
            Start();
        }
    }

    /// <summary>Enum converter that shows each value by its Description attribute when it has one.</summary>
    public class EnumTypeConverter : EnumConverter
    {
        public EnumTypeConverter(Type enumType) : base(enumType) { }

        public string GetDisplayName(object value)
        {
            string name = Enum.GetName(EnumType, value);
            if (name == null)
                return Convert.ToString(value);
            var field = EnumType.GetField(name);
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description != null ? description.Description : name;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
                return GetDisplayName(value);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>Type description provider that defers to the type's default provider.</summary>
    public class UITypeDescriptionProvider : TypeDescriptionProvider
    {
        public UITypeDescriptionProvider(Type type) : base(TypeDescriptor.GetProvider(type)) { }
    }

    // Names that callers only alias.
    public class IwPoint { }
    public class Primitives { }
    public class Rectangle { }
}
