using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using TeltaZo.IwGeometry;
using TeltaZo.Power;
using TeltaZo.Power.Platform.Resources.Strings;
using TeltaZo.SubdivisionLibrary;
using TeltaZo.SubdivisionLibrary.Resources.Strings;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Class used to perform command operations in the platform system
	/// </summary>
	public partial class UISubDModelingCommands
	{
		#region Quick Connect Command

		/// <summary>
		/// command used to merge two half edges together
		/// </summary>
		public static RibbonCommand SubDQuickConnectCommand
		{
			get
			{
				// The command is created on first access and cached, so every ribbon element bound
				// to it shares one instance.
				return subDQuickConnectCommand ?? (subDQuickConnectCommand = new RibbonCommand("SubDQuickConnectCommand", typeof(Ribbon), CommandLabels.QuickConnect, "/Platform;component/Resources/connect_24.png", "/Platform;component/Resources/connect_24.png", CommandStrings.UISubDMod_Tip_QConnect));
			}
		}
		/// <summary>
		/// Performs the action of switching the subD quick connect command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void SubDQuickConnect(object sender, ExecutedRoutedEventArgs e)
		{
			// Without a subdivision object there is nothing to act on, so the handler returns
			// without entering any mode.
			if (SubdObject == null) return;

			// This only pushes an interactive mode; the edges are connected later while that mode
			// is active, not in this handler.
			SubdObject.CommandModeManager.PushCommandMode<SubDCommandModes.VPGAEdgeQuickConnectCmdMode>();
		}

		#endregion //Quick Connect Command

		#region Curve Selected Command

		/// <summary>
		/// command used to curve the selected faces
		/// </summary>
		public static RibbonCommand CurveSelectedCommand
		{
			get
			{
				return curveSelectedCommand ?? (curveSelectedCommand = new RibbonCommand("CurveSelectedCommand", typeof(Ribbon), CommandLabels.CurveSelected, "/Platform;component/Resources/curve_selected_24.png", "/Platform;component/Resources/curve_selected_24.png", CommandStrings.UISubDMod_Tip_CurveSelected));
			}
		}
		/// <summary>
		/// Performs the action of switching the curve faces selected command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void CurveSelected(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			var curveCmd = new CurveFacesCmd(SubdExecutive);
			curveCmd.Send();

			// Everything except Representation is invalidated after the faces change, and then all
			// views are repainted so every viewport shows the new shape.
			SubdObject.Invalidate(ValidationTypes.All & ~ValidationTypes.Representation);
			Global.RepaintAllViews();
		}

		#endregion //Curve Selected Command

		#region Subdivide Faces Command

		/// <summary>
		/// command used to subdivide the selected faces by specified number of levels
		/// </summary>
		public static RibbonCommand SubDSubdivideSelectedCommand
		{
			get
			{
				return subDSubdivideSelectedCommand ?? (subDSubdivideSelectedCommand = new RibbonCommand("SubDSubdivideCommand", typeof(Ribbon), CommandLabels.SubDSelected, "/Platform;component/Resources/Subdivide_24.png", "/Platform;component/Resources/Subdivide_24.png", CommandStrings.UISubDMod_Tip_Subdivide));
			}
		}
		/// <summary>
		/// Performs the action of switching the subdivide selected command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void SubDSubdivideSelected(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			var subdivideCmd = new SubdivideFacesCmd(SubdExecutive);
			subdivideCmd.Send();  // send command to perform the subdivide

			// The same invalidation as CurveSelected: everything but Representation, followed by a
			// repaint of every view.
			SubdObject.Invalidate(ValidationTypes.All & ~ValidationTypes.Representation);
			Global.RepaintAllViews();
		}
		#endregion //Subdivide Faces Command

		#region Subdivide All Faces Command

		/// <summary>
		/// command used to subdivide all faces by specified number of levels
		/// </summary>
		public static RibbonCommand SubDSubdivideAllCommand
		{
			get
			{
				return subDSubdivideAllCommand ?? (subDSubdivideAllCommand = new RibbonCommand("SubDSubdivideAllCommand", typeof(Ribbon), CommandLabels.SubDAll, "/Platform;component/Resources/Subdivide_All_24.png", "/Platform;component/Resources/Subdivide_All_24.png", CommandStrings.UISubDMod_Tip_SubDAll));
			}
		}
		/// <summary>
		/// Performs the action of switching the Subdivide All command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void SubDSubdivideAll(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;
			// The view's subdivision level is read before the command runs and written back after
			// it, so subdividing all faces leaves the displayed level where the user had it. Keep
			// the read ahead of Send.
			int oldLevel = SubdObject.SubDModelViewManager.SubdivisionLevel;

			// Each click adds exactly one level of subdivision; repeated clicks stack one level at
			// a time.
			var subdivideCmd = new SubdivideAllCmd(SubdExecutive) { SubdivisionLevel = 1 };
			subdivideCmd.Send();
			SubdObject.SubDModelViewManager.SubdivisionLevel = oldLevel;

			// The invalidation runs after the level has been restored, so the refresh uses the
			// user's display level.
			SubdObject.Invalidate(ValidationTypes.All & ~ValidationTypes.Representation);
			Global.RepaintAllViews();
		}

		#endregion

		#region Delete Command

		/// <summary>
		/// Command used to delete
		/// </summary>
		public static RibbonCommand GeomDeleteCommand
		{
			get
			{
				return geomDeleteCommand ?? (geomDeleteCommand = new RibbonCommand("GeomDeleteCommand", typeof(Ribbon), CommandLabels.Delete, "/Platform;component/Resources/delete_24.png",
																					 "/Platform;component/Resources/delete_24.png",
																					 CommandStrings.UISubDMod_Tip_Delete));
			}
		}
		/// <summary>
		/// Performs the action of switching the geom delete command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void GeomDelete(object sender, ExecutedRoutedEventArgs e)
		{
			// The delete is sent to the abstract executive, so this guard checks that executive
			// rather than SubdObject.
			if (AbsExecutive == null) return;

			var topoDeleteCmd = new TopoDeleteCmd(AbsExecutive);

			topoDeleteCmd.Send();

			// The delete can change which objects exist, so the executive is told to refresh its
			// icons.
			AbstractExecutive.IconsNeedUpdate = true;

			// Because a tunnel patch can show up as two patches (sometimes a shading issue), we need to visibly force updates
			GeomObject.Invalidate(ValidationTypes.All & ~ValidationTypes.Representation);
			Global.RepaintAllViews();
		}

		#endregion //Delete Command

		#region Face Group With Angle

		/// <summary>
		/// Command used to extract a face group with an angle
		/// </summary>
		public static RibbonCommand FaceGroupWithAngleCommand
		{
			get
			{
				return geomFaceGroupWithAngleCommand ?? (geomFaceGroupWithAngleCommand = new RibbonCommand("GeomFaceGroupWithAngleCommand", typeof(Ribbon), CommandLabels.FaceGroupWithAngle, "/Platform;component/Resources/extract_24.png",
																											 "/Platform;component/Resources/extract_24.png",
																											 CommandStrings.UISubDMod_Tip_FaceGroupWithAngle));
			}
		}
		/// <summary>
		/// Performs the action of switching the geom face group with angle command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void GeomFaceGroupWithAngle(object sender, ExecutedRoutedEventArgs e)
		{
            // The mode is pushed only when an abstract executive exists and the edit object is a
            // SubD object; otherwise the click does nothing.
            if (AbsExecutive != null && SubdObject != null)
                SubdObject.CommandModeManager.PushCommandMode<VPGAFaceGroupWithAngleCmdMode>();
		}

		#endregion //Face Group With Angle

		#region Extract Command

		/// <summary>
		/// Command used to extract a merged patch section
		/// </summary>
		public static RibbonCommand GeomExtractCommand
		{
			get
			{
				return geomExtractCommand ?? (geomExtractCommand = new RibbonCommand("GeomExtractCommand", typeof(Ribbon), CommandLabels.Extract, "/Platform;component/Resources/extract_24.png",
																					 "/Platform;component/Resources/extract_24.png",
																					 CommandStrings.UISubDMod_Tip_Extract));
			}
		}
		/// <summary>
		/// Performs the action of switching the geom extract command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void GeomExtract(object sender, ExecutedRoutedEventArgs e)
		{
			if (AbsExecutive == null) return;

			AbstractGeomObject geom = GeomObject;
			// The source object's placement is read before the extract runs, then given to every
			// new object so the extracted pieces keep the source object's position and
			// orientation.
			IwAxis2Placement objectPlacement = geom.NodePlacement;

			var topoExtractCmd = new TopoExtractCmd(AbsExecutive) { DeleteFaces = false };
			topoExtractCmd.Send();

			GeomObject.Invalidate(ValidationTypes.All & ~ValidationTypes.Representation);
            // The command stack and the selection are cleared before the new objects are selected,
            // so only the extracted objects end up selected.
            Global.CommandModeController.ClearCommandStack();
			Global.OpenContext.ObjectExec.ClearSelection();

			// select the new graphical objects
			foreach (var o in topoExtractCmd.NewGraphicalObjects)
			{
				// Entries that are not GraphicObject are skipped. They get neither the placement
				// nor a selection.
				var curObj = o as GraphicObject;

				if (curObj != null)
				{
					curObj.NodePlacement = objectPlacement;
					Global.OpenContext.ObjectExec.Select(curObj, SelectAction.Add);
				}
			}

			Global.RepaintAllViews();
		}

		#endregion //Extract Command

		#region Extract And Delete Command

		/// <summary>
		/// Command used to extract a merged patch section and delete faces
		/// </summary>
		public static RibbonCommand GeomExtractAndDeleteCommand
		{
			get
			{
				return geomExtractAndDeleteCommand ?? (geomExtractAndDeleteCommand = new RibbonCommand("GeomExtractAndDeleteCommand", typeof(Ribbon), CommandLabels.ExtractAndDelete,
					                                                                     "/Platform;component/Resources/detach_extract_24.png",
					                                                                     "/Platform;component/Resources/detach_extract_24.png",
					                                                                     CommandStrings.UISubDMod_Tip_ExtractAndDelete));
			}
		}
		/// <summary>
		/// Performs the action of switching the geom extract and delete command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void GeomExtractAndDelete(object sender, ExecutedRoutedEventArgs e)
		{
			if (AbsExecutive == null) return;

			AbstractGeomObject geom = GeomObject;
			// The placement is captured before the extract and delete command runs, for the same
			// reason as in GeomExtract.
			IwAxis2Placement objectPlacement = geom.NodePlacement;

			// DeleteFaces set to true removes the extracted faces from the source; GeomExtract
			// keeps them.
			var topoExtractCmd = new TopoExtractCmd(AbsExecutive) { DeleteFaces = true };
			topoExtractCmd.Send();

			GeomObject.Invalidate(ValidationTypes.All & ~ValidationTypes.Representation);
			// The faces were removed from the source, so its graphic cache is rebuilt here as well
			// as invalidated. GeomExtract does not need this step.
			GeomObject.UpdateGraphicCache();
			Global.CommandModeController.ClearCommandStack();
			// The selection is cleared before the new objects are selected, so the selection holds
			// only the extracted pieces.
			Global.OpenContext.ObjectExec.ClearSelection();

			// select the new graphical objects
			foreach (var o in topoExtractCmd.NewGraphicalObjects)
			{
				var curObj = o as GraphicObject;

				if (curObj != null)
				{
					curObj.NodePlacement = objectPlacement;
					Global.OpenContext.ObjectExec.Select(curObj, SelectAction.Add);
				}
			}

			Global.RepaintAllViews();
		}

		#endregion //Extract And Delete Command

		#region Twist Transform Command

		/// <summary>
		/// Command used to execute the twist transformation
		/// </summary>
		public static RibbonCommand GeomTwistCommand
		{
			get
			{
				return geomTwistCommand ?? (geomTwistCommand = new RibbonCommand("GeomBendCommand", typeof(Ribbon), CommandLabels.Twist, "/Platform;component/Resources/twist_24.png",
					                                                                 "/Platform;component/Resources/twist_24.png",
					                                                                 CommandStrings.UISubDMod_Tip_Twist));
			}
		}
		/// <summary>
		/// Performs the action of switching the geom twist command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void GeomTwist(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			// This pushes the twist mode; the deformation itself happens inside the mode.
			SubdObject.CommandModeManager.PushCommandMode<VPGATwistTranformCmdMode>();
		}

		#endregion //Twist Transform Command

		#region Bend Transform Command

		/// <summary>
		/// Command used to execute the bend transformation
		/// </summary>
		public static RibbonCommand GeomBendCommand
		{
			get
			{
				return geomBendCommand ?? (geomBendCommand = new RibbonCommand("GeomBendCommand", typeof(Ribbon), CommandLabels.Bend, "/Platform;component/Resources/bend_24.png",
					                                                                 "/Platform;component/Resources/bend_24.png",
					                                                                 CommandStrings.UISubDMod_Tip_Bend));
			}
		}
		/// <summary>
		/// Performs the action of switching the geom bend command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void GeomBend(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			SubdObject.CommandModeManager.PushCommandMode<VPGABendTransformCmdMode>();
		}

		#endregion //Bend Transform Command

		#region Taper Transform Command

		/// <summary>
		/// Command used to execute the taper transformation
		/// </summary>
		public static RibbonCommand GeomTaperCommand
		{
			get
			{
				return geomTaperCommand ?? (geomTaperCommand = new RibbonCommand("GeomTaperCommand", typeof(Ribbon), CommandLabels.Taper, "/Platform;component/Resources/bend_24.png",
																				 "/Platform;component/Resources/bend_24.png",
																				 CommandStrings.UISubDMod_Tip_Taper));
			}
		}
		/// <summary>
		/// Performs the action of switching the geom taper command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void GeomTaper(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			SubdObject.CommandModeManager.PushCommandMode<VPGATaperCmdMode>();
		}

		#endregion //Taper Transform Command

		#region Level 0/1/2/3/4 Command
		/// <summary>
		/// Command used to denote the lod command group label
		/// </summary>
		public static RibbonCommand LevelOfDetailGroupCommand
		{
			get
			{
				return levelOfDetailGroupCommand ?? (levelOfDetailGroupCommand = new RibbonCommand("LevelOfDetailGroupCommand", typeof(Ribbon), CommandLabels.LevelOfDetailGroup, "/Platform;component/Resources/level_2_24.png",
					                                                                                "/Platform;component/Resources/level_2_24.png",
					                                                                                CommandStrings.UISubDMod_Tip_LevelOfDetailGroup));
			}
		}

		/// <summary>
		/// Command used to denote the lod for 0
		/// </summary>
		public static RibbonCommand LevelOfDetailOffCommand
		{
			get
			{
				return levelOfDetailOffCommand ?? (levelOfDetailOffCommand = new RibbonCommand("LevelOfDetailOffCommand", typeof(Ribbon), CommandLabels.LevelOfDetailOff, "/Platform;component/Resources/level_0_24.png",
					                                                  "/Platform;component/Resources/level_0_24.png",
					                                                  CommandStrings.UISubDMod_Tip_LevelOfDetailOff));
			}
		}
		/// <summary>
		/// Performs the action of switching the level 0 off command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailOff(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;
			// This only pops the active command mode. EditingLevel and the tweak table are left
			// unchanged, so a later clear or bake still uses the last editing level.
			SubdObject.CommandModeManager.PopCommandMode();
		}

		/// <summary>
		/// Command used to denote the lod for 1
		/// </summary>
		public static RibbonCommand LevelOfDetailOneCommand
		{
			get
			{
                return levelOfDetailOneCommand ?? (levelOfDetailOneCommand = new RibbonCommand("LevelOfDetailOneCommand", typeof(Ribbon), CommandLabels.LevelOfDetailOne, "/Platform;component/Resources/level_1_24.png",
																"/Platform;component/Resources/level_1_24.png",
																CommandStrings.UISubDMod_Tip_LevelOfDetailOne));
			}
		}
		/// <summary>
		/// Performs the action of switching the level 1 command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailOne(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			// EditingLevel is static and outlives the pushed mode. LevelOfDetailClearCurrentLevel
			// and LevelOfDetailSubdivideToCurrentLevel read it later, so it must be set here
			// before the mode is pushed.
			VPGALevelOfDetailCmdMode.EditingLevel = 1;

			SubdObject.CommandModeManager.PushCommandMode<VPGALevelOfDetailCmdMode>();
		}

		/// <summary>
		/// Command used to denote the lod for 2
		/// </summary>
		public static RibbonCommand LevelOfDetailTwoCommand
		{
			get
			{
				return levelOfDetailTwoCommand ?? (levelOfDetailTwoCommand = new RibbonCommand("LevelOfDetailTwoCommand", typeof(Ribbon), CommandLabels.LevelOfDetailTwo, "/Platform;component/Resources/level_2_24.png",
																"/Platform;component/Resources/level_2_24.png",
																CommandStrings.UISubDMod_Tip_LevelOfDetailTwo));
			}
		}
		/// <summary>
		/// Performs the action of switching the level 2 command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailTwo(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			VPGALevelOfDetailCmdMode.EditingLevel = 2;

			SubdObject.CommandModeManager.PushCommandMode<VPGALevelOfDetailCmdMode>();
		}

		/// <summary>
		/// Command used to denote the lod for 3
		/// </summary>
		public static RibbonCommand LevelOfDetailThreeCommand
		{
			get
			{
				return levelOfDetailThreeCommand ?? (levelOfDetailThreeCommand = new RibbonCommand("LevelOfDetailThreeCommand", typeof(Ribbon), CommandLabels.LevelOfDetailThree, "/Platform;component/Resources/level_3_24.png",
																		"/Platform;component/Resources/level_3_24.png",
																		CommandStrings.UISubDMod_Tip_LevelOfDetailThree));
			}
		}
		/// <summary>
		/// Performs the action of switching the level 3 command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailThree(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			VPGALevelOfDetailCmdMode.EditingLevel = 3;
			SubdObject.CommandModeManager.PushCommandMode<VPGALevelOfDetailCmdMode>();
		}

		/// <summary>
		/// Command used to denote the lod for 4
		/// </summary>
		public static RibbonCommand LevelOfDetailFourCommand
		{
			get
			{
                return levelOfDetailFourCommand ?? (levelOfDetailFourCommand = new RibbonCommand("LevelOfDetailFourCommand", typeof(Ribbon), CommandLabels.LevelOfDetailFour, "/Platform;component/Resources/level_4_24.png",
																	   "/Platform;component/Resources/level_4_24.png",
																	   CommandStrings.UISubDMod_Tip_LevelOfDetailFour));
			}
		}
		/// <summary>
		/// Performs the action of switching the level 4 command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailFour(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			VPGALevelOfDetailCmdMode.EditingLevel = 4;
			SubdObject.CommandModeManager.PushCommandMode<VPGALevelOfDetailCmdMode>();
		}

		/// <summary>
		/// Command used to denote the lod for removing all the current lod tweaks
		/// </summary>
		public static RibbonCommand LevelOfDetailRemoveAllCommand
		{
			get
			{
				return levelOfDetailRemoveAllCommand ?? (levelOfDetailRemoveAllCommand = new RibbonCommand("LevelOfDetailRemoveAllCommand", typeof(Ribbon), CommandLabels.LevelOfDetailRemoveAll, "/Platform;component/Resources/LOD_clear_all_24.png",
																			 "/Platform;component/Resources/LOD_clear_all_24.png",
																			 CommandStrings.UISubDMod_Tip_LevelOfDetailRemoveAll));
			}
		}
		/// <summary>
		/// Performs the action of switching the level remove all command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailRemoveAll(object sender, ExecutedRoutedEventArgs e)
		{
			// Without a subdivision object the handler returns before anything is built or sent.
			if (SubdObject == null) return;

			// remove the whole tweak table
			var lodTweaker = new IwSubdivisionTweaker(SubdObject.SubDExec.m_levelOfDetailTweakTable);
			lodTweaker.ClearTweaks();

			// Send the edit command for undo/redo support.
			var cmd = new LevelOfDetailEditCmd(SubdObject.SubDExec)
			{
				NewLODTweakTable = lodTweaker
			};
			// Sending the command applies the cleared table and records the previous one for undo.
			cmd.Send();

			// update the object
			SubdObject.Invalidate((ValidationTypes)15891);
			Global.RepaintAllViews();
		}

		/// <summary>
		/// Command used to denote the lod for clearing all the current lod tweaks
		/// </summary>
		public static RibbonCommand LevelOfDetailClearCurrentLevelCommand
		{
			get
			{
				return levelOfDetailClearCurrentLevelCommand ?? (levelOfDetailClearCurrentLevelCommand = new RibbonCommand("LevelOfDetailRemoveCurrentCommand", typeof(Ribbon), CommandLabels.LevelOfDetailClearCurrentLevel, "/Platform;component/Resources/LOD_clear_current_24.png",
																						   "/Platform;component/Resources/LOD_clear_current_24.png",
																						   CommandStrings.UISubDMod_Tip_LevelOfDetailClearCurrentLevel));
			}
		}
		/// <summary>
		/// Performs the action of switching the remove command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailClearCurrentLevel(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			// The level of detail mode is popped before the tweak table is edited and pushed again
			// at the end. The user ends up back in level editing at the same EditingLevel.
			SubdObject.CommandModeManager.PopCommandMode();
			if (SubdObject.SubDExec.m_levelOfDetailTweakTable != null)
			{
				// remove the whole tweak table at the given level
				var lodTweaker = new IwSubdivisionTweaker(SubdObject.SubDExec.m_levelOfDetailTweakTable);
				// Only tweaks stored for the level last chosen with a Level One to Four button are
				// cleared; tweaks on other levels stay in the table.
				lodTweaker.ClearTweaksOnGivenLevel(VPGALevelOfDetailCmdMode.EditingLevel);

				// Send the edit command for undo/redo support.
				var cmd = new LevelOfDetailEditCmd(SubdObject.SubDExec)
				{
					NewLODTweakTable = lodTweaker
				};
				cmd.Send();

				// update the object
				SubdObject.Invalidate((ValidationTypes)15891);
				Global.RepaintAllViews();
			}
			// This push happens even when there is no tweak table, so the mode is always restored
			// after the pop above.
			SubdObject.CommandModeManager.PushCommandMode<VPGALevelOfDetailCmdMode>();
		}

		/// <summary>
		/// Command used to subdivide the object to the current lod level
		/// </summary>
		public static RibbonCommand LevelOfDetailSubdivideToCurrentLevelCommand
		{
			get
			{
				return levelOfDetailSubdivideToCurrentLevelCommand ?? (levelOfDetailSubdivideToCurrentLevelCommand = new RibbonCommand("LevelOfDetailSubdivideToCurrentCommand", typeof(Ribbon), CommandLabels.LevelOfDetailSubdivideToCurrentLevel, "/Platform;component/Resources/bake_LOD_24.png",
																					 "/Platform;component/Resources/bake_LOD_24.png",
																					 CommandStrings.UISubDMod_Tip_LevelOfDetailSubdivideToCurrentLevel));
			}
		}
		/// <summary>
		/// Performs the action of switching the subdivide to current command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailSubdivideToCurrentLevel(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			// The editing level is captured before the level of detail mode is popped and is
			// handed to the command explicitly, so the bake uses the level the user was editing.
			int currentEditingLODLevel = VPGALevelOfDetailCmdMode.EditingLevel;

			SubdObject.CommandModeManager.PopCommandMode();
			// if there is a current selection then we should clear the selection
			if (SubdObject.AbsExecutive.CurrentSelection != null)
			{
				// A new selection of the same selection type replaces the current one through a
				// SelectionCmd. Because it goes through a command, the deselection is recorded
				// alongside the bake instead of being changed silently.
				var groupSel = AbstractTopologySelection.CreateSelection(SubdObject.AbsExecutive, SubdObject.AbsExecutive.CurrentSelection.SelectionType);
				var selCmd = new SelectionCmd(SubdObject.AbsExecutive, groupSel);
				selCmd.Send();
			}

			// we need to subdivide the whole object first
			var cmdSubDToCurrLevel = new SubdivideToCurrentLevelCmd(SubdExecutive) { CurrentLODLevel = currentEditingLODLevel };
			cmdSubDToCurrLevel.Send();
			// After baking, the display level is forced to 3 whatever it was before. Unlike
			// SubdivideAll, the previous level is not restored.
			SubdObject.SubDModelViewManager.SubdivisionLevel = 3;

			SubdObject.Invalidate(ValidationTypes.All & ~ValidationTypes.Representation);
			Global.RepaintAllViews();
		}

		/// <summary>
		/// Command used to denote the lod for removing the lod tweaks of the selected objects
		/// </summary>
		public static RibbonCommand LevelOfDetailRemoveFromSelectedCommand
		{
			get
			{
				return levelOfDetailRemoveFromSelectedCommand ?? (levelOfDetailRemoveFromSelectedCommand = new RibbonCommand("LevelOfDetailRemoveFromSelectedCommand", typeof(Ribbon), CommandLabels.LevelOfDetailRemoveFromSelected, "/Platform;component/Resources/LOD_clear_selected_24.png",
				                                                                                 "/Platform;component/Resources/LOD_clear_selected_24.png",
				                                                                                 CommandStrings.UISubDMod_Tip_LevelOfDetailRemoveFromSelected));
			}
		}
		/// <summary>
		/// Performs the action of switching the remove command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void LevelOfDetailRemoveFromSelected(object sender, ExecutedRoutedEventArgs e)
		{
			if (SubdObject == null) return;

			// Without a tweak table nothing is sent, so no undo entry is created and the views are
			// not repainted.
			if (SubdObject.SubDExec.m_levelOfDetailTweakTable != null)
			{
				// Remove the selected objects from the tweak table
				IwTArray<IIdentifiable> selObjList = SubdObject.SubDExec.CurrentSelection.GetSelectedObjects();
				var lodTweaker = new IwSubdivisionTweaker(SubdObject.SubDExec.m_levelOfDetailTweakTable);
				lodTweaker.ClearTweaksOfObjects(selObjList);

				// Send the edit command for undo/redo support.
				var cmd = new LevelOfDetailEditCmd(SubdObject.SubDExec)
				{
					NewLODTweakTable = lodTweaker
				};
				cmd.Send();

				// update the object
				SubdObject.Invalidate((ValidationTypes)15891);
				Global.RepaintAllViews();
			}
		}

		#endregion //Level Commands

		#region Polygon mesh check command
		/// <summary>
		/// Command used to execute polygon mesh checks
		/// </summary>
		public static RibbonCommand PolyCheckCommandMode
		{
			get
			{
				// Unlike the other commands, this one is built with a literal label, no large
				// image and a small image path outside the component resources.
				return polyCheckCommandMode ?? (polyCheckCommandMode = new RibbonCommand("PolyMeshCheckCommandMode", typeof(Ribbon), "poly mesh check cmd mode", null, "/Resources/make_tri_16.png"));
			}
		}
		/// <summary>
		/// Performs the action of switching the poly mesh check command
		/// </summary>
		/// <param name="sender">The object</param>
		/// <param name="e">The ExecutedRoutedEventArgs</param>
		public static void polyCheckCmd(object sender, ExecutedRoutedEventArgs e)
		{
            SubdObject.CommandModeManager.PushCommandMode<PolyMeshCheckCommandMode>();
		}
		#endregion //Polygon mesh check command
	}
}
