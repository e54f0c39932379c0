// Stand-in for the CAD host: its trimmer, for lines and whole circles only; it makes no arcs.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.ExportLayout
{
    public class Trimmer : IDisposable
    {
        private const double Tolerance = 1e-9;

        public List<Entity> TrimResultObjects { get; } = new List<Entity>();
        public bool HasAccurateResults { get; private set; }
        public bool EntityCompletelyInside { get; private set; }

        public void Trim(Entity entity, Circle boundary)
        {
            if (entity is Circle circle)
            {
                EntityCompletelyInside = boundary.Center.GetVectorTo(circle.Center).Length + circle.Radius <= boundary.Radius + Tolerance;
                HasAccurateResults = EntityCompletelyInside;
            }
            else if (entity is Line line)
            {
                HasAccurateResults = true;
                // Solves |start + t * along - center| = radius: the part between the two roots lies inside,
                // and a miss gives NaN roots, which add nothing.
                Vector3d along = line.StartPoint.GetVectorTo(line.EndPoint);
                Vector3d fromCenter = boundary.Center.GetVectorTo(line.StartPoint);
                double a = along.DotProduct(along);
                double b = along.DotProduct(fromCenter);
                double root = Math.Sqrt(b * b - a * (fromCenter.DotProduct(fromCenter) - boundary.Radius * boundary.Radius));
                double from = Math.Max(0, (-b - root) / a);
                double to = Math.Min(1, (-b + root) / a);
                if (from <= Tolerance && to >= 1 - Tolerance)
                {
                    EntityCompletelyInside = true;
                }
                else if (from < to)
                {
                    TrimResultObjects.Add(new Line(line.StartPoint + along * from, line.StartPoint + along * to));
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
