/*
 * Records and plays back keyframed motion for scene nodes. Each VPGAAnimationObject owns
 * AnimationPath entries, one per animated node. Each entry holds a frame window, an optional
 * B-spline the node travels along, and AnimationRotationSequence entries kept sorted by frame.
 * Setting CurrentFrame runs UpdateTransformsToCurrentFrame. It eases the frame into a path
 * parameter and moves each node's origin along its curve. It then rebuilds the node's orientation
 * from the placement captured when the path was made plus the rotations up to that frame.
 * PlayAnimation steps CurrentFrame from StartFrame to EndFrame and renders each frame to an image.
 */
using System;
using System.Linq;
using System.Text;
using IP = TeltaZo.Power;
using ICL = TeltaZo.IwGeometry;
using SDX = SlimDX;
using IW = TeltaZo.Platform;
using SW = System.Windows;
using System.ComponentModel;
using TeltaZo.SubdivisionLibrary;



namespace TeltaZo.Platform
{
  [Serializable]
  public class AnimationRotationSequence
  {
    /// <summary>
    /// The frame this sequence belongs to. The three arrays below are parallel: entry j of each
    /// describes one rotation applied at that frame.
    /// </summary>
    public int m_frame;
    public ICL.IwTArray<ICL.IwVector3d> m_rotationPoints = new ICL.IwTArray<ICL.IwVector3d>();
    public ICL.IwTArray<ICL.IwVector3d> m_rotationAxii = new ICL.IwTArray<ICL.IwVector3d>();
    public ICL.IwTArray<double> m_rotationAngleDeg = new ICL.IwTArray<double>();

    public AnimationRotationSequence(int frame, ICL.IwVector3d point, ICL.IwVector3d axis, double angleDeg)
    {
      m_frame = frame;
      m_rotationPoints.Add(point);
      m_rotationAxii.Add(axis);
      m_rotationAngleDeg.Add(angleDeg);
    }

    public void AddRotationDelta(ICL.IwVector3d point, ICL.IwVector3d axis, double angleDeg)
    {
      // Accumulate the angle when rotating about the same axis as the last rotation.
      if (m_rotationAxii.Size > 0 &&
        axis.DistanceBetweenSquared(m_rotationAxii.GetLast()) < ICL.IwMath.EffectiveZeroSquared)
      {
        // Merging keeps the first rotation's point and drops the new one. Example: deltas of 10°
        // then 5° about (0,0,1) leave a single entry of 15°.
        double totalAngleDeg = m_rotationAngleDeg.GetLast() + angleDeg;
        m_rotationAngleDeg[m_rotationAngleDeg.Size - 1] = totalAngleDeg;
        return;
      }
      // A different axis starts a new entry, so rotations in one sequence apply in the order they
      // were added.
      m_rotationPoints.Add(point);
      m_rotationAxii.Add(axis);
      m_rotationAngleDeg.Add(angleDeg);
    }
  }

  [Serializable]
  public class AnimationPath
  {
    /// <summary>
    /// m_startFrame and m_numberFrames give the window [start, start + count] over which the node
    /// moves along m_animationPath.
    /// </summary>
    public int m_startFrame;
    public int m_numberFrames;
    public int m_nodeUniqueId;
    public IP.IwObjectInWorld m_activeGraphicObject;
    public ICL.IwTArray<ICL.IwVector3d> m_digitizePoints;
    public ICL.IwBSplineCurve m_animationPath;
    public ICL.IwAxis2Placement m_nodePivotInverse;
    public ICL.IwAxis2Placement m_originalNodePlacement;
    /// <summary>
    /// Null until the first rotation is added; UpdateTransformsToCurrentFrame skips rotation while
    /// it is null.
    /// </summary>
    public ICL.IwTArray<AnimationRotationSequence> m_rotationSequence;
    public ICL.IwTArray<double> m_time = new ICL.IwTArray<double>();

    public AnimationPath(IP.IwObjectInWorld node, int startFrameOfClip, int numberFrames)
    {
      m_startFrame = startFrameOfClip;
      m_numberFrames = numberFrames;
      m_nodeUniqueId = node.UniqueId;
      m_activeGraphicObject = node;
      // The inverted pivot is computed once here and not recomputed later.
      m_nodePivotInverse = node.NodePivotPlacement.Invert();
      m_originalNodePlacement = node.NodePlacement;
    }

