/*
 * Runs the DETAIL command, which builds a circular detail from the drawing and places a moved or
 * scaled copy of it. The user picks a center and drags a radius; the circle is added to the
 * current space, the curves crossing it are trimmed against it, and the trim results plus copies
 * of the circle and of wholly enclosed curves are dragged with ClipJig. All new objects belong to
 * one outer transaction, which is committed only after the copy is placed.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ExportLayout;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace ClipDetail
{
    public class Commands
    {
        [CommandMethod("DETAIL", CommandFlags.Modal)]
        public void Detail()
        {
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database db = acDoc.Database;
            Editor ed = acDoc.Editor;

            PromptPointOptions ppo = new PromptPointOptions(LocalizedResource.CenterMessage);
            PromptPointResult centerResult = ed.GetPoint(ppo);
            if (centerResult.Status != PromptStatus.OK)
            {
                return;
            }

            using (Transaction t1 = db.TransactionManager.StartTransaction())
            {
                // GetPoint returns the center in UCS coordinates while the circle is built with a
                // Z normal, so TransformBy moves the unit circle into world coordinates on the
                // current UCS plane.
                using (Circle circle = new Circle(centerResult.Value, Vector3d.ZAxis, 1))
                {
                    circle.TransformBy(ed.CurrentUserCoordinateSystem);
                    CircleJig circleJig = new CircleJig(circle);
                    PromptResult jigResult = ed.Drag(circleJig);
                    if (jigResult.Status != PromptStatus.OK)
                    {
                        return;
                    }

                    BlockTableRecord btr = (BlockTableRecord)t1.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    btr.AppendEntity(circle);
                    t1.AddNewlyCreatedDBObject(circle, true);

                    // Only curves crossing the circle's bounding box are offered to the trimmer.
                    PromptSelectionResult selectResult = ed.SelectTrimmableCurves(circle.GeometricExtents);
                    if (selectResult.Status != PromptStatus.OK)
                    {
                        return;
                    }
                    ObjectId[] allIds = selectResult.Value.GetObjectIds();

                    ObjectIdCollection toRemove = new ObjectIdCollection();
                    toRemove.Add(circle.ObjectId);
                    ObjectIdCollection trimIds = new ObjectIdCollection();
                    // Trim results are added to the outer transaction, so a cancelled placement
                    // drops them together with the circle and the copies.
                    using (OpenCloseTransaction t2 = db.TransactionManager.StartOpenCloseTransaction())
                    {
                        foreach (ObjectId id in allIds)
                        {
                            using (Trimmer trimmer = new Trimmer())
                            {
                                Entity ent = (Entity)t2.GetObject(id, OpenMode.ForWrite);
                                trimmer.Trim(ent, circle);

                                // Pieces are kept only when the trimmer reports accurate results;
                                // each takes the source entity's properties and is added to the
                                // current space so its id can be reopened from the outer
                                // transaction below.
                                if (trimmer.HasAccurateResults)
                                {
                                    foreach (Entity newEnt in trimmer.TrimResultObjects)
                                    {
                                        newEnt.SetPropertiesFrom(ent);
                                        btr.AppendEntity(newEnt);
                                        t1.AddNewlyCreatedDBObject(newEnt, true);
                                        trimIds.Add(newEnt.ObjectId);
                                    }
                                }

                                // An entity lying wholly inside the circle is copied whole below,
                                // alongside the circle.
                                if (trimmer.EntityCompletelyInside)
                                {
                                    toRemove.Add(ent.ObjectId);
                                }
                            }
                        }
                        t2.Commit();
                    }

                    List<Entity> toDrag = new List<Entity>();
                    // toRemove always holds at least the circle, so the copy step always runs and
                    // the dragged set always contains a circle outline.
                    if (toRemove.Count > 0)
                    {
                        IdMapping idMap = new IdMapping();
                        // Deep cloning into the current space makes new entities; only primary
                        // clones are dragged, so objects cloned as owned parts of them are not
                        // added separately.
                        db.DeepCloneObjects(toRemove, db.CurrentSpaceId, idMap, false);
                        foreach (IdPair pair in idMap)
                        {
                            if (pair.IsCloned && pair.IsPrimary)
                            {
                                toDrag.Add((Entity)t1.GetObject(pair.Value, OpenMode.ForWrite));
                            }
                        }
                    }

                    foreach (ObjectId id in trimIds)
                    {
                        toDrag.Add((Entity)t1.GetObject(id, OpenMode.ForWrite));
                    }

                    ClipJig clipJig = new ClipJig(toDrag, circle.Center);
                    // The drag restarts for as long as it ends on the scale keyword, and the same
                    // jig keeps its point and scale between rounds.
                    do
                    {
                        jigResult = ed.Drag(clipJig);
                    } while (jigResult.Status == PromptStatus.Keyword);

                    // Returning without Commit rolls back the outer transaction, dropping the
                    // circle, the copies and the trim pieces.
                    if (jigResult.Status != PromptStatus.OK)
                    {
                        return;
                    }

                    // Transform is the one drawn last, so the entities land where the preview
                    // showed them.
                    foreach (Entity ent in toDrag)
                    {
                        ent.TransformBy(clipJig.Transform);
                    }

                    t1.Commit();
                }
            }
        }
    }
}
