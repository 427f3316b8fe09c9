using System.Linq;

/// <summary>
/// Provides access to the selected GraphicObjects.
/// </summary>
public class GraphicObjectSelection : AbstractObjectSelection
{
    private TeltaZo.IwGeometry.IwTArray<TeltaZo.Platform.GraphicObject> GraphicObjects
    {
        get
        {
            // The list is rebuilt on every access, so each property read queries the selection
            // again.
            TeltaZo.IwGeometry.IwTArray<TeltaZo.Platform.GraphicObject> graphicObjs = TeltaZo.Platform.Global.OpenContext.ObjectExec.GetSingleTypeSelection<TeltaZo.Platform.GraphicObject>(false);
            TeltaZo.Platform.GraphicObject editObject = TeltaZo.Platform.Global.OpenContext.GraphicObjContainer.EditObject;
            // The object being edited counts as part of the selection even if it is not selected.
            if (editObject != null)
            {
                graphicObjs.Add(editObject);
            }

            return graphicObjs;
        }
    }

    /// <summary>
    /// Number of GraphicObjects in the selection.
    /// </summary>
    public int Size
    {
        get { return GraphicObjects.Size; }
    }

    /// <summary>
    /// Gets or sets the Transparency of the selected GraphicObjects.
    /// </summary>
    public double? Transparency
    {
        get
        {
            double? result = null;
            if (GraphicObjects.Size > 0)
            {
                // The result is null when the selection is empty or when the transparencies
                // differ; otherwise it is the one shared value.
                result = GraphicObjects.First().Transparency;
                foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
                {
                    double transparency = go.Transparency;
                    if (transparency != result || !result.HasValue)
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
            // A null value is ignored, so assigning a mixed-state result back does not change any
            // object.
            if (value.HasValue)
            {
                foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
                {
                    go.Transparency = (double)value;
                }
                // Views are repainted only when a value was actually applied.
                TeltaZo.Platform.Global.RepaintAllViews();
            }
        }
    }

    /// <summary>
    /// Gets or sets the hide vertices state of the GraphicObject selection. If any of the GraphicObjects in the
    /// selection are hiding their vertices, HideVertices is true and false otherwise. If HideVertices is set, the
    /// setting is applied to all the GraphicObjects in the selection.
    /// </summary>
    public bool HideVertices
    {
        get
        {
            bool hidden = false;
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                if (go.HideVertices)
                {
                    hidden = true;
                    break;
                }
            }

            // True if any object hides vertices; an empty selection gives false.
            return hidden;
        }
        set
        {
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                go.HideVertices = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the hide triangles state of the GraphicObject selection. If any of the GraphicObjects in the
    /// selection are hiding their triangles, HideTriangles is true and false otherwise. If HideTriangles is set, the
    /// setting is applied to all the GraphicObjects in the selection.
    /// </summary>
    public bool HideTriangles
    {
        get
        {
            bool hidden = false;
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                if (go.HideTriangles)
                {
                    hidden = true;
                    break;
                }
            }

            return hidden;
        }
        set
        {
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                go.HideTriangles = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the hide edges state of the GraphicObject selection. If any of the GraphicObjects in the
    /// selection are hiding their edges, HideEdges is true and false otherwise. If HideEdges is set, the
    /// setting is applied to all the GraphicObjects in the selection.
    /// </summary>
    public bool HideEdges
    {
        get
        {
            bool hidden = false;
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                if (go.HideEdges)
                {
                    hidden = true;
                    break;
                }
            }

            return hidden;
        }
        set
        {
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                go.HideEdges = value;
            }
        }
    }

    /// <summary>
    /// Gets or sets the hide faces state of the GraphicObject selection. If any of the GraphicObjects in the
    /// selection are hiding their faces, HideFaces is true and false otherwise. If HideFaces is set, the
    /// setting is applied to all the GraphicObjects in the selection.
    /// </summary>
    public bool HideFaces
    {
        get
        {
            bool hidden = false;
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                if (go.HideFaces)
                {
                    hidden = true;
                    break;
                }
            }
            return hidden;
        }
        set
        {
            foreach (TeltaZo.Platform.GraphicObject go in GraphicObjects)
            {
                go.HideFaces = value;
            }
        }
    }
}