    public void AddNodeDeltaRotation(int currentFrame, ICL.IwVector3d point, ICL.IwVector3d axis, double angleDeg)
    {
      // Stays -1 when no sequence lies after currentFrame, which means append.
      int insertIndex = -1;
      if (m_rotationSequence == null)
      {
        m_rotationSequence = new ICL.IwTArray<AnimationRotationSequence>();
      }
      // The sequences are kept sorted by frame.
      for (int i = 0; i < m_rotationSequence.Size; i++)
      {
        if (m_rotationSequence[i].m_frame == currentFrame)
        {
          m_rotationSequence[i].AddRotationDelta(point, axis, angleDeg);
          return;
        }
        // Example: with sequences at frames 10 and 30 and currentFrame 20, the loop stops here
        // with insertIndex 1, so the new sequence goes between them.
        if (m_rotationSequence[i].m_frame > currentFrame)
        {
          insertIndex = i;
          break;
        }
      }
      AnimationRotationSequence sequence = new AnimationRotationSequence(currentFrame, point, axis, angleDeg);
      if (insertIndex < 0)
        m_rotationSequence.Add(sequence);
      else
        m_rotationSequence.InsertAt(insertIndex, sequence);
    }

    public ICL.IwAxis2Placement ComputeRotationAtFrame(int frame, ICL.IwAxis2Placement nodePlace)
    {
      ICL.IwAxis2Placement rotation = new ICL.IwAxis2Placement(false);
      // previousFrame starts at 0, so the first sequence's rotation is spread over frames 0 to its
      // own frame.
      int previousFrame = 0;
      // Throws if m_rotationSequence is still null; UpdateTransformsToCurrentFrame checks for that
      // before calling.
      for (int i = 0; i < m_rotationSequence.Size; i++)
      {
        AnimationRotationSequence sequence = m_rotationSequence[i];
        // Only a part of the rotation applies when the sequence ends after the frame.
        double fraction = 1.0;
        if (sequence.m_frame > frame)
        {
          // Example: sequences at 10 (90°) and 30 (60°), frame 20. The first applies fully; here
          // (20 - 10) / (30 - 10) = 0.5 gives 30° of the second.
          fraction = (frame - previousFrame) / (1.0 * (sequence.m_frame - previousFrame));
        }
        previousFrame = sequence.m_frame;
        for (int j = 0; j < sequence.m_rotationAxii.Size; j++)
        {
          ICL.IwVector3d axis = sequence.m_rotationAxii[j];
          double angleDeg = sequence.m_rotationAngleDeg[j];
          // Every rotation turns about the origin of the placement passed in, which the caller
          // sets to the node's pivot in world space.
          rotation.RotateAboutAxisAtPointDegrees(fraction * angleDeg, nodePlace.Origin, axis);
        }
        // Sequences after the first one past the frame add nothing.
        if (sequence.m_frame > frame)
        {
          break;
        }
      }
      return rotation;
    }
  }

  [Serializable]
  public class VPGAAnimationObject : GraphicNode, IP.IUIEventReceiver
  {
    /// <summary>
    /// One entry per animated node; the copy constructor builds its array from the source's.
    /// </summary>
    public ICL.IwTArray<AnimationPath> m_animationPaths = new ICL.IwTArray<AnimationPath>();
    protected bool m_playAnimation;
    private int m_currentFrame;
    /// <summary>
    /// Defaults: 8 curve points, a 30-frame clip and a playback range of 0 to 100.
    /// </summary>
    private int m_AnimationCurvePoints = 8;
    private int m_StartFrameOfClip;
    private int m_NumberClipFrames = 30;
    private int m_StartFrame;
    private int m_EndFrame = 100;

    public VPGAAnimationObject()
      : this(null)
    {
      Name = "Animation_" + NodeNumber.ToString();
    }

    public VPGAAnimationObject(IP.Node owner)
      : base(owner)
    {
      Name = "Animation_" + NodeNumber.ToString();
    }

