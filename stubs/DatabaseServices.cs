// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices (and the Drawable base of its
// GraphicsInterface): an in-memory drawing, only the members PlaceBlockGroupC3D calls. Changes take
// effect at once; a transaction only opens objects, so one left uncommitted is not rolled back.
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.Civil.DatabaseServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>
    /// Base of everything a drawing can show.
    /// </summary>
    public abstract class Drawable
    {
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public enum DuplicateRecordCloning
    {
        Ignore
    }

    /// <summary>
    /// Names one object of one drawing.
    /// </summary>
    public struct ObjectId
    {
        internal ObjectId(Database database, long handle)
        {
            this.Database = database;
            this.Handle = handle;
        }

        internal Database Database { get; }

        internal long Handle { get; }

        internal DBObject Resolve()
        {
            return this.Database.Objects[this.Handle];
        }
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
    }

    public class DBObjectCollection : Collection<DBObject>
    {
    }

    /// <summary>
    /// Handed to a clone; the stand-in keeps no map of the cloned ids.
    /// </summary>
    public class IdMapping
    {
    }

    public abstract class DBObject : Drawable, IDisposable
    {
        public ObjectId Id { get; internal set; }

        public void Dispose()
        {
        }
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";

        /// <summary>
        /// The stand-in shows no drawing, so there is nothing to highlight.
        /// </summary>
        public void Highlight()
        {
        }

        public void Unhighlight()
        {
        }
    }

    public class BlockReference : Entity
    {
        private readonly ObjectId blockTableRecord;

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            this.Position = position;
            this.blockTableRecord = blockTableRecord;
        }

        public Point3d Position { get; }

        public double Rotation { get; set; }

        public string Name => ((BlockTableRecord)this.blockTableRecord.Resolve()).Name;
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Records by name; as in AutoCAD, names ignore case.
    /// </summary>
    public abstract class SymbolTable : DBObject
    {
        private readonly Dictionary<string, ObjectId> records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string key] => this.records[key];

        public bool Has(string key)
        {
            return this.records.ContainsKey(key);
        }

        public ObjectId Add(SymbolTableRecord value)
        {
            this.records[value.Name] = this.Id.Database.Register(value);
            return value.Id;
        }
    }

    public class BlockTable : SymbolTable
    {
    }

    public class LayerTable : SymbolTable
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
    }

    /// <summary>
    /// A block definition, or model space: the entities it holds, in the order they were added.
    /// </summary>
    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<ObjectId> entities = new List<ObjectId>();

        /// <summary>
        /// The stand-in draws no previews: each is a blank bitmap.
        /// </summary>
        public Bitmap PreviewIcon => new Bitmap(32, 32);

        public ObjectId AppendEntity(Entity entity)
        {
            this.entities.Add(this.Id.Database.Register(entity));
            return entity.Id;
        }

        public IEnumerator GetEnumerator()
        {
            return this.entities.GetEnumerator();
        }
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return id.Resolve();
        }

        /// <summary>
        /// The object is in the drawing once it is appended; the stand-in keeps no undo record.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A drawing: a block table holding model space, a layer table holding layer "0", and what a
    /// drawing file of the stand-in adds to them.
    /// </summary>
    public class Database : IDisposable
    {
        internal readonly Dictionary<long, DBObject> Objects = new Dictionary<long, DBObject>();

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            this.BlockTableId = this.Register(new BlockTable());
            this.LayerTableId = this.Register(new LayerTable());
            ((BlockTable)this.BlockTableId.Resolve()).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            ((LayerTable)this.LayerTableId.Resolve()).Add(new LayerTableRecord { Name = "0" });
        }

        public ObjectId BlockTableId { get; }

        public ObjectId LayerTableId { get; }

        public TransactionManager TransactionManager { get; } = new TransactionManager();

        /// <summary>
        /// Reads a drawing file of the stand-in: plain text, one object a line, "BLOCK name",
        /// "POLYLINE x,y x,y ..." or "ALIGNMENT name startingStation x,y x,y ...".
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare shareOption, bool allowCPConversion, string password)
        {
            BlockTable blockTable = (BlockTable)this.BlockTableId.Resolve();
            BlockTableRecord modelSpace = (BlockTableRecord)blockTable[BlockTableRecord.ModelSpace].Resolve();
            foreach (string line in File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                switch (words[0])
                {
                    case "BLOCK":
                        blockTable.Add(new BlockTableRecord { Name = line.Substring(words[0].Length).Trim() });
                        break;
                    case "POLYLINE":
                        modelSpace.AppendEntity(new Polyline(ReadPoints(words.Skip(1), line)));
                        break;
                    case "ALIGNMENT":
                        modelSpace.AppendEntity(new Alignment(words[1], double.Parse(words[2], CultureInfo.InvariantCulture), ReadPoints(words.Skip(3), line)));
                        break;
                    default:
                        throw new InvalidDataException("Not a drawing line: " + line);
                }
            }
        }

        /// <summary>
        /// Adds each block definition that the owner's table lacks; one it has is left as it is.
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            SymbolTable owner = (SymbolTable)id.Resolve();
            foreach (ObjectId source in identifiers)
            {
                string name = ((SymbolTableRecord)source.Resolve()).Name;
                if (!owner.Has(name))
                {
                    owner.Add(new BlockTableRecord { Name = name });
                }
            }
        }

        public void Dispose()
        {
        }

        internal ObjectId Register(DBObject value)
        {
            value.Id = new ObjectId(this, this.Objects.Count + 1);
            this.Objects.Add(value.Id.Handle, value);
            return value.Id;
        }

        private static List<Point3d> ReadPoints(IEnumerable<string> words, string line)
        {
            List<Point3d> points = new List<Point3d>();
            foreach (string word in words)
            {
                if (!Point3d.TryParse(word, out Point3d point))
                {
                    throw new InvalidDataException("Not a point: " + word + " in " + line);
                }
                points.Add(point);
            }
            if (points.Count < 2)
            {
                throw new InvalidDataException("A curve needs two points: " + line);
            }
            return points;
        }
    }
}
