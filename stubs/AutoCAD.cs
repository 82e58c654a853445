// A stand-in for AutoCAD Civil 3D's .NET API, AutoCAD's part: only the members that the plug-in and the example
// host call. A drawing lives in memory: its objects are reached through ObjectIds, and a transaction hands them out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct Vector3d
    {
        private readonly double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double Length => Math.Sqrt(x * x + y * y + z * z);
    }

    public class Point3dCollection : List<Point3d> { }
}

namespace Autodesk.AutoCAD.Colors
{
    // Pipe2Pline.cs names this namespace in a using; nothing of it is called.
    internal class Color { }
}

namespace Autodesk.AutoCAD.Runtime
{
    public enum CommandFlags { Modal = 0 }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags,
            Type contextMenuExtensionType, string helpFileName, string helpTopic)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    public class RXClass
    {
        internal RXClass(string name) { Name = name; }
        public string Name { get; }
    }

    public static class RXObject
    {
        private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();

        public static RXClass GetClass(Type type)
        {
            RXClass rxClass;
            // Name here is the .NET type name, such as Polyline3d, whereas AutoCAD reports its own
            // class names, such as AcDb3dPolyline.
            if (!classes.TryGetValue(type, out rxClass)) classes[type] = rxClass = new RXClass(type.Name);
            return rxClass;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }
    public enum LineWeight { ByLayer = -1 }
    public enum Poly3dType { SimplePoly }
    public enum DxfCode { Text = 1, Real = 40 }

    public struct ObjectId
    {
        internal readonly DBObject Object;
        internal ObjectId(DBObject obj) { Object = obj; }

        public static readonly ObjectId Null = new ObjectId();
        public RXClass ObjectClass => Object == null ? null : RXObject.GetClass(Object.GetType());
        public static bool operator ==(ObjectId a, ObjectId b) => a.Object == b.Object;
        public static bool operator !=(ObjectId a, ObjectId b) => a.Object != b.Object;
        public override bool Equals(object obj) => obj is ObjectId && this == (ObjectId)obj;
        public override int GetHashCode() => Object == null ? 0 : Object.GetHashCode();
    }

    public class ObjectIdCollection : List<ObjectId> { }

    public abstract class DBObject { }

    public class Database
    {
        internal readonly List<Network> Networks = new List<Network>();
        public ObjectId BlockTableId { get; } = new ObjectId(new BlockTable());
        public ObjectId NamedObjectsDictionaryId { get; } = new ObjectId(new DBDictionary());
        public TransactionManager TransactionManager { get; } = new TransactionManager();
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    // Changes go into the drawing as they are made: Commit and Dispose have nothing left to do.
    public class Transaction : IDisposable
    {
        /// <summary>
        /// The open mode is ignored here, so an object opened ForRead can still be changed, whereas
        /// AutoCAD throws when such an object is modified; ObjectId.Null gives null here, where
        /// AutoCAD throws.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Object;
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => id.Object;
        /// <summary>
        /// Does nothing here; in AutoCAD this registers the new object with the transaction.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { }
        public void Commit() { }
        /// <summary>
        /// Disposing without Commit keeps every change here, whereas AutoCAD aborts an uncommitted
        /// transaction and undoes its changes.
        /// </summary>
        public void Dispose() { }
    }

    public class DBDictionary : DBObject
    {
        private readonly Dictionary<string, ObjectId> entries = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public bool Contains(string key) => entries.ContainsKey(key);
        public ObjectId GetAt(string key) => entries[key];
        public ObjectId SetAt(string key, DBObject value) => entries[key] = new ObjectId(value);
    }

    public class Xrecord : DBObject
    {
        public ResultBuffer Data { get; set; }
    }

    public class ResultBuffer
    {
        private readonly TypedValue[] values;
        public ResultBuffer(params TypedValue[] values) { this.values = values; }
        public TypedValue[] AsArray() => values;
    }

    public struct TypedValue
    {
        /// <summary>
        /// The type code is dropped here; AutoCAD's TypedValue keeps it as TypeCode.
        /// </summary>
        public TypedValue(int typeCode, object value) { Value = value; }
        public object Value { get; }
    }

    public class BlockTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase)
        {
            { BlockTableRecord.ModelSpace, new ObjectId(new BlockTableRecord()) }
        };
        public ObjectId this[string name] => records[name];
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        private readonly ObjectIdCollection entities = new ObjectIdCollection();

        public ObjectId AppendEntity(Entity entity)
        {
            ObjectId id = new ObjectId(entity);
            entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => entities.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Entity : DBObject
    {
        public LineWeight LineWeight { get; set; }
        /// <summary>
        /// Only the line weight is set here, whereas AutoCAD also takes layer, color, linetype and
        /// other defaults from the database.
        /// </summary>
        public void SetDatabaseDefaults() { LineWeight = LineWeight.ByLayer; }
    }

    public class Polyline3d : Entity
    {
        /// <summary>
        /// The type and closed arguments are ignored here; in AutoCAD the closed flag sets the
        /// polyline's Closed property.
        /// </summary>
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed) { Vertices.AddRange(vertices); }
        public Point3dCollection Vertices { get; } = new Point3dCollection();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static DialogResult ShowModalDialog(Form formToShow) => formToShow.ShowDialog();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; private set; }

        // Opens a drawing in the stand-in's text format (see README) and makes it the active one.
        public Document Open(string fileName)
        {
            MdiActiveDocument = new Document(fileName);
            HostApplicationServices.WorkingDatabase = MdiActiveDocument.Database;
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        internal Document(string fileName)
        {
            Database.Networks.AddRange(Network.Read(fileName));
            Editor = new Editor(Database);
        }

        public Database Database { get; } = new Database();
        public Editor Editor { get; }
    }
}