    /// <summary>
    /// The copy sits beside the source and plays the same paths with the same frame settings.
    /// </summary>
    public VPGAAnimationObject(VPGAAnimationObject source, IP.CopyConstructorFlags flags)
      : base(source.Parent)
    {
      Name = "Animation_" + NodeNumber.ToString();
      m_animationPaths = new ICL.IwTArray<AnimationPath>(source.m_animationPaths);
      m_playAnimation = source.m_playAnimation;
      m_currentFrame = source.m_currentFrame;
      m_AnimationCurvePoints = source.m_AnimationCurvePoints;
      m_StartFrameOfClip = source.m_StartFrameOfClip;
      m_NumberClipFrames = source.m_NumberClipFrames;
      m_StartFrame = source.m_StartFrame;
      m_EndFrame = source.m_EndFrame;
      DragAnimateOn = source.DragAnimateOn;
    }

    public override string ToString()
    {
      return "Animation: " + NodeNumber + " " + Name;
    }

    public override void Edit()
    {
      // Clears the property grid before handing control to the animate command mode, which
      // receives this object.
      SelectionOff();
      AnimateObjectsCommandMode mode = new AnimateObjectsCommandMode(this);
      Global.CommandModeController.PushCommandMode(mode);
    }

    [Category("Animation Technique")]
    [Description("Drag Animate On or Off")]
    [IP.Param(Title = "Drag Animate On")]
    public bool DragAnimateOn
    {
      get;
      set;
    }

    [Description("Play Animation")]
    [IP.Param(Title = "Play Animation")]
    [Category("Animation Technique")]
    public bool PlayAnimation
    {
      get
      {
        return m_playAnimation;
      }
      set
      {
        m_playAnimation = value;
        // Setting true plays synchronously inside the setter and leaves the flag true afterwards;
        // setting false only stores it.
        if (m_playAnimation)
        {
          // Render every frame of the animation to an image file.
          for (int frame = StartFrame; frame <= EndFrame; frame++)
          {
            // Assigning the property, not the field, moves the nodes before the repaint and the
            // render.
            CurrentFrame = frame;
            Global.RepaintAllViews();
            StringBuilder fileName = new StringBuilder();
            // Files are numbered from frame + 1 with five digits, so frame 0 writes
            // Animation00001.jpg.
            fileName.AppendFormat("C:/Temp/Animations/Animation{0:00000}.jpg", frame + 1);
            Global.ActiveViewport.Render(true, fileName.ToString());
          }
        }
      }
    }

    [Category("Animation Settings")]
    [Description("Current Frame")]
    [IP.Param(Title = "Current Frame", Min = 0, Max = 1000000)]
    public int CurrentFrame
    {
      get
      {
        return m_currentFrame;
      }
      set
      {
        m_currentFrame = value;
        // Transforms are updated before the change notification, so listeners see the nodes at the
        // new frame.
        UpdateTransformsToCurrentFrame();
        NotifyPropertyChanged("CurrentFrame");
      }
    }

    [Category("Animation Settings")]
    [Description("Number of Points for Animation Curve Construction 0 to 1000")]
    public int AnimationCurvePoints
    {
      get
      {
        return m_AnimationCurvePoints;
      }
      set
      {
        m_AnimationCurvePoints = value;
        NotifyPropertyChanged("AnimationCurvePoints");
        // This setter, NumberClipFrames and EndFrame invalidate All, while StartFrameOfClip and
        // StartFrame invalidate only Display.
        this.Invalidate(IP.ValidationTypes.All);
      }
    }

    [Category("Animation Settings")]
    [Description("Start Frame of Clip")]
    public int StartFrameOfClip
    {
      get
      {
        return m_StartFrameOfClip;
      }
      set
      {
        m_StartFrameOfClip = value;
        NotifyPropertyChanged("StartFrameOfClip");
        this.Invalidate(IP.ValidationTypes.Display);
      }
    }

    [Category("Animation Settings")]
    [Description("Number Clip Frames")]
    public int NumberClipFrames
    {
      get
      {
        return m_NumberClipFrames;
      }
      set
      {
        m_NumberClipFrames = value;
        NotifyPropertyChanged("NumberClipFrames");
        this.Invalidate(IP.ValidationTypes.All);
      }
    }

    [Description("Start Frame")]
    [Category("Animation Settings")]
    public int StartFrame
    {
      get
      {
        return m_StartFrame;
      }
      set
      {
        m_StartFrame = value;
        NotifyPropertyChanged("StartFrame");
        this.Invalidate(IP.ValidationTypes.Display);
      }
    }

