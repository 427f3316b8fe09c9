using System.ComponentModel;
using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;


namespace TeltaZo.Platform
{
    /// <summary>
    /// Tracks which face style the selected faces of a subdivision object share and sends style
    /// changes for them. At most one of the three flags is true at a time.
    /// </summary>
    public class FaceStyleViewModel : INotifyPropertyChanged
    {
        #region Member Fields

        private bool m_selectionIsQuad;
        private bool m_selectionIsTriangle;
        private bool m_selectionIsPlanar;
        private VPGASubDObject m_subdivObject;
        private VPGABrepObject m_brepObject;

        #endregion

        #region Data Access

        public bool SelectionIsQuad
        {
            get
            {
                return m_selectionIsQuad;
            }

            set
            {
                // An unchanged value returns early, so no PropertyChanged is raised.
                if (m_selectionIsQuad == value)
                {
                    return;
                }

                // Turning this flag on clears the other two through their properties, so
                // PropertyChanged is raised for each flag that changes.
                if (value)
                {
                    SelectionIsTriangle = false;
                    SelectionIsPlanar = false;
                }

                m_selectionIsQuad = value;
                OnPropertyChanged("SelectionIsQuad");
            }
        }

        public bool SelectionIsTriangle
        {
            get
            {
                return m_selectionIsTriangle;
            }

            set
            {
                if (m_selectionIsTriangle == value)
                {
                    return;
                }

                if (value)
                {
                    SelectionIsQuad = false;
                    SelectionIsPlanar = false;
                }

                m_selectionIsTriangle = value;
                OnPropertyChanged("SelectionIsTriangle");
            }
        }

        public bool SelectionIsPlanar
        {
            get
            {
                return m_selectionIsPlanar;
            }

            set
            {
                if (m_selectionIsPlanar == value)
                {
                    return;
                }

                if (value)
                {
                    SelectionIsQuad = false;
                    SelectionIsTriangle = false;
                }

                m_selectionIsPlanar = value;
                OnPropertyChanged("SelectionIsPlanar");
            }
        }

        #endregion

        #region Construction

        public FaceStyleViewModel(AbstractGeomObject geomObject)
        {
            // Either cast may give null. Only the subdivision object is used for refreshing and
            // for sending styles.
            m_subdivObject = geomObject as VPGASubDObject;
            m_brepObject = geomObject as VPGABrepObject;

            geomObject.AbsExecutive.SelectionChanged += RefreshSelectionProperties;
            // Initial refresh, so the flags match the selection before the first SelectionChanged.
            RefreshSelectionProperties();
        }

        #endregion

        #region Methods

        /// <summary>
        /// For anything but a subdivision object nothing happens and the flags keep their values.
        /// </summary>
        private void RefreshSelectionProperties()
        {
            if (m_subdivObject != null)
            {
                PolyFaceSelection selection = m_subdivObject.SubDExec.CurrentSelection as PolyFaceSelection;

                // A selection that is not a face selection clears all three flags.
                if (selection == null)
                {
                    SelectionIsTriangle = false;
                    SelectionIsQuad = false;
                    SelectionIsPlanar = false;
                }
                else
                {
                    IwTArray<IwPolyFace> faceSelection = selection.GetSelectedFaces();

                    // If there are no faces selected, the status bar indicator 
                    // will retain whatever value it had prior.  This is important
                    // because because a user might select faces, and then modify
                    // and item of view.  The status bar will show that the styles
                    // acted upon are the same styles that were selected by the user
                    // as he happily went on his way.
                    if (faceSelection.Size == 0)
                    {
                        return;
                    }

                    // Each flag starts true and is cleared by any face whose style differs. Faces
                    // that are null or have no FaceSubDAttr leave the flags alone. So if no face
                    // has the attribute, the selection reports Quad. Example: Quad, Quad gives
                    // only allQuads; Quad, Triangle clears all three.
                    bool allQuads = true;
                    bool allTris = true;
                    bool allPlanar = true;

                    foreach (IwPolyFace face in faceSelection)
                    {
                        if (face != null)
                        {
                            FaceSubDAttr attrib = face.FindAttribute(323) as FaceSubDAttr;

                            if (attrib != null)
                            {
                                // It is possible to have different face styles within
                                // the selection.  There should be some sort of message indicating that
                                // when faces are selected, the styles displayed to the user under faces
                                // and style are the ones selected by the user as a macro.
                                if (attrib.Style != FaceSubDStyle.Planar)
                                    allPlanar = false;
                                if (attrib.Style != FaceSubDStyle.Quad)
                                    allQuads = false;
                                if (attrib.Style != FaceSubDStyle.Triangle)
                                    allTris = false;

                            }
                            // Once all 3 are false, we know there's a mix
                            if (allPlanar == false && allQuads == false && allTris == false)
                            {
                                break;
                            }
                        }
                    }

                    // Setters are only ever called with true here. On a mixed selection none is
                    // called and the previous flag stays as it was.
                    if (allQuads)
                    {
                        SelectionIsQuad = true;
                    }
                    else if (allTris)
                    {
                        SelectionIsTriangle = true;
                    }
                    else if (allPlanar)
                    {
                        SelectionIsPlanar = true;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a subdivision object; m_subdivObject is used without a check. The flag is set
        /// right after the command is sent, without waiting for a selection refresh.
        /// </summary>
        public void SendStyleCommand(FaceSubDStyle style)
        {
            SetFacesStyleCmd command = new SetFacesStyleCmd(m_subdivObject.SubDExec);
            command.FaceStyle = style;
            command.Send();

            switch (style)
            {
                case FaceSubDStyle.Planar:
                    SelectionIsPlanar = true;
                    break;
                case FaceSubDStyle.Quad:
                    SelectionIsQuad = true;
                    break;
                case FaceSubDStyle.Triangle:
                    SelectionIsTriangle = true;
                    break;
                default:
                    // A style outside the three known values asserts and leaves the flags
                    // unchanged.
                    IwAssert.Fails();
                    break;
            }

            // Invalidate before repainting, so the views draw the new style.
            m_subdivObject.Invalidate(ValidationTypes.Local);
            Global.RepaintAllViews();
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Events

        /// <summary>
        /// PropertyChanged is an event invoked when a given
        /// value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
