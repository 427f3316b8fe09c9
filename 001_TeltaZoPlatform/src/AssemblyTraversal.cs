/*
 * Flattens an assembly tree into display objects by walking from the head instance down through
 * nested assemblies and instances, composing each instance's placement and scale with its parent's
 * transform. The first time a given brep is met it is tessellated into a VPGABrepObject through
 * the open context, given a colour, and recorded in brepMap. Any later occurrence of the same brep
 * becomes a VPGARefObject that points at that object and carries the current transform. Traverse
 * must run first, because it binds the output arrays that the Explode methods append to.
 */
using System.Collections.Generic;
using TeltaZo.IwGeometry;

namespace TeltaZo.Platform
{
    public class AssemblyTraversal
    {
        /// <summary>
        /// Attribute key under which a brep's colour is read and, if missing, stored.
        /// </summary>
        const int FaceColorAttributeKey = 100;

        IwAssemblyInstance pHead;
        DisplayParameters  pTess;
        IwTArray<VPGABrepObject> mEbos;
        IwTArray<VPGARefObject> mRefs;
        IwTArray<string> assemNames;
        IwTArray<string> instNames;
        public Dictionary<IwBrep, VPGABrepObject> brepMap;
        /// <summary>
        /// Counts every brep met, repeats included; it drives palette cycling and instance-name
        /// selection.
        /// </summary>
        int brepCount;

        /// <summary>
        /// Seven colours with components in 0..1, picked by brepCount % 7 for breps that have no
        /// colour attribute.
        /// </summary>
        IwVector3d[] colors =
        {
         new IwVector3d( 245.0/255.0, 222.0/255.0, 179.0/255.0 ),
         new IwVector3d( 0.75, 0.25, 0.25 ),
         new IwVector3d( 0.25, 0.75, 0.25 ),
         new IwVector3d( 0.25, 0.25, 0.75 ),
         new IwVector3d( 0.75, 0.75, 0.25 ),
         new IwVector3d( 0.75, 0.25, 0.75 ),
         new IwVector3d( 0.25, 0.75, 0.75 )
        };


        public AssemblyTraversal( IwAssemblyInstance head, DisplayParameters tess )
        {
            pHead = head;
            pTess = tess;
            assemNames = new IwTArray<string>();
            instNames = new IwTArray<string>();
            brepCount = 0;
            brepMap = new Dictionary<IwBrep, VPGABrepObject>();
        }


        public IwMatrix GetTransformFromPlacementAndScale( IwAxis2Placement placement, IwVector3d scale )
        {
            IwMatrix T = placement.GetIwMatrix();
            IwMatrix R = new IwMatrix( 4, 4 );
            IwMatrix S = IwMatrix.GetScaleMatrix( scale );

            // The product of the scale and placement matrices is written into R, which is the
            // composed local transform.
            S.Multiply( T, R );

            return R;
        }


        public void Traverse( ref IwTArray<VPGABrepObject> ebos, ref IwTArray<VPGARefObject> refs )
        {
            mEbos = ebos;
            mRefs = refs;
            // A default placement with unit scale serves as the root transform for the head
            // instance.
            ExplodeInstance( pHead, GetTransformFromPlacementAndScale( new IwAxis2Placement( false ), new IwVector3d( 1.0, 1.0, 1.0 ) ) );
        }


        public void ExplodeInstance( IwAssemblyInstance pInst, IwMatrix parentTransform )
        {
            IwAxis2Placement placement = pInst.GetPlacement();
            IwAssembly pAssem = pInst.GetAssembly();
            IwVector3d instScale = pInst.GetScale();

            string instName = pInst.GetName();
            // instNames gains one entry per visited instance and is never trimmed, so GetLast
            // always returns the most recent one.
            if( instName != null && instName.Length > 0 )
            {
                instNames.Add( instName );
            }
            else
            {
                instNames.Add( "Unknown Name" );
            }

            string assemName = ( pAssem != null ) ? pAssem.GetName() : null;

            if( assemName != null && assemName.Length > 0 )
            {
                assemNames.Add( assemName );
            }
            else
            {
                assemNames.Add( "Unknown Assembly" );
            }

            IwMatrix tOut = GetTransformFromPlacementAndScale( placement, instScale );
            IwMatrix product = new IwMatrix( 4, 4 );

            // Composes this instance's local transform with the inherited one, and the result
            // becomes the parent for every component below.
            tOut.Multiply( parentTransform, product );

            // An instance with no assembly still records its names but adds no geometry.
            if( pAssem != null )
            {
                ExplodeAssembly( pAssem, pInst, product );
            }
        }


