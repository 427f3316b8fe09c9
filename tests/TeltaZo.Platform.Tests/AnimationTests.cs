// J65: animation keys. Rotation keys are interpolated linearly between keyed frames when the
// animation object's current frame changes; rotations about different axes at one frame are kept apart.
using System;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using Xunit;

namespace TeltaZo.Platform.Tests
{
    public class AnimationTests
    {
        private static double AngleFromX(IwObjectInWorld node)
        {
            return IwMath.RadiansToDegrees(Math.Acos(node.NodePlacement.XAxis.Dot(IwVector3d.UnitX)));
        }

        [Fact]
        public void CurrentFrameTurnsTheNodeByTheInterpolatedKeys()
        {
            var node = new IwObjectInWorld(null);
            var animation = new VPGAAnimationObject();
            var path = new AnimationPath(node, 0, 30);
            path.AddNodeDeltaRotation(30, IwVector3d.Zero, IwVector3d.UnitZ, 90);   // keys given out of order
            path.AddNodeDeltaRotation(10, IwVector3d.Zero, IwVector3d.UnitZ, 30);
            path.AddNodeDeltaRotation(10, IwVector3d.Zero, IwVector3d.UnitZ, 30);   // same frame and axis: merged
            animation.m_animationPaths.Add(path);

            Assert.Equal(new[] { 10, 30 }, new[] { path.m_rotationSequence[0].m_frame, path.m_rotationSequence[1].m_frame });
            Assert.Equal(1, path.m_rotationSequence[0].m_rotationAngleDeg.Size);

            animation.CurrentFrame = 5;    // half way to the first key
            Scene.Near(30, AngleFromX(node), 1e-6);
            animation.CurrentFrame = 20;   // the first key and half of the second
            Scene.Near(105, AngleFromX(node), 1e-6);
            animation.CurrentFrame = 40;   // past the last key
            Scene.Near(150, AngleFromX(node), 1e-6);

            // A copy sits beside its source and plays the same keys.
            var copy = new VPGAAnimationObject(animation, default(CopyConstructorFlags));
            Assert.Null(copy.Parent);
            Assert.Equal(40, copy.CurrentFrame);
            copy.CurrentFrame = 5;
            Scene.Near(30, AngleFromX(node), 1e-6);

            // Rotations about different axes at one frame are kept apart.
            var sequence = new AnimationRotationSequence(10, IwVector3d.Zero, IwVector3d.UnitZ, 10);
            sequence.AddRotationDelta(IwVector3d.Zero, IwVector3d.UnitX, 20);
            sequence.AddRotationDelta(IwVector3d.Zero, IwVector3d.UnitX, 5);
            Assert.Equal(new[] { 10.0, 25.0 }, new[] { sequence.m_rotationAngleDeg[0], sequence.m_rotationAngleDeg[1] });
        }
    }
}
