using System;
using TeltaZo.IwGeometry;
using System.Windows;

namespace TeltaZo.Platform
{
    /// @brief Used for visualization operations on graphical system nodes.
    [Serializable]
    public abstract class GraphicNode : Power.IwObjectInWorld, System.ComponentModel.INotifyPropertyChanged
    {
        public delegate void EditNotificationCallback( GraphicObject editedNode );
        /// <summary>
        /// This is static, so one callback is shared by every node of every subclass.
        /// </summary>
        public static EditNotificationCallback EditNotificationEvent;



        #region Public methods & properties

        #region Constructors / Destructor

        public GraphicNode( Power.Node parent ) :
            base( parent )
        {
        }

        public GraphicNode() :
            this( (Power.Node)null )
        {
        }

        public GraphicNode( GraphicObject source, Power.CopyConstructorFlags flags ) :
            base( source, flags )
        {
        }

        #endregion // Constructors / Destructor


        #region Methods

        /// Note to callers: this is the virtual destructor
        /// Note to implementors: Don't explicitly call %Dispose() in application code; just
        /// implement this to free any class-specific resources
        protected override void Dispose( bool disposing )
        {
            // base.Dispose runs in finally so the base releases its resources even if
            // class-specific cleanup throws.
            try
            {
                if( !base.disposed )
                {
                }
            }
            finally
            {
                base.Dispose( disposing );
            }
            base.disposed = true;
        }

        /// Default hit-testing distance for wireframe
        public virtual double GetWireframePickDistanceInPixels()
        {
            // Every node uses the global picking tolerance unless a subclass overrides this.
            return Global.PlatformSettings.PickingTolerance;
        }


        public virtual void Edited()
        {
            // Make sure that ray tracing, contact, boolean and mmapper artifacts
            //  are all cleared out (so they're rebuilt properly when needed)
            base.Invalidate( Power.ValidationTypes.AllValidation );

            // Runs after invalidation so the update does not reuse stale artifacts.
            UpdateNode();
        }

        public virtual void Render( TeltaZo.Platform.Viewport viewport,
            TeltaZo.Platform.DrawingMode drawingMode )
        {
        }

        public virtual void Draw()
        {
        }

        public virtual void SelectionOff()
        {
        }

        public virtual void SelectionOn( SelectAction action )
        {
        }

        #endregion // Methods


        #region INotifyPropertyChanged
        // INotifyPropertyChanged
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged( String info )
        {
            // With no subscribers the event is null and nothing is raised.
            if( PropertyChanged != null )
            {
                PropertyChanged( this, new System.ComponentModel.PropertyChangedEventArgs( info ) );
            }
        }
        #endregion

        #endregion // Public methods & properties
    }
}
