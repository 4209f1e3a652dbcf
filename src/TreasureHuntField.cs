/*
 * Builds a treasure-hunt playing field in the simulator as one multi-shape entity. The constructor
 * picks a builder by FieldType. That builder sets the entity pose and replaces BoxShapes with a
 * fresh list of boxes: walls or flat border strips, a floor slab and, depending on the builder,
 * the obstacle boxes from FieldInfo.all_Boxs. It then marks the entity kinematic. After the
 * builder, the constructor tries to add a textured picture entity from FieldInfo.BackGroundPic
 * just above the floor. Box poses are in the entity's own frame centred on the field, with X
 * across Dimension.X and Z across Dimension.Y.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using Microsoft.Dss.Core.Attributes;
using Microsoft.Robotics.PhysicalModel;
using Microsoft.Robotics.Simulation;
using Microsoft.Robotics.Simulation.Engine;
using Microsoft.Robotics.Simulation.Physics;

using Microsoft.Xna.Framework;

using PhysicalModel = Microsoft.Robotics.PhysicalModel;
using Quaternion = Microsoft.Xna.Framework.Quaternion;
using Vector3 = Microsoft.Xna.Framework.Vector3;

using CS.Rescue.Map;

namespace CS.Rescue.Lib
{
    /// <summary>
    /// The whole field is a single entity whose geometry is the BoxShapes list. Each builder
    /// rebuilds that list from scratch, so only the last builder called on an instance determines
    /// the shapes.
    /// </summary>
    [DataContract]
    [Editor(typeof(GenericObjectEditor), typeof(UITypeEditor))]
    public class TreasureHuntField : MultiShapeEntity
    {
        public int level = 0;
        #region constructors

        /// <summary>
        /// Parameterless constructor for serialization purposes
        /// </summary>
        public TreasureHuntField()
        {

        }
        /// <summary>
        /// Maps an integer map point onto the field's X/Z plane. It measures the point from the
        /// centre of a 600 by 450 grid, reverses its direction and scales by 0.004. Y keeps the
        /// Vector3 default. Example: x=100, z=25 gives X=(300-100)*0.004=0.8 and
        /// Z=(225-25)*0.004=0.8.
        /// </summary>
        public PhysicalModel.Vector3 ConvertTo3DPosition(int x, int z)
        {
            PhysicalModel.Vector3 converted_position = new PhysicalModel.Vector3();

            // The halving happens in integer arithmetic before the float cast. 600/2 and 450/2
            // divide exactly, but an odd size such as 451 would truncate to 225.
            int dimen_X = 600;  //map dimension
            int dimen_Z = 450;
            // Subtracting x from the centre reverses the axis: larger map x gives smaller X, and
            // x=600 gives (300-600)*0.004=-1.2.
            converted_position.X = ((float)(dimen_X / 2) - x) * 0.004f;
            converted_position.Z = ((float)(dimen_Z / 2) - z) * 0.004f;

            return converted_position;
        }
        /// <summary>
        /// Hunter-Walls   本来创建场地
        /// </summary>
        private void CreateMixedField(FieldInfo fi, PhysicalModel.Vector3 position)
        {
            // The pose is set first; every box added below is positioned relative to this point.
            this.State.Pose.Position = position;

            // A new list discards any shapes an earlier builder left on this instance.
            this.BoxShapes = new List<BoxShape>();

            float field_floor_thick = 0.02f;
            float width = fi.Dimension.X;
            float height = fi.Dimension.Y;

            float wall_thick = 0.14f;
            // wall_height is the Y centre of each wall, 0.14/2+0.02/2=0.08. A 0.14-tall wall
            // therefore spans Y 0.01 to 0.15, starting halfway into the 0.02 floor slab.
            float wall_height = (wall_thick / 2.0f + field_floor_thick / 2.0f);

            // The floor scale covers the whole field. The 50 walls run a full side and the 25
            // walls half a side. Horizontal walls are thin in Z, longitudinal walls thin in X.
            PhysicalModel.Vector3 meshscale_Horizontal_wall = new PhysicalModel.Vector3(width, field_floor_thick, height);
            PhysicalModel.Vector3 meshscale_Horizontal50_wall = new PhysicalModel.Vector3(width, wall_thick, field_floor_thick);
            PhysicalModel.Vector3 meshscale_Horizontal25_wall = new PhysicalModel.Vector3(width / 2.0f, wall_thick, field_floor_thick);
            PhysicalModel.Vector3 meshscale_Longitudinal50_wall = new PhysicalModel.Vector3(field_floor_thick, wall_thick, height);
            PhysicalModel.Vector3 meshscale_Longitudinal25_wall = new PhysicalModel.Vector3(field_floor_thick, wall_thick, height / 2.0f);

            {
                BoxShape bs;

                //生成外墙
                //生成外墙
                //生成外墙
                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          50.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(width /2.0f -field_floor_thick/2.0f, wall_height, 0.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Longitudinal50_wall)
                          );
                // Outer wall at X = width/2 - 0.01, so its 0.02 thickness lies inside the field
                // edge. For width 2.4 the centre is 1.19 and it spans 1.18 to 1.20.
                BoxShapes.Add(bs);

                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          50.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(width /4.0f- field_floor_thick / 2.0f, wall_height,0.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Longitudinal25_wall)
                          );
                // Inner wall at a quarter of the width, half the depth long and centred on Z=0.
                // For height 1.8 it is 0.9 long and spans Z -0.45 to 0.45.
                BoxShapes.Add(bs);

                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          50.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(-width / 2.0f + field_floor_thick / 2.0f, wall_height, 0.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Longitudinal50_wall)
                          );
                // Mirror of the first outer wall on the negative X side, again kept inside the
                // edge.
                BoxShapes.Add(bs);

                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          50.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(-width / 4.0f+ field_floor_thick / 2.0f, wall_height, 0.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Longitudinal25_wall)
                          );
                // Mirror of the inner quarter-width wall on the negative X side.
                BoxShapes.Add(bs);


                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          50.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(0.0f, wall_height, height / 2.0f - field_floor_thick / 2.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Horizontal50_wall)
                          );
                // Outer wall along the positive Z edge, full width, kept 0.01 inside the edge.
                BoxShapes.Add(bs);

                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          50.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(0.0f,wall_height,height /4.0f-field_floor_thick / 2.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Horizontal25_wall)
                          );
                // Inner wall at a quarter of the depth, half the width long and centred on X=0.
                BoxShapes.Add(bs);


                //生成外墙
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                                                
                              new Pose(new PhysicalModel.Vector3(0.0f,  wall_height, -height / 2.0f + field_floor_thick / 2.0f)),
                              meshscale_Horizontal50_wall)
                          );
                // Mirror of the positive Z outer wall.
                BoxShapes.Add(bs);

                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          50.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(0.0f, wall_height,-height / 4.0f+ field_floor_thick / 2.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Horizontal25_wall)
                          );
                // Mirror of the quarter-depth inner wall; this is the eighth wall.
                BoxShapes.Add(bs);

                //////各类小墙
                foreach (BoxShape bshp in BoxShapes)
                {
                    // This loop runs before the floor and obstacle boxes are added, so only the
                    // eight walls get this dark green. Later shapes set their own colours.
                    bshp.State.DiffuseColor = new PhysicalModel.Vector4(0.1f, 0.2f, 0.1f, 1f);
                }


                

                //底板
                bs = new BoxShape(new BoxShapeProperties(
                                                /////////////mass:                massOfBox,
                          20000.0f,
                                                //pose:                   poseOfBox,
                              new Pose(new PhysicalModel.Vector3(0.0f, field_floor_thick / 2.0f, 0.0f)),
                                                //dimensions:             scaleOfBox,
                              meshscale_Horizontal_wall)
                          );
                // The floor slab is centred at Y 0.01, so its top is at 0.02. The obstacle boxes
                // below use that height as their base.
                bs.State.DiffuseColor = new PhysicalModel.Vector4(0.76f, 0.76f, 0.76f, 1f);

                BoxShapes.Add(bs);
                ///创建各种python的障碍墙

                foreach (BoxInfo box_info in fi.all_Boxs)
                {
                    // thickness is the box's vertical extent; width runs along X and height along
                    // Z.
                    PhysicalModel.Vector3 cur_scale = new PhysicalModel.Vector3(box_info.width, box_info.thickness,box_info.height);
                    // Raising the centre by half the thickness puts the box bottom on the floor
                    // top. Thickness 0.1 gives centre 0.07 and span 0.02 to 0.12. cx and cz are
                    // used as entity-frame coordinates as they come, without ConvertTo3DPosition.
                    PhysicalModel.Vector3 cur_pose = new PhysicalModel.Vector3(box_info.cx, field_floor_thick + box_info.thickness / 2.0f, box_info.cz);

                    bs = new BoxShape(new BoxShapeProperties(
                                //    /////////////mass:                massOfBox,
                                1.00f,
                                //    //pose:                   poseOfBox,
                                new Pose(cur_pose),
                                //    //dimensions:             scaleOfBox,
                                cur_scale));
                         
                    // Each obstacle takes its red, green and blue from the map entry; alpha is
                    // fixed at 1.
                    bs.State.DiffuseColor = new PhysicalModel.Vector4(box_info.red, box_info.green, box_info.blue, 1f);


                    BoxShapes.Add(bs);
                }
               
                // Set after all shapes are in place. A kinematic body is not moved by gravity or
                // contact forces, so the masses given above do not make the field fall or get
                // pushed.
                State.Flags = EntitySimulationModifiers.Kinematic;

            }
        }
        /// <summary>
        /// 生成实验环境的最后的那张图片
        /// </summary>
        /// <param name="BKPic"></param>
        private void CreateBackgroup(string BKPic, PhysicalModel.Vector3 dimemsion, PhysicalModel.Vector3 pos)
        {
            // A missing file silently skips the picture; the constructor carries on without it.
            if (!File.Exists(BKPic))
                return;
            {  //增加背景图片

                // shape of the BIG Pic
                BoxShapeProperties shapeProperties = new BoxShapeProperties(100, new Pose(new PhysicalModel.Vector3(0, 0, 0)),
                                              new PhysicalModel.Vector3(1, dimemsion.Y, 1.0f));
                BoxShape shape = new BoxShape(shapeProperties);

                //override diffuse color
                shape.State.DiffuseColor = new PhysicalModel.Vector4(0.9f, 0.9f, 0.9f, 1.0f);

                //create the entity, note we're using unscaled geometry, but a scaling mesh factor
                SingleShapeEntity BigPic = new SingleShapeEntity(new BoxShape(shapeProperties), pos);
                BigPic.Rotation = new Vector3(180, 180, 0);

                // The Guid suffix gives every call a distinct entity name, even when the same
                // picture is used twice.
                BigPic.State.Name = "BackgroupPic" + Guid.NewGuid();
                // The texture is the same path whose existence was checked at the top.
                BigPic.State.Assets.DefaultTexture = BKPic;
                // The shape keeps its 1 by 1 footprint while the mesh scale stretches the drawn
                // picture. With the constructor's values, the 0.0028-thick box centred at Y 0.0214
                // spans 0.02 to 0.0228, just on top of the 0.02 floor.
                BigPic.MeshScale = new PhysicalModel.Vector3(dimemsion.X, 1, dimemsion.Z);

                BigPic.State.Flags = EntitySimulationModifiers.Kinematic | (EntitySimulationModifiers)32;
                //insert into hosting simulation engine
                InsertEntity(BigPic);
            }
        }
       /// <summary>
        /// 生成一个有四面墙的，地板是浅绿色的场地
       /// </summary>
       /// <param name="fi"></param>
       /// <param name="position"></param>
        private void CreateVirtualField_Frame(FieldInfo fi, PhysicalModel.Vector3 position)
        {
            // Same setup as the other builders: pose first, then a fresh shape list replacing any
            // earlier one.
            this.State.Pose.Position = position;

            this.BoxShapes = new List<BoxShape>();

            float field_floor_thick = 0.02f;
            float width = fi.Dimension.X;
            float height = fi.Dimension.Y;

            float wall_thick = 0.14f;
            // Same 0.08 wall centre as in CreateMixedField: 0.14-tall walls spanning Y 0.01 to
            // 0.15.
            float wall_height = (wall_thick / 2.0f + field_floor_thick / 2.0f);

            // Only full-length wall scales are needed here, because this builder adds just the
            // four outer walls and no half-length inner ones.
            PhysicalModel.Vector3 meshscale_Horizontal_wall = new PhysicalModel.Vector3(width, field_floor_thick, height);
            PhysicalModel.Vector3 meshscale_Horizontal50_wall = new PhysicalModel.Vector3(width, wall_thick, field_floor_thick);
            PhysicalModel.Vector3 meshscale_Longitudinal50_wall = new PhysicalModel.Vector3(field_floor_thick, wall_thick, height);
            

            {
                BoxShape bs;
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(width /2.0f -field_floor_thick/2.0f, wall_height, 0.0f)),
                              meshscale_Longitudinal50_wall)
                          );
                // Each outer wall sits 0.01 inside its field edge, as in CreateMixedField, so the
                // walls enclose exactly width by height.
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(-width / 2.0f + field_floor_thick / 2.0f, wall_height, 0.0f)),
                              meshscale_Longitudinal50_wall)
                          );
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(0.0f, wall_height, height / 2.0f - field_floor_thick / 2.0f)),
                              meshscale_Horizontal50_wall)
                          );
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                                                
                              new Pose(new PhysicalModel.Vector3(0.0f,  wall_height, -height / 2.0f + field_floor_thick / 2.0f)),
                              meshscale_Horizontal50_wall)
                          );
                // Fourth and last wall; the colour loop below therefore tints exactly these four.
                BoxShapes.Add(bs);
                //////各类小墙
                foreach (BoxShape bshp in BoxShapes)
                {
                    // Runs before the floor is added, so only the four walls get the dark green.
                    bshp.State.DiffuseColor = new PhysicalModel.Vector4(0.1f, 0.2f, 0.1f, 1f);
                }

                

                //底板
                bs = new BoxShape(new BoxShapeProperties(
                          2000.0f,
                    new Pose(new PhysicalModel.Vector3(0.0f, field_floor_thick / 2.0f, 0.0f)),
                    meshscale_Horizontal_wall)
                          );
                // Floor of mass 2000 with top at Y 0.02, coloured a neutral grey rather than the
                // walls' green.
                bs.State.DiffuseColor = new PhysicalModel.Vector4(0.6f, 0.6f, 0.6f, 1f);
                BoxShapes.Add(bs);
                ///创建各种python的障碍墙

                foreach (BoxInfo box_info in fi.all_Boxs)
                {
                    // The scale adds 0.002 to the height, but the pose uses the raw thickness.
                    // Thickness 0.1 gives centre 0.07 and half-height 0.051, so the box spans
                    // 0.019 to 0.121 and dips 0.001 into the floor.
                    PhysicalModel.Vector3 cur_scale = new PhysicalModel.Vector3(box_info.width, box_info.thickness+0.002f, box_info.height);
                    PhysicalModel.Vector3 cur_pose = new PhysicalModel.Vector3(box_info.cx, field_floor_thick  + box_info.thickness / 2.0f, box_info.cz);

                    // Obstacles here weigh 10 rather than the 1 used in CreateMixedField.
                    bs = new BoxShape(new BoxShapeProperties(
                                //    /////////////mass:                massOfBox,
                                10.00f,
                                //    //pose:                   poseOfBox,
                                new Pose(cur_pose),
                                //    //dimensions:             scaleOfBox,
                                cur_scale));
                         
                    bs.State.DiffuseColor = new PhysicalModel.Vector4(box_info.red, box_info.green, box_info.blue, 1f);


                    BoxShapes.Add(bs);
                }
               
                // Kinematic, as in the other builders, so neither walls nor obstacles move under
                // simulated forces.
                State.Flags = EntitySimulationModifiers.Kinematic;

            }
        }


        /// <summary>
        /// 该函数创建含有无边界四面体
        /// </summary>
        /// <param name="fi"></param>
        private void CreateVirtualField_NoFrame(FieldInfo fi, PhysicalModel.Vector3 position,float WallThick=0.1f,bool bBlindArea=false)
        {
            this.State.Pose.Position = position;

            this.BoxShapes = new List<BoxShape>();

            float field_floor_thick = 0.02f;
            float width = fi.Dimension.X;
            float height = fi.Dimension.Y;

            float wall_thick = 0.14f;
            float wall_height = (wall_thick / 2.0f + field_floor_thick / 2.0f);

            // thick_size sets the width of the flat border strips, not their height, which is
            // fixed at 0.002.
            float thick_size = WallThick;

            // The floor is 0.6 larger in each direction, reaching 0.3 past every edge. For width
            // 2.0 it spans -1.3 to 1.3, covering strips that reach 1.1.
            PhysicalModel.Vector3 meshscale_Horizontal_wall = new PhysicalModel.Vector3(width+0.6f, field_floor_thick, height+0.6f);
            // Horizontal strips are width + 2*thick long so they also cover the corners beyond the
            // side strips. Width 2.0 and thick 0.1 give length 2.2, spanning -1.1 to 1.1.
            PhysicalModel.Vector3 meshscale_Horizontal50_wall = new PhysicalModel.Vector3(width + 2.0f*thick_size, 0.002f, thick_size);
            PhysicalModel.Vector3 meshscale_Longitudinal50_wall = new PhysicalModel.Vector3(thick_size, 0.002f, height);
            

            {
                BoxShape bs;

                // Centre at width/2 + thick/2 puts the strip's inner edge exactly on the field
                // edge. Y 0.02 with 0.002 height makes it span 0.019 to 0.021, straddling the
                // floor top.
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(width /2.0f + thick_size/2.0f, field_floor_thick, 0.0f)),
                              meshscale_Longitudinal50_wall)
                          );
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(-width / 2.0f - thick_size / 2.0f, field_floor_thick, 0.0f)),
                              meshscale_Longitudinal50_wall)
                          );
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(0.0f, field_floor_thick, height / 2.0f + thick_size / 2.0f)),
                              meshscale_Horizontal50_wall)
                          );
                // The strips along Z use the same outward offset, so the four strips form a closed
                // frame just outside the field.
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                                                
                              new Pose(new PhysicalModel.Vector3(0.0f,  field_floor_thick, -height / 2.0f - thick_size / 2.0f)),
                              meshscale_Horizontal50_wall)
                          );
                BoxShapes.Add(bs);
                //////各类小墙
                foreach (BoxShape bshp in BoxShapes)
                {
                    // Colours the four strips only; the floor is added after this loop.
                    bshp.State.DiffuseColor = new PhysicalModel.Vector4(1.2f, 1.2f, 0.0f, 1f);
                }

             
                

                //底板
                bs = new BoxShape(new BoxShapeProperties(
                          2000.0f,
                    new Pose(new PhysicalModel.Vector3(0.0f, field_floor_thick / 2.0f, 0.0f)),
                    meshscale_Horizontal_wall)
                          );
                // Floor top is at Y 0.02, the same height the strips straddle.
                bs.State.DiffuseColor = new PhysicalModel.Vector4(0.76f, 0.76f, 0.76f, 1f);
                BoxShapes.Add(bs);
                ///创建各种python的障碍墙
                State.Flags = EntitySimulationModifiers.Kinematic;

                // Only with bBlindArea (the NoBoundary case) are the map's obstacle boxes added.
                // YellowBoundary gets just the strips and the floor.
                if (bBlindArea)
                {
                    foreach (BoxInfo box_info in fi.all_Boxs)
                    {
                        // Same extra 0.002 in height as in CreateVirtualField_Frame, so each box
                        // dips 0.001 into the floor.
                        PhysicalModel.Vector3 cur_scale = new PhysicalModel.Vector3(box_info.width, box_info.thickness + 0.002f, box_info.height);
                        // Like the other builders, this one lifts the box by half its thickness,
                        // so the box rests on the floor.
                        PhysicalModel.Vector3 cur_pose = new PhysicalModel.Vector3(box_info.cx, field_floor_thick + box_info.thickness / 2.0f, box_info.cz);

                        bs = new BoxShape(new BoxShapeProperties(
                                    //    /////////////mass:                massOfBox,
                                    10.00f,
                                    //    //pose:                   poseOfBox,
                                    new Pose(cur_pose),
                                    //    //dimensions:             scaleOfBox,
                                    cur_scale));

                        // The red channel is fixed at 2 for every obstacle; only green and blue
                        // come from the map entry.
                        bs.State.DiffuseColor = new PhysicalModel.Vector4(2f, box_info.green, box_info.blue, 1f);

                        BoxShapes.Add(bs);
                    }
                }
            }
        }

        /// <summary>
        /// 该函数创建一个模拟的林地场地
        /// </summary>
        private void CreateVirtualField_Nature(FieldInfo fi, PhysicalModel.Vector3 position)
        {
            this.State.Pose.Position = position;

            this.BoxShapes = new List<BoxShape>();

            float field_floor_thick = 0.02f;
            float width = fi.Dimension.X;
            float height = fi.Dimension.Y;

            float wall_thick = 0.14f;
            float wall_height = (wall_thick / 2.0f + field_floor_thick / 2.0f);

            // Fixed strip width; there is no parameter to change it here.
            float thick_size = 0.1f;

            PhysicalModel.Vector3 meshscale_Horizontal_wall = new PhysicalModel.Vector3(width + 0.6f, field_floor_thick, height + 0.6f);
            PhysicalModel.Vector3 meshscale_Horizontal50_wall = new PhysicalModel.Vector3(width + 2.0f * thick_size, 0.002f, thick_size);
            PhysicalModel.Vector3 meshscale_Longitudinal50_wall = new PhysicalModel.Vector3(thick_size, 0.002f, height);


            {
                BoxShape bs;

                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(width / 2.0f + thick_size / 2.0f, field_floor_thick, 0.0f)),
                              meshscale_Longitudinal50_wall)
                          );
                // Strip geometry matches CreateVirtualField_NoFrame: the inner edge on the field
                // edge and Y span 0.019 to 0.021.
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(-width / 2.0f - thick_size / 2.0f, field_floor_thick, 0.0f)),
                              meshscale_Longitudinal50_wall)
                          );
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,
                              new Pose(new PhysicalModel.Vector3(0.0f, field_floor_thick, height / 2.0f + thick_size / 2.0f)),
                              meshscale_Horizontal50_wall)
                          );
                BoxShapes.Add(bs);
                bs = new BoxShape(new BoxShapeProperties(
                          50.0f,

                              new Pose(new PhysicalModel.Vector3(0.0f, field_floor_thick, -height / 2.0f - thick_size / 2.0f)),
                              meshscale_Horizontal50_wall)
                          );
                BoxShapes.Add(bs);
                //////各类小墙
                foreach (BoxShape bshp in BoxShapes)
                {
                    // Runs before the obstacles are added, so only the four strips get this
                    // colour.
                    bshp.State.DiffuseColor = new PhysicalModel.Vector4(1.2f, 1.2f, 0.0f, 1f);
                }

                


                ///创建各种python的障碍墙
                foreach (BoxInfo box_info in fi.all_Boxs)
                {
                    // Obstacles are sized and lifted as in CreateVirtualField_Frame, spanning from
                    // Y 0.019 up to 0.021 plus thickness.
                    PhysicalModel.Vector3 cur_scale = new PhysicalModel.Vector3(box_info.width, box_info.thickness + 0.002f, box_info.height);
                    PhysicalModel.Vector3 cur_pose = new PhysicalModel.Vector3(box_info.cx, field_floor_thick + box_info.thickness / 2.0f, box_info.cz);

                    bs = new BoxShape(new BoxShapeProperties(
                                //    /////////////mass:                massOfBox,
                                10.00f,
                                //    //pose:                   poseOfBox,
                                new Pose(cur_pose),
                                //    //dimensions:             scaleOfBox,
                                cur_scale));

                    // Unlike the blind-area boxes in CreateVirtualField_NoFrame, these keep all
                    // three colour channels from the map entry.
                    bs.State.DiffuseColor = new PhysicalModel.Vector4(box_info.red, box_info.green, box_info.blue, 1f);

                    BoxShapes.Add(bs);
                }
                // Kinematic is set after the obstacles are added, as in the other builders.
                State.Flags = EntitySimulationModifiers.Kinematic;
            }
        }
        #endregion

        #region constructors

        /// <summary>
        /// Creates the field of the given type from the map information
        /// </summary>
        public TreasureHuntField(FieldType type,FieldInfo fi,PhysicalModel.Vector3 position)
        {
            // Wall builds four solid walls plus obstacles. YellowBoundary builds 0.1-wide strips
            // with no obstacles. NoBoundary builds 0.01-wide strips with obstacles. An enum value
            // outside these three builds no shapes, but the background step below still runs.
            if (type == FieldType.Wall)
                CreateVirtualField_Frame(fi, position);
            else if (type == FieldType.YellowBoundary)
                CreateVirtualField_NoFrame(fi, position);
            else if (type == FieldType.NoBoundary)
                CreateVirtualField_NoFrame(fi, position,0.01f,true);

            {
                // Field depth Dimension.Y goes into Z, matching how the builders lay out width on
                // X and depth on Z. 0.0028 is the picture's thickness.
                PhysicalModel.Vector3 dimemsion = new PhysicalModel.Vector3(fi.Dimension.X, 0.0028f, fi.Dimension.Y);
                // The picture's centre height of 0.0214 puts its bottom at 0.0214-0.0014=0.02,
                // exactly on the floor top.
                PhysicalModel.Vector3 pos = new PhysicalModel.Vector3(0.0f, 0.0214f, 0.0f);
                CreateBackgroup(fi.BackGroundPic, dimemsion,pos);
            }
            
        }
         //四元数用于表示旋转
        private PhysicalModel.Quaternion GetQuaternion(int deg)
        {
            // Converts degrees to radians as PI*deg/180 and rotates about the Y axis. 90 gives
            // about 1.5708 rad, a quarter turn. The XNA quaternion is converted to the
            // PhysicalModel type the entity API uses.
            return TypeConversion.FromXNA(Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)(Math.PI * deg / 180.0f)));
        }


        #endregion

        #region Update

        /// <summary>
        /// Adds nothing per frame; all geometry is fixed at construction.
        /// </summary>
        public override void Update(FrameUpdate update)
        {
            base.Update(update);
        }

        #endregion

        #region object
        /// <summary>
        /// Chooses which builder the constructor runs.
        /// </summary>
        public enum FieldType
        {
            /// <summary>
            /// Solid 0.14-tall walls on all four edges, plus the map's obstacle boxes.
            /// </summary>
            Wall,
            /// <summary>
            /// Flat 0.1-wide strips outside the edges, with no obstacle boxes.
            /// </summary>
            YellowBoundary,
            /// <summary>
            /// Flat 0.01-wide strips outside the edges, plus obstacle boxes whose red channel is
            /// forced to 2.
            /// </summary>
            NoBoundary
        }
        #endregion
    }
}
