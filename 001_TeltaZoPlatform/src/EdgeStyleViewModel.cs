/*
 * Tracks the edge selection of a subdivision object for a bindable UI: whether the selected edges
 * are all creased or all smooth, plus fillet distances and a fillet flag. The constructor
 * subscribes to the executive's SelectionChanged event and refreshes once, so the properties match
 * the selection from the start and after each change. The two command methods send an edge-style
 * command, update the flags, invalidate the object and repaint all views. Changes are reported
 * through INotifyPropertyChanged, but some steps write backing fields directly and raise the
 * notifications afterwards.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;

using TeltaZo.IwGeometry;
using TeltaZo.Poly;
using TeltaZo.Power;
using TeltaZo.SubdivisionLibrary;

#endregion

namespace TeltaZo.Platform
{
	public class EdgeStyleViewModel : INotifyPropertyChanged
	{
		#region Members

		private bool m_selectionIsCrease = false;
        private bool m_selectionIsSmooth = false;
        private double? m_startFilletDistance = null;
        private double? m_endFilletDistance = null;
        private bool m_isFilletEnabled = false;
		/// <summary>
		/// Only one of these two can be non-null for a given object, and either can be null if the
		/// object is of neither type.
		/// </summary>
		private VPGASubDObject m_subdivObject = null;
		private VPGABrepObject m_brepObject = null;

		#endregion

		#region Properties

		public bool SelectionIsCrease
		{
			get { return m_selectionIsCrease; }
			set
			{
				this.m_selectionIsCrease = value;
				this.OnPropertyChanged("SelectionIsCrease");
			}
		}
        public bool SelectionIsSmooth
        {
            get { return m_selectionIsSmooth; }
            set
            {
                this.m_selectionIsSmooth = value;
                this.OnPropertyChanged("SelectionIsSmooth");
            }
        }
		public double? StartFilletDistance
		{
			get { return m_startFilletDistance; }
			set
			{
                this.m_startFilletDistance = value;
				this.OnPropertyChanged("StartFilletDistance");
			}
		}
		public double? EndFilletDistance
		{
			get { return m_endFilletDistance; }
			set
			{
				this.m_endFilletDistance = value;
				this.OnPropertyChanged("EndFilletDistance");
			}
        }
        public bool IsFilletEnabled
        {
            get { return m_isFilletEnabled; }
            set
            {
                m_isFilletEnabled = value;
                OnPropertyChanged("IsFilletEnabled");
            }
        }

		#endregion // Properties

		#region Constructor

        /// <summary>
        /// Refreshing right after subscribing means the properties already describe the current
        /// selection before any SelectionChanged event arrives.
        /// </summary>
        public EdgeStyleViewModel(AbstractGeomObject geomObject)
        {
            this.m_subdivObject = geomObject as VPGASubDObject;
            this.m_brepObject = geomObject as VPGABrepObject;
            geomObject.AbsExecutive.SelectionChanged += RefreshSelectionProperties;
            RefreshSelectionProperties();
        }

		#endregion

        private void RefreshSelectionProperties()
        {
            // Without a subdivision object nothing is updated, and every property keeps its
            // default false or null value.
            if (this.m_subdivObject != null)
            {
                PolyEdgeSelection edgeSelection = this.m_subdivObject.SubDExec.CurrentSelection as PolyEdgeSelection;
                if (edgeSelection == null)
                {
                    this.SelectionIsSmooth = false;
                    this.SelectionIsCrease = false;
                    this.StartFilletDistance = null;
                    this.EndFilletDistance = null;
                    this.IsFilletEnabled = false;
                    return;
                }
                IwTArray<IwPolyEdge> selectedEdges = edgeSelection.GetSelectedEdges(false);
                // An empty edge selection returns early, so every property keeps the value from
                // the previous refresh.
                if (selectedEdges.Size == 0)
                {
                    return;
                }

                // Both flags start true, and each edge can only clear one of them. For edges
                // [crease, smooth], SelectionIsSmooth is cleared by the first and
                // SelectionIsCrease by the second, so a mixed selection shows both as false.
                this.SelectionIsCrease = true;
                this.SelectionIsSmooth = true;
                // The field is set directly, so no change event is raised here; the forced
                // notifications after the loop report it.
                this.m_isFilletEnabled = true;
                // set first selectedEdge distances
                this.UpdateUIFilletDistances(selectedEdges[0], false);
                double unused;
                foreach (IwPolyEdge edge in selectedEdges)
                {
                    unused = 0.0;
                    if (edge.IsSubDCrease(ref unused))
                    {
                        this.SelectionIsSmooth = false;
                    }
                    else
                    {
                        this.SelectionIsCrease = false;
                    }
                    this.UpdateUIFilletDistances(edge);
                }
                // Force refresh
                OnPropertyChanged("StartFilletDistance");
                OnPropertyChanged("EndFilletDistance");
                OnPropertyChanged("IsFilletEnabled");
            }
        }
        #region Commands

        /// <summary>
        /// Uses m_subdivObject.SubDExec, so this needs a VPGASubDObject to have been passed to the
        /// constructor.
        /// </summary>
        public void SendSetCreaseCommand()
        {
            SetEdgeAttributeCmd command = new SetEdgeAttributeCmd(this.m_subdivObject.SubDExec);
            command.EdgeAttribute.Style = EdgeSubDStyle.eCrease;
            if (m_isFilletEnabled)
            {
                IwAssert.Fails();
            }

            command.Send();
            this.SelectionIsCrease = true;
            this.SelectionIsSmooth = false;
			// The object is invalidated before the repaint, so the views redraw after it has been
			// marked for recomputation.
			this.m_subdivObject.Invalidate(ValidationTypes.VT_ALL_Functions);
            Global.RepaintAllViews();
        }
        public void SendSetSmoothCommand()
        {
            SetEdgeAttributeCmd command = new SetEdgeAttributeCmd(this.m_subdivObject.SubDExec);
            command.EdgeAttribute.Style = EdgeSubDStyle.eSmooth;

            command.Send();
            this.SelectionIsSmooth = true;
            this.SelectionIsCrease = false;
			this.m_subdivObject.Invalidate(ValidationTypes.VT_ALL_Functions);
            Global.RepaintAllViews();
        }

        #endregion // Commands

        #region Private helpers

        /// <summary>
        /// When the edge has no subdivision attribute, the fillet fields are cleared without
        /// raising change events.
        /// </summary>
        private void UpdateUIFilletDistances(IwPolyEdge edge, bool nullIfDifferent = true)
        {
            EdgeSubDAttr attr = edge.GetSubDAttribute();
            if (attr == null)
            {
                this.m_startFilletDistance = null;
                this.m_endFilletDistance = null;
                this.m_isFilletEnabled = false;
                return;
            }
            IwAssert.Fails();
        }
        /// <summary>
        /// Keeps the shared value only when both sides have one and they are equal. For example,
        /// 2.0 and 2.0 stays 2.0, while 2.0 and 3.0, or null and 2.0, becomes null.
        /// </summary>
        private void NullifyIfDifferent<T>(ref T? current, T? newValue) where T : struct
        {
            // don't null if current bevel is equal to attr's bevel
            if (newValue.HasValue && current.HasValue && EqualityComparer<T>.Default.Equals(current.Value, newValue.Value))
                current = newValue.Value;
            else
                current = null;
        }
 
        #endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The string must match a property name exactly, or bound UI elements will not update.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this,
					new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // INotifyPropertyChanged Members
	}
}