    [Description("End Frame")]
    [Category("Animation Settings")]
    public int EndFrame
    {
      get
      {
        return m_EndFrame;
      }
      set
      {
        m_EndFrame = value;
        NotifyPropertyChanged("EndFrame");
        this.Invalidate(IP.ValidationTypes.All);
      }
    }

    public void SelectionOn()
    {
      // Shows this object in the property grid; SelectionOff passes null to empty it.
      GlobalFramework.UICallback.SetPropertyGridObject(this, null, false);
      Global.RepaintAllViews();
    }

    public void SelectionOff()
    {
      GlobalFramework.UICallback.SetPropertyGridObject(null, null, false);
      Global.RepaintAllViews();
    }

    public void UpdateTransformsToCurrentFrame()
    {
      // Ease-in / ease-out curve mapping the normalized time to the normalized path parameter.
      ICL.IwHermiteCurve easeCurve = new ICL.IwHermiteCurve(new ICL.IwVector2d(0.0, 0.0), new ICL.IwVector2d(1.0, 0.0),
        new ICL.IwVector2d(1.0, 1.0), new ICL.IwVector2d(1.0, 0.0), 2);
      foreach (AnimationPath path in m_animationPaths)
      {
        // Example: a path starting at 10 with 30 frames covers 10 to 40. CurrentFrame 25 gives
        // 0.5, and 50 is clamped to 40, giving 1.
        ICL.IwExtent1d frameRange = new ICL.IwExtent1d(path.m_startFrame, path.m_startFrame + path.m_numberFrames);
        double frame = frameRange.ClampValue(CurrentFrame);
        double parameter = frameRange.GetNormalizedParameter(frame);
        ICL.IwVector2d easedPoint;
        easeCurve.EvaluatePoint(parameter, out easedPoint);
        // Only the y of the eased point is used as the path parameter.
        parameter = easedPoint.y;

        IP.IwObjectInWorld node = path.m_activeGraphicObject;
        ICL.IwBSplineCurve curve = path.m_animationPath;
        if (curve != null)
        {
          ICL.IwExtent1d interval = curve.NaturalInterval;
          ICL.IwVector3d position;
          // The 0 to 1 parameter is mapped onto the curve's own parameter interval.
          curve.EvaluatePoint(interval.Evaluate(parameter), out position);
          // The curve point goes through the inverted pivot captured with the path before it
          // becomes the node origin. Orientation isn't changed here.
          position = path.m_nodePivotInverse.TransformPoint(position);
          ICL.IwAxis2Placement placement = node.NodePlacement;
          placement.Origin = position;
          node.NodePlacement = placement;
        }
        if (path.m_rotationSequence != null)
        {
          ICL.IwAxis2Placement nodePlacement = node.NodePlacement;
          // The pivot is taken into world space from the placement just translated, so rotations
          // turn about the node's current pivot.
          ICL.IwAxis2Placement pivotPlacement = nodePlacement.TransformAxis2Placement(node.NodePivotPlacement);
          // Orientation is rebuilt from the placement stored when the path was made; only the
          // origin comes from the current position.
          ICL.IwAxis2Placement startPlacement = path.m_originalNodePlacement;
          startPlacement.Origin = node.NodePlacement.Origin;
          // The unclamped CurrentFrame is used here, unlike the clamped frame used for the path
          // position.
          ICL.IwAxis2Placement rotation = path.ComputeRotationAtFrame(CurrentFrame, pivotPlacement);
          node.NodePlacement = startPlacement.TransformAxis2Placement(rotation);
        }
      }
    }

    /// <summary>
    /// Any UI change invalidates everything, rebuilds the node and repaints all views.
    /// </summary>
    public virtual void UIEventHandler(object sender, EventArgs e)
    {
      this.Invalidate(IP.ValidationTypes.All);
      this.UpdateNode();
      Global.RepaintAllViews();
    }
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
  public class UIProp : System.Attribute
  {
    private string displayName;

    public UIProp(string displayName)
    {
      this.displayName = displayName;
    }
  }

  public class Property
  {

    public static void ExtractUIProperties(object anObj)
    {
    }
  }
}
