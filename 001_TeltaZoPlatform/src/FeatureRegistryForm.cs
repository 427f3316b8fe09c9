/*
 * Keeps the VPGASubDObject passed to its constructor and reaches the model view manager, command
 * mode manager and command stack through it. The click handlers and InitializeComponent have empty
 * bodies, and Dispose releases the components container only when disposing is true and it is
 * non-null.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.ComponentModel;

using TeltaZo.SubdivisionLibrary;

#endregion

namespace TeltaZo.Platform
{
	public class FeatureRegistryForm
	{
		#region Properties

		#region SubDObject

		private VPGASubDObject SubDObject
		{
			get;
			set;
		}

		#endregion

		#region SubdManager

		/// <summary>
		/// Read through SubDObject on every access, not cached, so it follows that object's current
		/// value; a null SubDObject makes this throw NullReferenceException.
		/// </summary>
		private SubDModelViewManager SubdManager
		{
			get
			{
				return ( SubDObject.SubDModelViewManager );
			}
		}

		#endregion

		#region CommandModeManager

		private CommandModeManager CommandModeManager
		{
			get
			{
				return ( SubDObject.CommandModeManager );
			}
		}

		#endregion

		#region Stack

		private CommandStack Stack
		{
			get
			{
				return ( SubDObject.SubDExec.CommandStack );
			}
		}

		#endregion

		#endregion

		#region Methods

		#region createButton_Click

		private void createButton_Click ( object sender , EventArgs e )
		{

		}

		#endregion

		#region editButton_Click

		private void editButton_Click ( object sender , EventArgs e )
		{

		}

		#endregion

		#region Dispose

		/// <summary>
		///	Method which is called to make sure that all disposable
		///	resources are properly disposed of when the object is
		///	destructed.
		/// </summary>
		/// <param name="disposing">Whether to dispose managed resources or not.</param>
		protected void Dispose ( Boolean disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose ( );
			}
		}

		#endregion

		#region InitializeComponent

		private void InitializeComponent ( )
		{

		}

		#endregion

		#endregion

		#region Members

		private IContainer components = null;

		#endregion

		#region Constructors

		public FeatureRegistryForm ( VPGASubDObject subdObj )
		{
			// InitializeComponent runs before SubDObject is assigned, so it must not use the
			// properties that read through SubDObject.
			InitializeComponent ( );

			SubDObject = subdObj;
		}

		#endregion
	}
}
