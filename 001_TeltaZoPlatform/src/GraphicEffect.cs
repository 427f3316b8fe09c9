using System;
using System.ComponentModel;
using Power = TeltaZo.Power;
using SlimDX;
using SlimDX.Direct3D9;
using SubDLib = TeltaZo.SubdivisionLibrary;

namespace TeltaZo.Platform
{
    /// <summary>
    ///  class to provide the used effects in the application.  most effects only customize
    ///  options of general phong effect, but can be used to customize anyway needed.
    /// </summary>
    public abstract class GraphicEffect : Power.Node
    {
        /// <summary>
        ///  the SlimDX effect was loaded and used for real rendering options.  it is only set
        ///  at Initialization, so it is first possible to use the effect after Init().
        /// </summary>
        [NonSerialized()]
        protected Effect m_dxEffect;
        [NonSerialized()]
        protected Device device;

        /// <summary>
        ///  property to define surface color for effect, which is the same property as in
        ///  OpenGl mode, so not replacement is needed during switching context state
        /// </summary>
        [NonSerialized()]
        [Description("Surface Color")]
        [Power.Param(Title = "Surface Color")]
        public IwColor m_surfaceColor;

        public IwColor SurfaceColor
        {
            get { return m_surfaceColor; }
            set { m_surfaceColor = value; }
        }

        public delegate void UpdateGraphicsCallback();
        public static UpdateGraphicsCallback UpdateGraphicsEvent;

        protected GraphicEffect(EffectContainer parent)
            : base(parent)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // m_dxEffect is set only in Init. Disposing with disposing set to true before Init
                // has run throws a null reference error.
                m_dxEffect.Dispose();
            }
            base.Dispose(disposing);
        }

        public abstract void Init(Device device);

        public abstract void SetMatrices(Matrix world, Matrix view, Matrix projection);

        public Effect DXEffect
        {
            get { return m_dxEffect; }
        }
        #region Utility Code for SlimDX  Effects
        /// <summary>
        /// frequently affected changes in the effect must be commit before use by directX
        /// </summary>
        public void CommitChanges()
        {
            m_dxEffect.CommitChanges();
        }
        /// <summary>
        ///  interpretation of Effect.Begin() 
        /// </summary>
        /// <param name="flags"></param>
        /// <returns></returns>
        public int Begin(FX flags)
        {
            return m_dxEffect.Begin(flags);
        }
        /// <summary>
        ///  interpretation of Effect.BeginPass()
        /// </summary>
        /// <param name="iPass"></param>
        public void BeginPass(int iPass)
        {
            m_dxEffect.BeginPass(iPass);
        }
        /// <summary>
        ///  interpretation of Effect.EndPass() 
        /// </summary>
        public void EndPass()
        {
            m_dxEffect.EndPass();
        }
        /// <summary>
        ///  interpretation of Effect.End() 
        /// </summary>
        public void End()
        {
            m_dxEffect.End();
        }
        /// <summary>
        /// a name containing a drive separator is taken as a full path, otherwise the
        /// file is looked up as a media file.
        /// </summary>
        /// <param name="fileName">full path or media file name</param>
        /// <returns>the resolved path, or null</returns>
        public static string FindMaterialWithPath(string fileName)
        {
            string resolvedPath;

            // A colon is treated as a drive separator, so any name that contains one is used as
            // the path without a lookup.
            if (fileName.Contains(":"))
            {
                resolvedPath = fileName;
            }
            else
            {
                // The following will look in the project's Media folder...
                resolvedPath = UtilityToolkit.Utility.FindMediaFile(fileName);

            }
            // The error is shown only when the lookup gives null. A colon path is returned even
            // when the file does not exist.
            if (resolvedPath == null)
            {
                SubDLib.GlobalLibrary.GlobalCallback.DisplayError("Error - Invalid Path to Texture File");
            }

            return resolvedPath;
        }
        /// <summary>
        ///  interpretation of Texture.FromFile()
        /// </summary>
        /// <param name="device"></param>
        /// <param name="path"></param>
        /// <returns>a texture obeject to use as texture on the input</returns>
        public static Texture LoadTextureFromFile(Device device, string path)
        {
            // Zero width, height and mip levels let the size and mip chain come from the file. The
            // format is fixed to R8G8B8, and the default pool texture must be created again after
            // a device reset.
            Texture retTexture =
                Texture.FromFile(device, path, 0, 0, 0, Usage.None, Format.R8G8B8, Pool.Default, Filter.Default, Filter.Default, 0);

            if (retTexture == null)
            {
                SubDLib.GlobalLibrary.GlobalCallback.DisplayError("Error - Unable to Load Texture File");
            }
            return retTexture;
        }
        /// <summary>
        ///  interpretation of Texture.FromMemory()
        /// </summary>
        /// <param name="device"></param>
        /// <param name="textureStream"></param>
        /// <returns>converted bitmap which build on the input</returns>
        public static Texture LoadTextureFromMemoryStream(Device device, System.IO.MemoryStream textureStream)
        {
            int size = (int)textureStream.Length;
            byte[] fileBuffer = new byte[size];
            // The stream is rewound first, so the whole buffer is read even after the stream has
            // been written to. One Read call is expected to fill it, and its return value is not
            // checked.
            textureStream.Position = 0;
            textureStream.Read(fileBuffer, 0, size);
            Texture retTexture =
                    Texture.FromMemory(device, fileBuffer, 0, 0, 0, Usage.None, Format.R8G8B8, Pool.Default, Filter.Default, Filter.Default, 0);

            if (retTexture == null)
            {
                SubDLib.GlobalLibrary.GlobalCallback.DisplayError("Error - Unable to Load Texture File");
            }
            return retTexture;
        }
        #endregion
    }
}
