// J17: the per-object command mode stack (CommandModeManager) and its shared registry of modes.
using System;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;
using Xunit;

namespace TeltaZo.Platform.Tests
{
    public class CommandModeTests
    {
        [Fact]
        public void ObjectModeStackKeepsTwoModesAndItsBottomMode()
        {
            // A construction plane is an editable geometry object that needs no Global.
            CommandModeManager modes = new ConstructionPlaneContainer(new Context("Open Context", null)).ActiveConstructionPlane.CommandModeManager;

            Assert.Throws<ArgumentException>(() => modes.PushCommandMode<SubDCommandModes.VPGAEdgeBlendCmdMode>());   // never registered

            var importMode = new SubDCommandModes.VPGAImportReferenceSurfaceCmdMode();
            modes.RegisterPlatformCommandMode(importMode);
            modes.RegisterPlatformCommandMode(new SubDCommandModes.VPGAImportReferenceSurfaceCmdMode());   // ignored: one per type
            modes.RegisterPlatformCommandMode(new SketchCommandModes.VPGASketchFilletCmdMode());
            Assert.Contains(importMode, modes.GetRegisteredCommandModes());

            modes.PushCommandMode<SubDCommandModes.VPGAImportReferenceSurfaceCmdMode>();
            modes.PushCommandMode<SketchCommandModes.VPGASketchFilletCmdMode>();
            modes.PushCommandMode<SketchCommandModes.VPGASketchFilletCmdMode>();   // the second mode is replaced, not stacked
            Assert.Equal(2, modes.StackCount);
            Assert.Same(importMode, modes.PreviousCommandMode);

            modes.PopCommandMode();
            modes.PopCommandMode();                                            // the bottom mode stays
            Assert.Same(importMode, modes.CurrentCommandMode);
        }

        private class ModeThatCannotStart : AbstractCommandMode
        {
            public override void Excape() { }
            public override void BeginMode(AbstractCommand workingCommand) { ErrorStartingMode = true; }
        }

        [Fact]
        public void AModeThatCannotStartLeavesTheLastCommandInPlace()
        {
            CommandModeManager modes = new ConstructionPlaneContainer(new Context("Open Context", null)).ActiveConstructionPlane.CommandModeManager;
            var extrude = new FaceExtrudeCmd(modes.Executive);
            extrude.Send();

            modes.RegisterPlatformCommandMode(new ModeThatCannotStart());
            modes.PushCommandMode<ModeThatCannotStart>();   // pushed with no command of its own
            Assert.Equal(0, modes.StackCount);
            Assert.Same(extrude, modes.Executive.CommandStack.CurrentCommand);
        }
    }
}
