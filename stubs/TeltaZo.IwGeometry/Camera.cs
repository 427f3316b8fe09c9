// Stand-in for TeltaZo.IwGeometry (outside geometry kernel): camera definition (placement, target
// distance, clip planes, aspect ratio, field of view), kept as given, and material definitions (their
// colour).
using System;

namespace TeltaZo.IwGeometry
{
    [Serializable]
    public class IwCamera
    {
        /// <summary>Field of view used when none is given (the platform only reads it).</summary>
        private const double DefaultViewAngleDeg = 45.0;

        public IwCamera() { }

        public IwCamera(IwCamera other)
        {
            CameraPlacement = new IwAxis2Placement(other.CameraPlacement);
            TargetDistance = other.TargetDistance;
            ClipPlanes = new IwExtent1d(other.ClipPlanes.Min, other.ClipPlanes.Max);
            AspectRatio = other.AspectRatio;
            ViewAngleDeg = other.ViewAngleDeg;
            IsPerspectiveProjection = other.IsPerspectiveProjection;
        }

        public IwAxis2Placement CameraPlacement { get; set; } = new IwAxis2Placement();
        public double TargetDistance { get; set; }
        public IwExtent1d ClipPlanes { get; set; } = new IwExtent1d(0.0, 0.0);
        public double AspectRatio { get; set; } = 1.0;
        public double ViewAngleDeg { get; set; } = DefaultViewAngleDeg;
        public bool IsPerspectiveProjection { get; set; }

        /// <summary>The eye point: the origin of the camera placement.</summary>
        public IwVector3d Origin
        {
            get => CameraPlacement.Origin;
            set => CameraPlacement.Origin = value;
        }
    }

    [Serializable]
    public class IwMaterial
    {
        public IwVector3d DiffuseColor { get; set; }
    }

    [Serializable]
    public class IwMaterialDefinition
    {
        public IwMaterialDefinition(string name) { }

        public IwMaterialDefinition(string name, IwVector3d diffuseColor) : this(name)
        {
            DiffuseColor = diffuseColor;
        }

        public IwVector3d? DiffuseColor { get; set; }
    }
}