        public void ExplodeAssembly( IwAssembly pAssem, IwAssemblyInstance pInst, IwMatrix parentTransform )
        {
            IwTArray<IwTopology> top = new IwTArray<IwTopology>();

            pAssem.GetComponents( top );

            for( int i = 0; i < top.GetSize(); i++ )
            {
                IwTopology pObj = top[i];

                IwBrep pBrep = ( pObj as IwBrep );

                if( pBrep != (IwBrep)null )
                {
                    string name = "";

                    // A name is used only while instances outnumber breps counted so far. For
                    // example, with two names and brepCount 1 the last name is taken, but once
                    // brepCount reaches 2 the name stays empty.
                    if( ( instNames.GetSize() == 0 ) == false &&( instNames.GetSize() > brepCount))
                    {
                        name = instNames.GetLast();
                    }

                    VPGABrepObject ebo;

                    //  see if this brep already exists in the brepMap
                    brepMap.TryGetValue( pBrep, out ebo );

                    //  if this brep was found in the brepMap, use it to
                    //  create an instance of the brep using the current transform
                    if( ebo != (VPGABrepObject)null )
                    {
                        // A repeat brep is not tessellated again; the reference shares the
                        // existing object and differs only in placement.
                        VPGARefObject rfo = new VPGARefObject( Global.OpenContext.GraphicObjContainer, ebo );
                        ( (Power.Node)rfo ).Name = name;

                        IwAxis2Placement placementOut;
                        parentTransform.GetPlacementWithScale( out placementOut );
                        rfo.NodePlacement = placementOut;
                        IwExtent3d box = rfo.LocalBoundingBox;
                        // Parameters 0.5, 0.5, 0.5 give the centre of the local bounding box,
                        // which becomes the pivot.
                        IwVector3d center = box.Evaluate( 0.5, 0.5, 0.5 );

                        IwAxis2Placement pPlacement = new IwAxis2Placement( false );
                        pPlacement.Translate( center );
                        rfo.NodePivotPlacement = pPlacement;

                        mRefs.Add( rfo );
                    }
                    else
                    {
                        //  if we get here we never found the brep in the map, so we need
                        //  to create the brep and store it in the map

                        IwVector3dAttribute pVec = (IwVector3dAttribute)pBrep.FindAttribute( FaceColorAttributeKey );

                        byte red = 255;
                        byte green = 255;
                        byte blue = 255;

                        if( pVec != (IwVector3dAttribute)null )
                        {
                            IwVector3d color;
                            color = pVec.GetValue();
                            // The y component ends up in the FromRgb green slot and z in the blue
                            // slot, because the variables are passed as (red, blue, green).
                            // Truncation applies, so 0.75 becomes 191.
                            red = (byte)( color.x * 255.0 );
                            blue = (byte)( color.y * 255.0 );
                            green = (byte)( color.z * 255.0 );
                        }
                        else
                        {
                            // Storing the palette colour as an inheritable attribute lets a later
                            // lookup of this brep find it.
                            IwVector3dAttribute brepColor = new IwVector3dAttribute( FaceColorAttributeKey,
                                colors[brepCount % 7], IwAttributeBehaviorType.IW_AB_INHERITABLE );
                            pBrep.AddAttribute( brepColor );

                            red = (byte)( 255.0 * brepColor.GetValue().x );
                            blue = (byte)( 255.0 * brepColor.GetValue().y );
                            green = (byte)( 255.0 * brepColor.GetValue().z );
                        }

                        // The brep is tessellated here under the accumulated transform.
                        ebo = Global.OpenContext.AddBrep( pBrep, pTess, parentTransform, name );
                        ebo.ObjectColor = System.Windows.Media.Color.FromRgb( red, blue, green );

                        mEbos.Add( ebo );
                        // The key cannot already exist, because this branch runs only when
                        // TryGetValue found nothing.
                        brepMap.Add( pBrep, ebo );
                    }

                    // Runs for both new and repeated breps.
                    brepCount++;
                }
                else if( ( pObj as IwAssemblyInstance ) != (IwAssemblyInstance)null )
                {
                    // A nested instance multiplies its own transform onto the current one.
                    ExplodeInstance( (IwAssemblyInstance)pObj, parentTransform );
                }
                else if( ( pObj as IwAssembly ) != null )
                {
                    // A nested bare assembly reuses the current transform and the enclosing
                    // instance unchanged.
                    ExplodeAssembly( (IwAssembly)pObj, pInst, parentTransform );
                }
                else
                    IwAssert.Fails();
            }
        }
    }
}
