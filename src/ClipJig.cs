/*
 * Previews a set of entities moved from a base point to the cursor and scaled about that base
 * point, without changing the entities; the caller reads Transform after the drag and applies it
 * itself. Sampler tracks the cursor point and, when the scale keyword is chosen, asks for a new
 * factor; WorldDraw rebuilds Transform from the current point and scale and draws every entity
 * through it.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;

namespace ClipDetail
{
    internal class ClipJig : DrawJig
    {
        /// <summary>
        /// Set only in WorldDraw, so it holds the transform of the last frame drawn.
        /// </summary>
        public Matrix3d Transform { get; private set; }
        private double scale = 1;
        private List<Entity> entities;
        private Point3d basePoint;
        private Point3d dragPoint;
        private Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;

        public ClipJig(List<Entity> entities, Point3d basePoint)
        {
            this.entities = entities;
            this.basePoint = basePoint;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions options = new JigPromptPointOptions($"\n{LocalizedResource.InsertionMessage}: ");
            options.Keywords.Add(LocalizedResource.ScaleKeyword);
            options.AppendKeywordsToMessage = true;
            options.Keywords.Default = LocalizedResource.ScaleKeyword;
            options.BasePoint = basePoint;
            options.UseBasePoint = true;
            options.UserInputControls = UserInputControls.NullResponseAccepted | UserInputControls.Accept3dCoordinates | UserInputControls.UseBasePointElevation;

            PromptPointResult result = prompts.AcquirePoint(options);
            // Choosing the keyword asks for a scale in the middle of sampling and returns OK so
            // the preview redraws with the new factor.
            if (result.Status == PromptStatus.Keyword)
            {
                PromptForScale();
                return SamplerStatus.OK;
            }
            if (result.Value.IsEqualTo(dragPoint))
            {
                return SamplerStatus.NoChange;
            }

            dragPoint = result.Value;
            return SamplerStatus.OK;
        }

        protected override bool WorldDraw(WorldDraw draw)
        {
            // Scaling about basePoint comes first, then the move: with base (0,0,0), cursor
            // (10,0,0) and scale 2, the point (1,0,0) goes to (2,0,0) and then to (12,0,0).
            Transform = Matrix3d.Displacement(basePoint.GetVectorTo(dragPoint)) * Matrix3d.Scaling(scale, basePoint);

            WorldGeometry geom = draw.Geometry;
            if (geom != null)
            {
                geom.PushModelTransform(Transform);
                foreach (Entity entity in entities)
                {
                    geom.Draw(entity);
                }
                geom.PopModelTransform();
            }

            return true;
        }

        private void PromptForScale()
        {
            PromptDoubleOptions options = new PromptDoubleOptions($"\n{LocalizedResource.ScaleMessage}: ");
            options.DefaultValue = scale;
            options.UseDefaultValue = true;
            options.AllowNone = true;
            // Zero and negative factors are refused, and the current scale is offered as the
            // default; any status other than OK leaves scale unchanged.
            options.AllowZero = false;
            options.AllowNegative = false;
            PromptDoubleResult result = ed.GetDouble(options);

            if (result.Status == PromptStatus.OK)
            {
                scale = result.Value;
            }
        }
    }
}
