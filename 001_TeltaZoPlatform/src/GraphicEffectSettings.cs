/*
 * Wraps each parameter of a Direct3D 9 effect whose kind it supports in a typed holder, keeps the
 * names in a parallel array with a name-to-index dictionary, and pushes every stored value to the
 * effect when Load runs. The constructor walks the effect's parameters through
 * GraphicEffectParameter.Create and skips those for which it returns null. The indexer then reads
 * and writes values by name, and each holder checks the type of what is assigned. The effect, the
 * dictionary and the parameter handles are not serialized. After deserialization,
 * InitializeNonSerializedComponents must run before the indexer or Load, to restore the effect and
 * the lookup; handles are then resolved lazily. Texture parameters serialize only their name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeltaZo.UtilityToolkit;
using SlimDX;
using SlimDX.Direct3D9;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    /// <summary>
    /// This class provides a convenient way to access shader parameters.
    /// 
    /// See GraphicEffectParameter for details.
    /// </summary>
    [Serializable]
    public class GraphicEffectSettings : IDisposable
    {
        #region Construction/Destruction

        /// <summary>
        /// The settings keep a reference to the given effect, and each holder's constructor reads
        /// the effect's current value, so a new object starts with the values the fx file defines.
        /// </summary>
        public GraphicEffectSettings(Effect effect)
        {
            Effect = effect;
            m_parameterNames = new IwTArray<String>();
            m_parameters = new IwTArray<GraphicEffectParameter>();
            // Top-level parameters are counted here, and GetParameter with a null parent fetches
            // them by index from zero.
            int count = effect.Description.Parameters;
            for (int i = 0; i < count; ++i)
            {
                EffectHandle param = effect.GetParameter(null, i);
                ParameterDescription desc = effect.GetParameterDescription(param);
                // Create looks the parameter up again by name and picks a holder from its class
                // and type, e.g. a float3 becomes GraphicEffectParameter<Vector3>, while a string
                // parameter returns null and is left out of both arrays.
                GraphicEffectParameter gfxParam = GraphicEffectParameter.Create(effect, desc.Name);
                if (gfxParam != null)
                {
                    m_parameters.Add(gfxParam);
                    // Names are added only together with a holder, so index i in m_parameterNames
                    // and m_parameters always refers to the same parameter.
                    m_parameterNames.Add(desc.Name);
                }
            }
            // Builds the lookup at once; two parameters with the same name would make
            // Dictionary.Add throw.
            UpdateNameIndex();
        }

        // Copy constructor
        public GraphicEffectSettings(GraphicEffectSettings otherSettings)
        {
            // The effect is shared with the source, but each holder is copied, so setting a value
            // on the copy does not change the source's holders.
            Effect = otherSettings.Effect;
            m_parameterNames = new IwTArray<string>(otherSettings.m_parameterNames);
            m_parameters = new IwTArray<GraphicEffectParameter>(otherSettings.m_parameters.Size);
            foreach(GraphicEffectParameter param in otherSettings.m_parameters)
            {
                // Copy builds a new holder of the same concrete type; for a texture parameter the
                // new holder refers to the same texture object.
                m_parameters.Add(param.Copy());
            }
            UpdateNameIndex();
        }

        /// <summary>
        /// Dispose of the GraphicEffectSettings. This will also release the underlying parameter objects.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed arrays are released. Afterwards m_parameterNames is null, so the
        /// indexer (through UpdateNameIndex) or Load fails with a NullReferenceException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_parameterIndexByName = null;
                if (m_parameterNames != null)
                    m_parameterNames.Dispose();
                if (m_parameters != null)
                    m_parameters.Dispose();
                m_parameterNames = null;
                m_parameters = null;
            }
        }
        #endregion

        #region Non-Serialized Components

        // Effect and EffectHandles aren't serializable -> re-initialize
        // when Initialize is called.
        [NonSerialized]
        Effect m_effect;

        /// <summary>
        /// Null after deserialization or Dispose; ParameterIndexByName and UpdateNameIndex rebuild
        /// it from m_parameterNames.
        /// </summary>
        [NonSerialized]
        Dictionary<string, int> m_parameterIndexByName;
        #endregion

        #region Serialized Components
        /// <summary>
        /// A list of parameter names that match those in m_parameters
        /// </summary>
        IwTArray<String> m_parameterNames;

        /// <summary>
        /// A list of parameters that are used by this effect
        /// </summary>
        IwTArray<GraphicEffectParameter> m_parameters;


        #endregion

        #region Properties
        public Effect Effect
        {
            get
            {
                return m_effect;
            }
            set
            {
                m_effect = value;
            }
        }

        /// <summary>
        /// This property allows the settings to include an optional technique, otherwise the default one will be selected.
        /// </summary>
        public String Technique { get; set; }

        /// <summary>
        /// A dictionary mapping parameter names to the index within m_parameters.
        /// </summary>
        public Dictionary<String, int> ParameterIndexByName
        {
            get
            {
                // Rebuilt on first use after deserialization, so a lookup still works if
                // InitializeNonSerializedComponents has not yet run.
                if (m_parameterIndexByName == null)
                {
                    UpdateNameIndex();
                }
                return m_parameterIndexByName;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Intialize any non-serialiazble components (e.g. non-serializable member variables)
        /// </summary>
        public void InitializeNonSerializedComponents(GraphicEffect effect)
        {
            // Must come before the loop, since every holder is handed this effect.
            m_effect = effect.DXEffect;
            UpdateNameIndex();
            for (int i = 0; i < m_parameters.Size; ++i)
            {
                GraphicEffectParameter parameter = m_parameters[i];
                // Only the effect is stored in the holder, which keeps its serialized
                // VariableName; its handle is looked up on the next EffectHandle access.
                parameter.InitializeNonSerializedComponents(m_effect, m_parameterNames[i]);
            }
        }


        /// <summary>
        /// This indexer looks up a parameter by name and sets or gets the value.
        /// </summary>
        public Object this[String parameterName]
        {
            get
            {
                // An unknown name, including one whose parameter Create skipped, throws
                // KeyNotFoundException from the dictionary.
                int index = ParameterIndexByName[parameterName];
                return m_parameters[index].Value;
            }
            set
            {
                int index = ParameterIndexByName[parameterName];
                // The holder's setter checks the type without converting, e.g. assigning a double
                // to a float parameter throws InvalidCastException.
                m_parameters[index].Value = value;
            }
        }


        /// <summary>
        /// This method updates the dictionary that looks up paramter index by name.
        /// </summary>
        public void UpdateNameIndex()
        {
            if (m_parameterIndexByName == null)
                m_parameterIndexByName = new Dictionary<string, int>();
            // Cleared so that repeated calls rebuild the map instead of adding duplicates.
            m_parameterIndexByName.Clear();
            for (int i = 0; i < m_parameterNames.Size; ++i)
            {
                m_parameterIndexByName.Add(m_parameterNames[i], i);
            }
        }

        /// <summary>
        /// This method must be called after all of the paramters have been set and before becoming
        /// active.  This method sets the fx values on the GPU.
        /// </summary>
        internal void Load()
        {
            // With no Technique set, the effect's current technique is left as it is.
            if (Technique != null)
            {
                EffectHandle technique = Effect.GetTechnique(Technique);
                // An unknown technique name becomes an IwException instead of selecting no
                // technique.
                if (technique == null)
                {
                    throw new IwException("invalid technique name");
                }
                Effect.Technique = technique;
            }

            // The backing array is read directly, and the loop stops at Size rather than at the
            // array length.
            GraphicEffectParameter[] data = m_parameters.GetDataArray();
            int size = m_parameters.Size;
            for (int i = 0; i < size; ++i)
            {
                GraphicEffectParameter parameter = data[i];
                // The effect is set before Load because the lazy EffectHandle lookup and SetValue
                // both go through it.
                parameter.Effect = m_effect;
                parameter.Load();
            }
        }

        #endregion

        #region Helper Classes
        // Intermediate abstract base class.
        [Serializable]
        abstract class GraphicEffectParameter
        {
            #region Static
            /// <summary>
            /// Maps a parameter's class and type to a holder and returns null for anything else:
            /// row matrices become Matrix, scalars float, int or bool, vectors of 2 to 4 columns
            /// Vector2 to Vector4, and generic textures a texture holder.
            /// </summary>
            public static GraphicEffectParameter Create(Effect effect, String variableName)
            {
                EffectHandle handle = effect.GetParameter(null, variableName);
                ParameterDescription desc = effect.GetParameterDescription(handle);
                ParameterClass pClass = desc.Class;
                switch (pClass)
                {
                    case ParameterClass.MatrixRows:
                        // Only ParameterClass.MatrixRows is matched; a MatrixColumns parameter
                        // falls to the default branch and yields null, and any row matrix size is
                        // held as a full Matrix.
                        return new GraphicEffectParameter<Matrix>(effect, variableName);
                    case ParameterClass.Object:
                        ParameterType pType = desc.Type;
                        switch (pType)
                        {
                            // the rest are not supported since they dont map to XNA
                            case ParameterType.Texture:
                                // Only ParameterType.Texture is handled; Texture1D, Texture2D,
                                // Texture3D and TextureCube are other values and yield null.
                                return new GraphicEffectTextureParameter(effect, variableName);
                            default:
                                return null;
                        }
                    case ParameterClass.Scalar:
                        switch (desc.Type)
                        {
                            case ParameterType.Float:
                                return new GraphicEffectParameter<float>(effect, variableName);
                            case ParameterType.Int:
                                return new GraphicEffectParameter<int>(effect, variableName);
                            case ParameterType.Bool:
                                return new GraphicEffectParameter<bool>(effect, variableName);
                            default:
                                return null;
                        }
                    case ParameterClass.Vector:
                        // Chosen by column count alone, so a one-column vector returns null.
                        switch (desc.Columns)
                        {
                            case 2: return new GraphicEffectParameter<Vector2>(effect, variableName);
                            case 3: return new GraphicEffectParameter<Vector3>(effect, variableName);
                            case 4: return new GraphicEffectParameter<Vector4>(effect, variableName);
                            default:
                                return null;
                        }
                    default:
                        // unsupported or unknown class, so just return null
                        return null;
                }
            }


            #endregion

            #region Construction

            protected GraphicEffectParameter()
            {
                // default construction for derived classes
            }

            /// <summary>
            /// Rejects a null effect, a null name and an empty name before the handle is looked up.
            /// </summary>
            protected GraphicEffectParameter(Effect effect, String variableName)
            {
                if (effect == null)
                    throw new ArgumentNullException("effect");
                if (variableName == null)
                    throw new ArgumentNullException("variableName");
                if (variableName.Length == 0)
                    throw new ArgumentException("variableName");
                Effect = effect;
                VariableName = variableName;
                m_effectHandle = Effect.GetParameter(null, variableName);
            }

            #endregion

            #region Non-Serializable Components
            /// <summary>
            /// Not serialized, so it is null after deserialization until EffectHandle looks it up
            /// again.
            /// </summary>
            [NonSerialized]
            protected EffectHandle m_effectHandle;

            [NonSerialized]
            Effect m_effect;
            #endregion


            #region Properties

            public EffectHandle EffectHandle
            {
                get
                {
                    // Needs Effect to be set first; with a null effect this throws a
                    // NullReferenceException.
                    if (m_effectHandle == null)
                    {
                        m_effectHandle = Effect.GetParameter(null, VariableName);
                    }
                    return m_effectHandle;
                }
            }


            public String VariableName { get; set; }

            public Effect Effect
            {
                get
                {
                    return m_effect;
                }
                set
                {
                    m_effect = value;
                }
            }

            /// <summary>
            /// Stored as an untyped object; the derived classes check the type in their overrides
            /// before storing.
            /// </summary>
            public virtual Object Value
            {
                get; set;
            }

            /// <summary>
            /// Intialize any Non-serialized components. This is implemented seperately from the ones in Construction
            /// note that m_effectHandle is set lazily
            /// </summary>
            public void InitializeNonSerializedComponents(Effect effect, String variableName)
            {
                m_effect = effect;
            }
            #endregion

            #region Virtual methods

            public abstract GraphicEffectParameter Copy();

            public abstract void Load();

            #endregion
        }


        /// <summary>
        /// GraphicEffectParameter<T> is the object stored in the m_parameters arrays.  There are also
        /// derived specialized versions for special parameter types like texture.
        /// </summary>
        /// <typeparam name="T">The typename of the paramter type. e.g. GraphicEffectParameter<Matrix></GraphicEffectParameter></typeparam>
        [Serializable]
        class GraphicEffectParameter<T> : GraphicEffectParameter
            where T : struct
        {
            public GraphicEffectParameter(Effect effect, String variableName)
                : base(effect, variableName)
            {
                // The starting value is read from the effect, so it matches what the fx file or
                // earlier code has set there.
                Value = Effect.GetValue<T>(EffectHandle);
            }

            // copy constructor
            public GraphicEffectParameter(GraphicEffectParameter<T> other)
                : base(other.Effect, other.VariableName)
            {
                // Goes through the checking setter; a value taken from another holder of the same
                // T always passes.
                Value = other.Value;
            }

            public override Object Value
            {
                get
                {
                    return base.Value;
                }
                set
                {
                    // A null value fails at GetType with a NullReferenceException rather than an
                    // InvalidCastException.
                    Type valueType = value.GetType();
                    Type thisType = typeof(T);
                    // Because T is a struct, only a boxed T passes, e.g. a boxed int is rejected
                    // for a float parameter.
                    if (!thisType.IsAssignableFrom(valueType))
                        throw new InvalidCastException("New value must be of type " + thisType);
                    base.Value = value;
                }
            }
            public override void Load()
            {
                // The unboxing cast needs exactly T, which the setter ensures.
                Effect.SetValue<T>(EffectHandle, (T)Value);
            }

            public override GraphicEffectParameter Copy()
            {
                return new GraphicEffectParameter<T>(this);
            }
        }

        /// <summary>
        /// Holds a BaseTexture and serializes only the parameter name, with a version number,
        /// through ISerializable, so the texture itself is never persisted.
        /// </summary>
        [Serializable]
        class GraphicEffectTextureParameter : GraphicEffectParameter, System.Runtime.Serialization.ISerializable
        {
            public override Object Value
            {
                get
                {
                    return base.Value;
                }
                set
                {
                    // Null assignments are ignored, so the earlier texture, or null, stays in
                    // place.
                    if (value == null)
                        return;

                    Type valueType = value.GetType();
                    if (!typeof(BaseTexture).IsAssignableFrom(valueType))
                        throw new InvalidCastException("This parameter must be assigned a texture");
                    base.Value = value;
                }
            }
            public override GraphicEffectParameter Copy()
            {
                return new GraphicEffectTextureParameter(this);
            }

            public GraphicEffectTextureParameter(GraphicEffectTextureParameter other)
                : base(other.Effect, other.VariableName)
            {
                Value = other.Value;
            }

            public GraphicEffectTextureParameter(Effect effect, String variableName)
                : base(effect, variableName)
            {
                // Reads whatever texture the effect has bound to this parameter now.
                Value = Effect.GetTexture(EffectHandle);
            }

            public override void Load()
            {
                // Value is null when no texture was read or assigned, and that null is passed to
                // SetTexture.
                Effect.SetTexture(EffectHandle, (BaseTexture)Value);
            }

            #region ISerializable Members

            /// <summary>
            /// No effect or handle is set here; InitializeNonSerializedComponents or Load provides
            /// the effect, and the handle is then looked up lazily.
            /// </summary>
            public GraphicEffectTextureParameter(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                int version = info.GetInt32("version");
                // The bytes are the stream written by GetObjectData, which holds the
                // length-prefixed variable name.
                byte[] bytes = (byte[])info.GetValue("GraphicEffectTextureParameter", typeof(byte[]));
                System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes);
                IwDatabaseIO dbIO = new IwDatabaseIO(IwIOType.Read, ms);

                Int32 length;
                String variableName;
                dbIO.ABReadString(out length, out variableName);

                // Null is ignored by the setter, so the texture stays null until a new one is
                // assigned.
                Value = null;
                VariableName = variableName;
                dbIO.Dispose();
            }
            void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                // Written under "version" next to the name bytes, and read back by the
                // deserializing constructor.
                Int32 version = 1;

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                IwDatabaseIO dbIO = new IwDatabaseIO(IwIOType.Write, ms);

                // The length is written before the text, and ABReadString reads them back in the
                // same order.
                dbIO.ABWriteString(this.VariableName.Length, this.VariableName);
                byte[] bytes = ms.ToArray();
                info.AddValue("GraphicEffectTextureParameter", bytes);

                info.AddValue("version", version);
                dbIO.Dispose();
            }
            #endregion
        }
        #endregion
    }
}
