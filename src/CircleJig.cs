/*
 * Lets the user drag a circle's radius out from its fixed center. Sampler reads a distance from
 * the center with a rubber-band cursor, and Update writes that radius onto the circle the jig was
 * built with, which the caller keeps and then adds to the drawing.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace ClipDetail
{
    internal class CircleJig : EntityJig
    {
        private Circle circle;
        private double radius;
        private Point3d basePoint;

        public CircleJig(Circle circle) : base(circle)
        {
            this.circle = circle;
            basePoint = circle.Center;
            radius = circle.Radius;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptDistanceOptions options = new JigPromptDistanceOptions($"\n{LocalizedResource.RadiusMessage}: ");
            options.BasePoint = basePoint;
            options.UseBasePoint = true;
            options.Cursor = CursorType.RubberBand;
            options.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.UseBasePointElevation;

            PromptDoubleResult result = prompts.AcquireDistance(options);
            // A zero distance or the radius already shown reports NoChange, so the circle is not
            // redrawn and its radius is never set to zero here.
            if (result.Value == 0 || result.Value == radius)
            {
                return SamplerStatus.NoChange;
            }

            radius = result.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            circle.Radius = radius;
            return true;
        }
    }
}
