// Stand-in for the CAD host: the drawing calls of a jig; nothing is rendered.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public class WorldDraw
    {
        public WorldGeometry Geometry { get; } = new WorldGeometry();
    }

    public class WorldGeometry
    {
        public void PushModelTransform(Matrix3d matrix)
        {
        }

        public void Draw(Entity entity)
        {
        }

        public void PopModelTransform()
        {
        }
    }
}
