// Stand-in for the CAD host: the drawing database of its .NET API, with lines and circles only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForWrite
    }

    public enum DxfCode
    {
        Operator = -4,
        Start = 0,
        Int16 = 70
    }

    public readonly record struct TypedValue(int TypeCode, object Value);

    public readonly record struct ObjectId(DBObject Target);

    public class ObjectIdCollection : List<ObjectId>;

    public readonly record struct IdPair(ObjectId Value, bool IsCloned, bool IsPrimary);

    public class IdMapping : List<IdPair>;

    public abstract class DBObject : IDisposable
    {
        public ObjectId ObjectId { get; internal set; }

        /// <summary>
        /// Disposing does nothing here, while in AutoCAD it closes an object opened outside a
        /// transaction.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class Entity : DBObject
    {
        public abstract Extents3d GeometricExtents { get; }

        public abstract void TransformBy(Matrix3d transform);

        public void SetPropertiesFrom(Entity entity)
        {
            // The stand-in keeps no layer, colour or linetype, so there is nothing to copy.
        }

        internal Entity Clone() => (Entity)MemberwiseClone();

        // Adding zero turns a rounded -0 into 0.
        internal static string Text(params double[] values) => string.Join(",", values.Select(value => (Math.Round(value, 6) + 0.0).ToString(CultureInfo.InvariantCulture)));

        internal static string Text(Point3d p) => Text(p.X, p.Y, p.Z);
    }

    public class Line(Point3d start, Point3d end) : Entity
    {
        public Point3d StartPoint { get; private set; } = start;
        public Point3d EndPoint { get; private set; } = end;

        public override Extents3d GeometricExtents => new Extents3d(StartPoint, StartPoint).With(EndPoint);

        public override void TransformBy(Matrix3d transform)
        {
            StartPoint = StartPoint.TransformBy(transform);
            EndPoint = EndPoint.TransformBy(transform);
        }

        public override string ToString() => $"LINE {Text(StartPoint)} {Text(EndPoint)}";
    }

    /// <summary>A circle in the XY plane: the stand-in takes the normal but draws no other.</summary>
    public class Circle(Point3d center, Vector3d normal, double radius) : Entity
    {
        public Point3d Center { get; private set; } = center;
        public double Radius { get; set; } = radius;

        public override Extents3d GeometricExtents => new Extents3d(Center + new Vector3d(-Radius, -Radius, 0), Center + new Vector3d(Radius, Radius, 0));

        public override void TransformBy(Matrix3d transform)
        {
            Point3d rim = (Center + new Vector3d(Radius, 0, 0)).TransformBy(transform);
            Center = Center.TransformBy(transform);
            Radius = Center.GetVectorTo(rim).Length;
        }

        public override string ToString() => $"CIRCLE {Text(Center)} {Text(Radius)}";
    }

    public class BlockTableRecord : DBObject
    {
        internal List<Entity> Entities { get; } = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            entity.ObjectId = new ObjectId(entity);
            Entities.Add(entity);
            return entity.ObjectId;
        }
    }

    public class ViewTableRecord : DBObject
    {
        public Vector3d ViewDirection { get; set; }
        public Point3d Target { get; set; }
        public double ViewTwist { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Point2d CenterPoint { get; set; }

        internal ViewTableRecord Copy() => (ViewTableRecord)MemberwiseClone();
    }

    public class Database
    {
        public Database()
        {
            ModelSpace.ObjectId = new ObjectId(ModelSpace);
            TransactionManager = new TransactionManager(this);
        }

        internal BlockTableRecord ModelSpace { get; } = new BlockTableRecord();
        public ObjectId CurrentSpaceId => ModelSpace.ObjectId;
        public TransactionManager TransactionManager { get; }

        public void DeepCloneObjects(ObjectIdCollection ids, ObjectId owner, IdMapping mapping, bool deferTranslation)
        {
            foreach (ObjectId id in ids.Distinct())
            {
                Entity copy = ((Entity)id.Target).Clone();
                ((BlockTableRecord)owner.Target).AppendEntity(copy);
                TransactionManager.Top.AddNewlyCreatedDBObject(copy, true);
                // The pair carries only the clone's id, whereas AutoCAD's IdPair also holds the
                // source id as its Key.
                mapping.Add(new IdPair(copy.ObjectId, true, true));
            }
        }
    }

    public class TransactionManager(Database database)
    {
        internal Transaction Top { get; private set; }

        /// <summary>
        /// Top is just the last transaction started and is not restored when that one ends, unlike
        /// AutoCAD, which keeps a stack of nested transactions.
        /// </summary>
        public Transaction StartTransaction() => Top = new Transaction(database);

        public OpenCloseTransaction StartOpenCloseTransaction() => new OpenCloseTransaction(database);
    }

    /// <summary>Disposed without Commit, it takes the objects added through it out of the drawing.</summary>
    public class Transaction(Database database) : IDisposable
    {
        private readonly List<DBObject> added = new List<DBObject>();
        private bool committed;

        /// <summary>
        /// The mode is ignored and the object is handed back as it is, while AutoCAD opens it for
        /// that mode and checks the open.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Target;

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add)
            {
                added.Add(obj);
            }
        }

        public void Commit() => committed = true;

        public void Dispose()
        {
            if (!committed)
            {
                // Only objects added through this transaction are taken out; changes to existing
                // objects stay, whereas an AutoCAD abort rolls back every change made in the
                // transaction.
                database.ModelSpace.Entities.RemoveAll(added.Contains);
            }
        }
    }

    public class OpenCloseTransaction(Database database) : Transaction(database);
}
