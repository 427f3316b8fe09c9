/*
 * Holds animation objects as children of a node container and tracks which one is active.
 * Selecting sets ActiveChild and shows the chosen object in the property grid through SelectionOn.
 * Deleting disposes children and clears ActiveChild. ActiveAnimation and GetAllObjects cast
 * children to VPGAAnimationObject, so every child is expected to be one.
 */
using System;
using IP = TeltaZo.Power;
using ICL = TeltaZo.IwGeometry;
using SDX = SlimDX;
using IW = TeltaZo.Platform;
using SW = System.Windows;


namespace TeltaZo.Platform
{
  [Serializable]
  public class AnimationContainer : IP.NodeContainer
  {
    public void InitializeComponent()
    {
      base.InitializeComponent();
    }

    public AnimationContainer(IP.Context context)
      : base(context)
    {
      Name = "Animation Container";
    }

    public ICL.IwTArray<VPGAAnimationObject> GetSelectedObjects()
    {
      ICL.IwTArray<VPGAAnimationObject> objects = new ICL.IwTArray<VPGAAnimationObject>();
      return (objects);
    }

    public ICL.IwTArray<VPGAAnimationObject> GetAllObjects()
    {
      ICL.IwTArray<VPGAAnimationObject> objects = new ICL.IwTArray<VPGAAnimationObject>();
      // A foreach with a typed variable casts each child, so a child of any other type throws an
      // InvalidCastException here.
      foreach (VPGAAnimationObject node in this.Children)
      {
        objects.Add(node);
      }
      return objects;
    }


    public void DeleteSelected()
    {
      ICL.IwTArray<VPGAAnimationObject> objects = this.GetSelectedObjects();
      foreach (VPGAAnimationObject animationObject in objects)
      {
        animationObject.Dispose();
      }
      this.ActiveChild = null;
      Global.RepaintAllViews();
    }

    public void DeleteAllNodes()
    {
      int i = 0;
      for (i = 0; i < this.Children.Count; i++)
      {
        VPGAAnimationObject sketch = this.Children[i] as VPGAAnimationObject;
        if (sketch != null)
        {
          sketch.Dispose();
          // Stepping i back makes the loop read the same index again. That visits every child when
          // Dispose removes the disposed child from Children.
          i--;
        }
      }
      this.ActiveChild = null;
    }

    public void Select(VPGAAnimationObject objectToSelect, SelectAction action)
    {
      // Replace has the same value as PrimaryAction and the other clearing names, so any of them
      // turns off the old selection first.
      if (ActiveAnimation != null && action == SelectAction.Replace)
      {
        ICL.IwTArray<VPGAAnimationObject> objects =
          this.GetSelectedObjects();
        foreach (VPGAAnimationObject animationObject in objects)
        {
          animationObject.SelectionOff();
        }
      }
      this.ActiveChild = objectToSelect;
      if (objectToSelect != null)
      {
        // ActiveAnimation reads ActiveChild, so this turns selection on for the object the line
        // above made active.
        ActiveAnimation.SelectionOn();
      }
    }

    public VPGAAnimationObject EditObject
    {
      get;
      set;
    }
    public VPGAAnimationObject ActiveAnimation
    {
      get
      {
        // A hard cast: a null ActiveChild passes through, but a node of another type throws.
        return (VPGAAnimationObject)this.ActiveChild;
      }
    }

    public override string ToString()
    {
      return "Animation Container: " + NodeNumber;
    }
  }
}
