namespace TeltaZo.Platform
{
    using System;

    using Power = TeltaZo.Power;

    /// <summary>
    /// This is a graphic node that renders itself in a screen space coordinates. That is to say 
    /// that it is unaffected by the xform, modelview and projection matrices (placement asside).
    /// </summary>
    [Serializable]
    public class ScreenSpaceGraphicNode : GraphicObject
    {
        public ScreenSpaceGraphicNode(Power.Node owner)
            : base(owner)
        {
        }

        public virtual void ValidateScreenSize(Viewport viewport)
        {
            // Screen-space geometry depends on the viewport, so the base version rebuilds on every
            // render.
            Invalidate(Power.ValidationTypes.Recalc);
            Invalidate(Power.ValidationTypes.Prop);
        }

        public override void Render(Viewport viewport, DrawingMode drawingMode)
        {
            if (GraphicCache == null)
            {
                // The first render creates the cache and forces a full redraw to fill it.
                GraphicCache = new GraphicsCache();
                Invalidate(Power.ValidationTypes.RedrawAll);
            }

            ValidateScreenSize(viewport);
            GraphicCache.Draw(viewport, this);
        }

        public virtual void Render(Viewport viewport)
        {
        }
    }
}
