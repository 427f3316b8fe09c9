using System;
using TeltaZo.IwGeometry;
using TeltaZo.Platform;
using TeltaZo.SubdivisionLibrary;
using SlimDX;
using System.Linq;

/// <summary>
/// Provides access to the selected VPGASubDObjects.
/// </summary>
public class SubDObjectSelection : AbstractObjectSelection
{
    /// <summary>
    /// The list is captured once in Create, so this selection does not follow later changes to what
    /// is selected.
    /// </summary>
    private IwTArray<VPGASubDObject> SubDObjects { get; set; }

    /// <summary>
    /// Constructor for SubDObjectSelection. Takes a list of VPGASubDObjects.
    /// </summary>
    /// <param name="subds">The VPGASubDObjects the Selection should refer to.</param>
    private SubDObjectSelection(IwTArray<VPGASubDObject> subds)
    {
        SubDObjects = subds;
    }

    /// <summary>
    /// Number of objects in the Selection.
    /// </summary>
    public int Size
    {
        get { return SubDObjects.Size; }
    }

    /// <summary>
    /// A factory method to make a SubDObjectSelection from the selected VPGASubDObjects.
    /// </summary>
    /// <returns>A SubDObjectSelection with the selected VPGASubDObjects.</returns>
    public static SubDObjectSelection Create()
    {
        IwTArray<VPGASubDObject> subs = Global.OpenContext.ObjectExec.GetSingleTypeSelection<VPGASubDObject>(false);
        VPGASubDObject editObject = Global.OpenContext.GraphicObjContainer.EditObject as VPGASubDObject;

        // The "as" cast gives null when the edited object is not a subdivision object, and it is
        // then left out.
        if (editObject != null)
        {
            subs.AddUnique(editObject);
        }

        return new SubDObjectSelection(subs);
    }

    /// <summary>
    /// Gets the DisplayMode of VPGASubDObjects in the Selection.
    /// </summary>
    public DisplayMode? DisplayMode
    {
        get
        {
            DisplayMode? result = null;
            if (SubDObjects.Size > 0)
            {
                // The result is null when the selection is empty or when the display modes differ.
                result = SubDObjects.First().DisplayMode;
                foreach (VPGASubDObject subD in SubDObjects)
                {
                    DisplayMode type = subD.DisplayMode;
                    if (type != result || !result.HasValue)
                    {
                        result = null;
                        break;
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Gets or sets the subdivison level of VPGASubDObjects in the Selection.
    /// </summary>
    public Int32? SubdivisionLevel
    {
        get
        {
            Int32? result = null;
            if (SubDObjects.Size > 0)
            {
                result = SubDObjects.First().SubdivisionLevel;
                foreach (VPGASubDObject subD in SubDObjects)
                {
                    int level = subD.SubdivisionLevel;
                    if (level != result || !result.HasValue)
                    {
                        result = null;
                        break;
                    }
                }
            }

            return result;
        }
        set
        {
            if (value.HasValue)
            {
                foreach (VPGASubDObject subD in SubDObjects)
                {
                    subD.SubdivisionLevel = (int)value;
                }

                // Views are repainted only when a level was actually applied.
                Global.RepaintAllViews();
            }
        }
    }

    /// <summary>
    /// Gets or sets the subdivison type of VPGASubDObjects in the Selection.
    /// </summary>
    public IwSubdivisionSurfaceType? SubdivisionType
    {
        get
        {
            return GetCommonValue(SubDObjects, subDObject => { return subDObject.SubdivisionType; });
        }
        set
        {
            SetValues(SubDObjects, value, (subDObject, val) => { subDObject.SubdivisionType = val; });
            // Views are repainted even when value is null and nothing was changed.
            Global.RepaintAllViews();
        }
    }
}
