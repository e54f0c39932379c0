/*
 * Editor helpers used to gather the curves under a circle. Zoom fits the current view to a
 * world-space box, and SelectTrimmableCurves zooms to the box, runs a filtered crossing selection
 * over it, then restores the view that was current before. Extents3d is a struct, so both methods
 * change only their own copy of the box.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace ClipDetail
{
    internal static class EditorExtension
    {
        public static void Zoom(this Editor ed, Extents3d ext)
        {
            if (ed == null)
            {
                throw new ArgumentNullException("ed");
            }

            using (ViewTableRecord view = ed.GetCurrentView())
            {
                // Builds the world-to-eye matrix from the view's direction, target and twist, so
                // the box's width, height and center can be read in the view's own 2D coordinates.
                Matrix3d world2Eye = Matrix3d.WorldToPlane(view.ViewDirection) * Matrix3d.Displacement(Point3d.Origin - view.Target) * Matrix3d.Rotation(view.ViewTwist, view.ViewDirection, view.Target);
                ext.TransformBy(world2Eye);
                view.Width = ext.MaxPoint.X - ext.MinPoint.X;
                view.Height = ext.MaxPoint.Y - ext.MinPoint.Y;
                view.CenterPoint = new Point2d((ext.MaxPoint.X + ext.MinPoint.X) / 2, (ext.MaxPoint.Y + ext.MinPoint.Y) / 2);
                ed.SetCurrentView(view);
            }
        }

        public static PromptSelectionResult SelectTrimmableCurves(this Editor ed, Extents3d extents)
        {
            // Accepts the listed curve types outright, and POLYLINE entities only when their Int16
            // flag value fails both bit tests inside the NOT.
            SelectionFilter filter = new SelectionFilter(new TypedValue[] {
                new TypedValue((int)DxfCode.Operator, "<OR"),
                    new TypedValue((int)DxfCode.Start, "ARC,CIRCLE,ELLIPSE,LINE,LWPOLYLINE,RAY,XLINE"),
                    new TypedValue((int)DxfCode.Operator, "<AND"),
                        new TypedValue((int)DxfCode.Start, "POLYLINE"),
                        new TypedValue((int)DxfCode.Operator, "<NOT"),
                            new TypedValue((int)DxfCode.Operator, "<OR"),
                                new TypedValue((int)DxfCode.Operator, "&="),
                                    new TypedValue((int)DxfCode.Int16, 5),
                                new TypedValue((int)DxfCode.Operator, "&"),
                                    new TypedValue((int)DxfCode.Int16, 112),
                            new TypedValue((int)DxfCode.Operator, "OR>"),
                        new TypedValue((int)DxfCode.Operator, "NOT>"),
                    new TypedValue((int)DxfCode.Operator, "AND>"),
                new TypedValue((int)DxfCode.Operator, "OR>"),
            });

            PromptSelectionResult result;
            using (ViewTableRecord originalView = ed.GetCurrentView())
            {
                // Zooming first puts the whole box on screen for the crossing window;
                // SelectCrossingWindow takes UCS points, hence the inverse UCS transform before
                // selecting.
                ed.Zoom(extents);
                extents.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());
                result = ed.SelectCrossingWindow(extents.MinPoint, extents.MaxPoint, filter);
                ed.SetCurrentView(originalView);
            }

            return result;
        }
    }
}
