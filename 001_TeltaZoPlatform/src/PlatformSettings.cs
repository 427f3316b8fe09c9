/*
 * Holds display, picking, gizmo, UI, product and unit settings as typed parameters of a
 * BaseObject. Most settings come in two parts. The first is a static readonly ParameterTemplate,
 * registered once for the type through ParameterTemplate.Register with a name string, the owning
 * type and four values of the setting's type. The second is an instance property whose getter and
 * setter pass that template to the inherited GetValue and SetValue. Because the templates are
 * static, every instance shares one registration, while values are read and written per instance.
 * ZebraVerticalStripes maps a bool onto an int parameter, GizmoRadius is computed from
 * GizmoThickness, and DisplayMeshProperties is keyed by a plain string with no template field.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using TeltaZo.Power;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
	/// <summary>
	/// Marked [Serializable] so instances can pass through .NET serialization. The static template
	/// fields belong to the type, not to an instance, so they are not part of any serialized
	/// instance data.
	/// </summary>
	[Serializable]
	public class PlatformSettings : BaseObject
	{
		#region Templates

		/// <summary>
		/// Each color template takes its color as a WPF Color, which the IwColor constructor copies
		/// byte for byte. Three new IwColor() values follow, and all four of their bytes are zero.
		/// Only the value passed third is a real color. DimGray and every other named Colors member
		/// used here has alpha 255.
		/// </summary>
		public static readonly ParameterTemplate<IwColor> BackgroundColorTemplate = ParameterTemplate.Register<IwColor>(
			"BackgroundColor", typeof(PlatformSettings), new IwColor(Colors.DimGray),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> ObjectStandardColorTemplate = ParameterTemplate.Register<IwColor>(
			"ObjectStandardColor", typeof(PlatformSettings), new IwColor(Colors.Red),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> EdgeStandardColorTemplate = ParameterTemplate.Register<IwColor>(
			"EdgeStandardColor", typeof(PlatformSettings), new IwColor(Colors.Black),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// The string registered here is "ObjecthighlightColor", with a lower-case h, and that is
		/// the name this template carries, whatever the field and property are called.
		/// </summary>
		public static readonly ParameterTemplate<IwColor> ObjectHighlightColorTemplate = ParameterTemplate.Register<IwColor>(
			"ObjecthighlightColor", typeof(PlatformSettings), new IwColor(Colors.Red),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// Registered under the string "HighlightColor", so the template's name differs from both
		/// the field name and the property name SubObjHighlightColor.
		/// </summary>
		public static readonly ParameterTemplate<IwColor> SubObjHighlightColorTemplate = ParameterTemplate.Register<IwColor>(
			"HighlightColor", typeof(PlatformSettings), new IwColor(Colors.DarkCyan),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> HoverColorTemplate = ParameterTemplate.Register<IwColor>(
			"HoverColor", typeof(PlatformSettings), new IwColor(Colors.Yellow),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// Starts as Red, like ObjectStandardColor and ObjectHighlightColor, but each of the three
		/// is a separate template object.
		/// </summary>
		public static readonly ParameterTemplate<IwColor> HoverHighlightColorTemplate = ParameterTemplate.Register<IwColor>(
			"HoverHighlightColor", typeof(PlatformSettings), new IwColor(Colors.Red),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> StandaloneVertexColorTemplate = ParameterTemplate.Register<IwColor>(
			"StandaloneVertexColor", typeof(PlatformSettings), new IwColor(Colors.Yellow),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// Built from explicit bytes with Color.FromRgb, which sets alpha to 255, so the start
		/// value is as opaque as the named Colors in the other templates.
		/// </summary>
		public static readonly ParameterTemplate<IwColor> ConstrainedVertexColorTemplate = ParameterTemplate.Register<IwColor>(
			"ConstrainedVertexColor", typeof(PlatformSettings), new IwColor(Color.FromRgb(224, 0, 232)),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> SingularityVertexColorTemplate = ParameterTemplate.Register<IwColor>(
			"SingularityVertexColor", typeof(PlatformSettings), new IwColor(Colors.Green),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// HighValence, LowValence, LaminaEdge and WireEdge all start as Blue. They stay separate
		/// templates, so each one can be given its own color later.
		/// </summary>
		public static readonly ParameterTemplate<IwColor> HighValenceVertexColorTemplate = ParameterTemplate.Register<IwColor>(
			"HighValenceVertexColor", typeof(PlatformSettings), new IwColor(Colors.Blue),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> LowValenceVertexColorTemplate = ParameterTemplate.Register<IwColor>(
			"LowValenceVertexColor", typeof(PlatformSettings), new IwColor(Colors.Blue),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> LaminaEdgeColorTemplate = ParameterTemplate.Register<IwColor>(
			"LaminaEdgeColor", typeof(PlatformSettings), new IwColor(Colors.Blue),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> WireEdgeColorTemplate = ParameterTemplate.Register<IwColor>(
			"WireEdgeColor", typeof(PlatformSettings), new IwColor(Colors.Blue),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> CreaseEdgeColorTemplate = ParameterTemplate.Register<IwColor>(
			"CreaseEdgeColor", typeof(PlatformSettings), new IwColor(Colors.BlueViolet),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> PartialCreaseEdgeColorTemplate = ParameterTemplate.Register<IwColor>(
			"PartialCreaseEdgeColor", typeof(PlatformSettings), new IwColor(Colors.Orchid),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> BoundaryEdgeColorTemplate = ParameterTemplate.Register<IwColor>(
			"BoundaryEdgeColor", typeof(PlatformSettings), new IwColor(Colors.MediumSpringGreen),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> MirrorEdgeColorTemplate = ParameterTemplate.Register<IwColor>(
			"MirrorEdgeColor", typeof(PlatformSettings), new IwColor(Colors.LightCoral),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> PlanarFaceColorTemplate = ParameterTemplate.Register<IwColor>(
			"PlanarFaceColor", typeof(PlatformSettings), new IwColor(Colors.Plum),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// Integer templates follow the same four-value shape as the color templates: a starting
		/// value, here 2, then three zeros.
		/// </summary>
		public static readonly ParameterTemplate<int> EdgeThicknessTemplate = ParameterTemplate.Register<int>(
			"EdgeThickness", typeof(PlatformSettings), 2, 0, 0, 0);

		public static readonly ParameterTemplate<int> VertexSizeTemplate = ParameterTemplate.Register<int>(
			"VertexSize", typeof(PlatformSettings), 4, 0, 0, 0);

		public static readonly ParameterTemplate<int> ZBufferFactorTemplate = ParameterTemplate.Register<int>(
			"ZBufferFactor", typeof(PlatformSettings), 20, 0, 0, 0);

		public static readonly ParameterTemplate<int> ZebraStripeCountTemplate = ParameterTemplate.Register<int>(
			"ZebraStripeCount", typeof(PlatformSettings), 10, 0, 0, 0);

		/// <summary>
		/// The two zebra colors start as White and Black, one for each kind of stripe the zebra
		/// settings describe.
		/// </summary>
		public static readonly ParameterTemplate<IwColor> ZebraColor1Template = ParameterTemplate.Register<IwColor>(
			"ZebraColor1", typeof(PlatformSettings), new IwColor(Colors.White),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> ZebraColor2Template = ParameterTemplate.Register<IwColor>(
			"ZebraColor2", typeof(PlatformSettings), new IwColor(Colors.Black),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// Stored as an int, not a bool. ZebraVerticalStripes reads 0 as true and any other value
		/// as false, so the 1 passed here reads as false.
		/// </summary>
		public static readonly ParameterTemplate<int> ZebraVerticalTemplate = ParameterTemplate.Register<int>(
			"ZebraVerticalStripes", typeof(PlatformSettings), 1, 0, 0, 0);

		public static readonly ParameterTemplate<int> PickingToleranceTemplate = ParameterTemplate.Register<int>(
			"PickingTolerance", typeof(PlatformSettings), 10, 0, 0, 0);

		public static readonly ParameterTemplate<int> TextSizeTemplate = ParameterTemplate.Register<int>(
			"TextSize", typeof(PlatformSettings), 16, 0, 0, 0);

		public static readonly ParameterTemplate<int> NumberDecimalsTemplate = ParameterTemplate.Register<int>(
			"NumberDecimals", typeof(PlatformSettings), 5, 0, 0, 0);

		/// <summary>
		/// Bool templates pass true as the starting value, followed by three false values.
		/// </summary>
		public static readonly ParameterTemplate<bool> DisplayCommandModeTextTemplate = ParameterTemplate.Register<bool>(
			"DisplayCommandModeText", typeof(PlatformSettings), true, false, false, false);

		public static readonly ParameterTemplate<bool> DisplayCommandModePromptsTemplate = ParameterTemplate.Register<bool>(
			"DisplayCommandModePrompts", typeof(PlatformSettings), true, false, false, false);

		public static readonly ParameterTemplate<bool> DisplayCommandModeKeyboardTemplate = ParameterTemplate.Register<bool>(
			"DisplayCommandModeKeyboard", typeof(PlatformSettings), true, false, false, false);

		public static readonly ParameterTemplate<bool> DisplayHoverContextMenuTemplate = ParameterTemplate.Register<bool>(
			"DisplayHoverContextMenu", typeof(PlatformSettings), true, false, false, false);

		public static readonly ParameterTemplate<IwColor> TextColorTemplate = ParameterTemplate.Register<IwColor>(
			"TextColor", typeof(PlatformSettings), new IwColor(Colors.Yellow),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> MouseTextColorTemplate = ParameterTemplate.Register<IwColor>(
			"MouseTextColor", typeof(PlatformSettings), new IwColor(Colors.Black),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<bool> CommandGizmoEnabledTemplate = ParameterTemplate.Register<bool>(
			"CommandGizmoEnabled", typeof(PlatformSettings), true, false, false, false);

		public static readonly ParameterTemplate<IwColor> GizmoSelectionColorTemplate = ParameterTemplate.Register<IwColor>(
			"GizmoSelectionColor", typeof(PlatformSettings), new IwColor(Colors.Yellow),
			new IwColor(), new IwColor(), new IwColor());

		public static readonly ParameterTemplate<IwColor> GizmoColorTemplate = ParameterTemplate.Register<IwColor>(
			"GizmoColor", typeof(PlatformSettings), new IwColor(Colors.OrangeRed),
			new IwColor(), new IwColor(), new IwColor());

		/// <summary>
		/// Float templates use the same shape. GizmoRadius is derived from this thickness, so
		/// changing the 10.0f here also changes that radius.
		/// </summary>
		public static readonly ParameterTemplate<float> GizmoThicknessTemplate = ParameterTemplate.Register<float>(
			"GizmoThickness", typeof(PlatformSettings), 10.0f, 0f, 0f, 0f);

		public static readonly ParameterTemplate<float> GizmoSizeTemplate = ParameterTemplate.Register<float>(
			"GizmoSize", typeof(PlatformSettings), 45.0f, 0f, 0f, 0f);

		public static readonly ParameterTemplate<bool> GizmoUseKeyboardTemplate = ParameterTemplate.Register<bool>(
			"GizmoUseKeyboard", typeof(PlatformSettings), true, false, false, false);
		
		/// <summary>
		/// The underlying values are Collapsed 0, Small 1, Medium 2 and Large 3.
		/// </summary>
		public enum MyVariant { Collapsed, Small, Medium, Large };
		/// <summary>
		/// Medium is passed as the starting value. Collapsed fills the other three slots because it
		/// is the enum's zero value.
		/// </summary>
		public static readonly ParameterTemplate<MyVariant> ContextMenuSizeTemplate = ParameterTemplate.Register<MyVariant>(
			"ContextMenuSize", typeof(PlatformSettings), MyVariant.Medium, MyVariant.Collapsed, MyVariant.Collapsed,
			MyVariant.Collapsed);

		/// <summary>
		/// This is used when the user loads the standalone.  It flags which products
		/// the user is licensed for.
		/// </summary>
		[Flags]
		[Serializable]
		public enum StandaloneProductBitFlags
		{
            /// <summary>
            /// The zero value sets no bits. Under .NET rules, HasFlag(NoProducts) returns true for
            /// any value, so test for it with == instead.
            /// </summary>
            NoProducts = 0,
			/// <summary>
			/// Each product owns one distinct bit, so products combine with the | operator. For
			/// example, PowerSurfacing | PowerSolids is 0x1 | 0x4 = 0x5.
			/// </summary>
			PowerSurfacing = 0x1,
            PowerSurfacingRE = 0x2,
			PowerSolids = 0x4,         
			DebugTools = 0x8,

			/// <summary>
			/// 0x1 | 0x2 | 0x4 | 0x8 = 0xF, or 15. AllProducts covers only the bits listed here, so
			/// a new flag is left out of it unless it is added to this expression.
			/// </summary>
			AllProducts = PowerSurfacing | PowerSurfacingRE | PowerSolids | DebugTools	
		}

        /// <summary>
        /// Registered with PowerSurfacing (0x1) as the starting value, followed by NoProducts three
        /// times.
        /// </summary>
        public static readonly ParameterTemplate<StandaloneProductBitFlags> ProductsTemplate = ParameterTemplate.Register<StandaloneProductBitFlags>(
            "Products", typeof(PlatformSettings), 
			StandaloneProductBitFlags.PowerSurfacing, StandaloneProductBitFlags.NoProducts,
            StandaloneProductBitFlags.NoProducts, StandaloneProductBitFlags.NoProducts);

        /// <summary>
        /// Inches is passed first as the starting unit, followed by mm three times.
        /// </summary>
        public static readonly ParameterTemplate<IwUnits> UnitsTemplate = ParameterTemplate.Register<IwUnits>(
            "Units", typeof(PlatformSettings), IwUnits.Inches, IwUnits.mm, IwUnits.mm, IwUnits.mm);


		#endregion

		#region Properties

		/// <summary>
		/// The Category string groups the property in tools that read
		/// System.ComponentModel.CategoryAttribute, such as a WinForms PropertyGrid. Properties
		/// with the same string share one group.
		/// </summary>
		[Category("Models display")]
		public IwColor BackgroundColor
		{
			// The static template is passed to GetValue, so the value comes from this instance's
			// BaseObject storage, not from a field declared in this class. The type argument must
			// match the template's IwColor.
			get { return GetValue<IwColor>(BackgroundColorTemplate); }
			// IwColor is a struct, so the getter returns a copy, and assigning
			// settings.BackgroundColor.R directly is a compile error. To change one channel, read
			// the color, change the channel and assign the whole value back.
			set
			{
				// Uses the same template as the getter. If a getter and setter used different
				// templates, writes would not show up in reads.
				SetValue(BackgroundColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor ObjectStandardColor
		{
			get { return GetValue<IwColor>(ObjectStandardColorTemplate); }
			set
			{
				SetValue(ObjectStandardColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor EdgeStandardColor
		{
			get { return GetValue<IwColor>(EdgeStandardColorTemplate); }
			set
			{
				SetValue(EdgeStandardColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor ObjectHighlightColor
		{
			get { return GetValue<IwColor>(ObjectHighlightColorTemplate); }
			set
			{
				SetValue(ObjectHighlightColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor SubObjHighlightColor
		{
			get { return GetValue<IwColor>(SubObjHighlightColorTemplate); }
			set
			{
				SetValue(SubObjHighlightColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor HoverColor
		{
			get { return GetValue<IwColor>(HoverColorTemplate); }
			set
			{
				SetValue(HoverColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor HoverHighlightColor
		{
			get { return GetValue<IwColor>(HoverHighlightColorTemplate); }
			set
			{
				SetValue(HoverHighlightColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor StandaloneVertexColor
		{
			get { return GetValue<IwColor>(StandaloneVertexColorTemplate); }
			set
			{
				SetValue(StandaloneVertexColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor ConstrainedVertexColor
		{
			get { return GetValue<IwColor>(ConstrainedVertexColorTemplate); }
			set
			{
				SetValue(ConstrainedVertexColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor SingularityVertexColor
		{
			get { return GetValue<IwColor>(SingularityVertexColorTemplate); }
			set
			{
				SetValue(SingularityVertexColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor HighValenceVertexColor
		{
			get { return GetValue<IwColor>(HighValenceVertexColorTemplate); }
			set
			{
				SetValue(HighValenceVertexColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor LowValenceVertexColor
		{
			get { return GetValue<IwColor>(LowValenceVertexColorTemplate); }
			set
			{
				SetValue(LowValenceVertexColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor LaminaEdgeColor
		{
			get { return GetValue<IwColor>(LaminaEdgeColorTemplate); }
			set
			{
				SetValue(LaminaEdgeColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor WireEdgeColor
		{
			get { return GetValue<IwColor>(WireEdgeColorTemplate); }
			set
			{
				SetValue(WireEdgeColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor CreaseEdgeColor
		{
			get { return GetValue<IwColor>(CreaseEdgeColorTemplate); }
			set
			{
				SetValue(CreaseEdgeColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor PartialCreaseEdgeColor
		{
			get { return GetValue<IwColor>(PartialCreaseEdgeColorTemplate); }
			set
			{
				SetValue(PartialCreaseEdgeColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor BoundaryEdgeColor
		{
			get { return GetValue<IwColor>(BoundaryEdgeColorTemplate); }
			set
			{
				SetValue(BoundaryEdgeColorTemplate, value);
			}
		}


		[Category("Models display")]
		public IwColor MirrorEdgeColor
		{
			get { return GetValue<IwColor>(MirrorEdgeColorTemplate); }
			set
			{
				SetValue(MirrorEdgeColorTemplate, value);
			}
		}

		[Category("Models display")]
		public IwColor PlanarFaceColor
		{
			get { return GetValue<IwColor>(PlanarFaceColorTemplate); }
			set
			{
				SetValue(PlanarFaceColorTemplate, value);
			}
		}

		[Category("Models display")]
		public int EdgeThickness
		{
			get { return GetValue<int>(EdgeThicknessTemplate); }
			set
			{
				SetValue(EdgeThicknessTemplate, value);
			}
		}

		[Category("Models display")]
		public int VertexSize
		{
			get { return GetValue<int>(VertexSizeTemplate); }
			set
			{
				SetValue(VertexSizeTemplate, value);
			}
		}

		[Category("Models display")]
		public int ZBufferFactor
		{
			get { return GetValue<int>(ZBufferFactorTemplate); }
			set
			{
				SetValue(ZBufferFactorTemplate, value);
			}
		}

		/// <summary>
		/// The four zebra settings share this group: stripe count, two colors and stripe direction.
		/// </summary>
		[Category("Zebra display")]
		public int ZebraStripeCount
		{
			get { return GetValue<int>(ZebraStripeCountTemplate); }
			set
			{
				SetValue(ZebraStripeCountTemplate, value);
			}
		}

		[Category("Zebra display")]
		public IwColor ZebraColor1
		{
			get { return GetValue<IwColor>(ZebraColor1Template); }
			set
			{
				SetValue(ZebraColor1Template, value);
			}
		}

		[Category("Zebra display")]
		public IwColor ZebraColor2
		{
			get { return GetValue<IwColor>(ZebraColor2Template); }
			set
			{
				SetValue(ZebraColor2Template, value);
			}
		}

		/// <summary>
		/// Exposes a bool on top of the int template, so code that reads the stored int directly
		/// sees the inverse mapping of this property.
		/// </summary>
		[Category("Zebra display")]
		public Boolean ZebraVerticalStripes
		{
			get
			{
				// Traces: a stored 0 returns true, a stored 1 returns false, and a stored 5 also
				// returns false, because only exactly 0 counts as true.
				if (GetValue<int>(ZebraVerticalTemplate) == 0)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			set
			{
				// Writes only 0 or 1. If the stored value was 5, setting false replaces it with 1,
				// so one set leaves the stored value in its two-value form.
				if (value == true)
				{
					SetValue(ZebraVerticalTemplate, 0);
				}
				else
				{
					SetValue(ZebraVerticalTemplate, 1);
				}
			}
		}

		/// <summary>
		/// PickingTolerance starts at 10 from its template. It is the only property in the Picking
		/// group.
		/// </summary>
		[Category("Picking")]
		public int PickingTolerance
		{
			get { return GetValue<int>(PickingToleranceTemplate); }
			set
			{
				SetValue(PickingToleranceTemplate, value);
			}
		}

		/// <summary>
		/// TextSize and the properties after it, up to MouseTextColor, have no Category attribute,
		/// so a PropertyGrid lists them under its default group.
		/// </summary>
		public int TextSize
		{
			get { return GetValue<int>(TextSizeTemplate); }
			set
			{
				SetValue(TextSizeTemplate, value);
			}
		}

		public int NumberDecimals
		{
			get { return GetValue<int>(NumberDecimalsTemplate); }
			set
			{
				SetValue(NumberDecimalsTemplate, value);
			}
		}

		public bool DisplayCommandModeText
		{
			get { return GetValue<bool>(DisplayCommandModeTextTemplate); }
			set
			{
				SetValue(DisplayCommandModeTextTemplate, value);
			}
		}

		public bool DisplayCommandModePrompts
		{
			get { return GetValue<bool>(DisplayCommandModePromptsTemplate); }
			set
			{
				SetValue(DisplayCommandModePromptsTemplate, value);
			}
		}

		public bool DisplayCommandModeKeyboard
		{
			get { return GetValue<bool>(DisplayCommandModeKeyboardTemplate); }
			set
			{
				SetValue(DisplayCommandModeKeyboardTemplate, value);
			}
		}

		public bool DisplayHoverContextMenu
		{
			get { return GetValue<bool>(DisplayHoverContextMenuTemplate); }
			set
			{
				SetValue(DisplayHoverContextMenuTemplate, value);
			}
		}

		public IwColor TextColor
		{
			get { return GetValue<IwColor>(TextColorTemplate); }
			set
			{
				SetValue(TextColorTemplate, value);
			}
		}

		public IwColor MouseTextColor
		{
			get { return GetValue<IwColor>(MouseTextColorTemplate); }
			set
			{
				SetValue(MouseTextColorTemplate, value);
			}
		}

		[Category("Gizmos")]
		public bool CommandGizmoEnabled
		{
			get { return GetValue<bool>(CommandGizmoEnabledTemplate); }
			set
			{
				SetValue(CommandGizmoEnabledTemplate, value);
			}
		}

		[Category("Gizmos")]
		public IwColor GizmoSelectionColor
		{
			get { return GetValue<IwColor>(GizmoSelectionColorTemplate); }
			set
			{
				SetValue(GizmoSelectionColorTemplate, value);
			}
		}

		[Category("Gizmos")]
		public IwColor GizmoColor
		{
			get { return GetValue<IwColor>(GizmoColorTemplate); }
			set
			{
				SetValue(GizmoColorTemplate, value);
			}
		}

		[Category("Gizmos")]
		public float GizmoThickness
		{
			get { return GetValue<float>(GizmoThicknessTemplate); }
			set
			{
				SetValue(GizmoThicknessTemplate, value);
			}
		}

		/// <summary>
		/// Read-only and backed by no template. It has no Category attribute either, so a
		/// PropertyGrid places it in its default group. Each read divides the current
		/// GizmoThickness by 6.5. The starting 10.0f gives about 1.538, and a thickness of 13 gives
		/// 2.0.
		/// </summary>
		public float GizmoRadius
		{
			get { return GizmoThickness / 6.5f; }
		}

		[Category("Gizmos")]
		public float GizmoSize
		{
			get { return GetValue<float>(GizmoSizeTemplate); }
			set
			{
				SetValue(GizmoSizeTemplate, value);
			}
		}

		[Category("Gizmos")]
		public bool GizmoUseKeyboard
		{
			get { return GetValue<bool>(GizmoUseKeyboardTemplate); }
			set
			{
				SetValue(GizmoUseKeyboardTemplate, value);
			}
		}

		/// <summary>
		/// ContextMenuSize returns one of the four MyVariant values and starts at Medium.
		/// </summary>
		[Category("UI")]
		public MyVariant ContextMenuSize
		{
			get { return GetValue<MyVariant>(ContextMenuSizeTemplate); }
			set
			{
				SetValue(ContextMenuSizeTemplate, value);
			}
		}

		/// <summary>
		/// The value can combine several flags. Test a single product with (Products &amp; X) != 0,
		/// because a combination such as 0x5 is not equal to PowerSolids.
		/// </summary>
		[Category("UI")]
		public StandaloneProductBitFlags Products
		{
			get
			{
				return GetValue<StandaloneProductBitFlags>(ProductsTemplate);
			}
			set
			{              
				SetValue(ProductsTemplate, value);
			}
		}
		/// <summary>
		/// Reads and writes the IwUnits value through UnitsTemplate, like the other template-based
		/// properties.
		/// </summary>
		[Category("UI")]
		public IwUnits Units
		{
			get
			{
                return GetValue<IwUnits>(UnitsTemplate);
			}
			set
			{
                SetValue(UnitsTemplate, value);
			}
		}
		/// <summary>
		/// This defines whether we should display properties of the mesh in
		/// color
		/// </summary>
		[Param(Title = "Display Mesh Properties")]
		[Description("This defines whether we should display properties of the mesh in color")]
		[Category("Models display")]
		public bool DisplayMeshProperties
		{
			// Uses the string-key overloads of GetValue and SetValue, and this class declares no
			// template field for this setting.
			get
			{
				// This string is the only link between the getter and the setter, so both must
				// spell "DisplayMeshProperties" the same way.
				return GetValue<bool>("DisplayMeshProperties");
			}
			set
			{
				// Passes an extra argument, true, which no template-based setter in this class
				// passes.
				SetValue("DisplayMeshProperties", value, true);
			}
		}
		#endregion
	}
}
