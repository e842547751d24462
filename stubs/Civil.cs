// Stand-in for the CAD host's managed API and its civil extension: only the classes and members
// that the plug-in calls, over an in-memory object table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal enum OpenMode
    {
        ForRead,
        ForWrite,
        ForNotify,
    }

    internal readonly struct ObjectId
    {
        internal static readonly ObjectId Null = new ObjectId(IntPtr.Zero);

        internal ObjectId(IntPtr value)
        {
            Value = value;
        }

        internal IntPtr Value { get; }
    }

    internal class ObjectIdCollection : IEnumerable<ObjectId>
    {
        private readonly List<ObjectId> ids = new List<ObjectId>();

        internal void Add(ObjectId id)
        {
            ids.Add(id);
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class DBObject
    {
        internal ObjectId ObjectId { get; set; }

        internal bool IsWriteEnabled { get; private set; }

        internal void UpgradeOpen() => IsWriteEnabled = true;

        internal void DowngradeOpen() => IsWriteEnabled = false;
    }

    /// <summary>A drawing's objects, by id.</summary>
    internal class Database
    {
        private readonly Dictionary<IntPtr, DBObject> objects = new Dictionary<IntPtr, DBObject>();
        private long lastId;

        internal Database()
        {
            TransactionManager = new TransactionManager(this);
        }

        internal TransactionManager TransactionManager { get; }

        internal UnitsValue Insunits { get; set; }

        internal IEnumerable<DBObject> Objects => objects.Values;

        internal ObjectId Add(DBObject obj)
        {
            obj.ObjectId = new ObjectId(new IntPtr(++lastId));
            objects.Add(obj.ObjectId.Value, obj);
            return obj.ObjectId;
        }

        internal DBObject GetObject(ObjectId id)
        {
            if (!objects.TryGetValue(id.Value, out DBObject obj))
            {
                throw new ArgumentException("The object is not in the drawing.", nameof(id));
            }
            return obj;
        }
    }

    internal class TransactionManager
    {
        private readonly Database database;

        internal TransactionManager(Database database)
        {
            this.database = database;
        }

        internal Transaction StartTransaction()
        {
            return new Transaction(database);
        }
    }

    internal class Transaction : IDisposable
    {
        private readonly Database database;

        internal Transaction(Database database)
        {
            this.database = database;
        }

        internal DBObject GetObject(ObjectId id, OpenMode mode)
        {
            // The mode is ignored here, unlike AutoCAD, where an object opened ForRead throws when
            // modified until UpgradeOpen is called.
            return database.GetObject(id);
        }

        internal void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    internal static class HostApplicationServices
    {
        internal static Database WorkingDatabase { get; set; } = new Database();
    }

    /// <summary>A drawing's length unit; a new drawing has none set.</summary>
    internal enum UnitsValue
    {
        /// <summary>
        /// Numbered from 0 in this order, unlike AutoCAD, where Millimeters is 4, Centimeters 5 and
        /// Meters 6.
        /// </summary>
        Undefined,
        Millimeters,
        Centimeters,
        Meters,
    }
}

namespace Autodesk.Civil.DatabaseServices
{
    /// <summary>A named civil object.</summary>
    internal class Entity : DBObject
    {
        internal string Name { get; set; }
    }

    internal class Surface : Entity
    {
    }

    internal class Corridor : Entity
    {
    }

    internal class Assembly : Entity
    {
    }

    /// <summary>The alignment types, by number.</summary>
    internal enum AlignmentType { }

    internal class Alignment : Entity
    {
        internal AlignmentType AlignmentType { get; set; }
    }
}

namespace Autodesk.Civil.ApplicationServices
{
    internal static class CivilApplication
    {
        internal static CivilDocument ActiveDocument { get; set; } = new CivilDocument(HostApplicationServices.WorkingDatabase);
    }

    /// <summary>The civil side of a drawing: its surfaces, corridors and assemblies.</summary>
    internal class CivilDocument
    {
        private readonly Database database;
        private CivilStyles styles;

        internal CivilDocument(Database database)
        {
            this.database = database;
        }

        internal ObjectIdCollection CorridorCollection => IdsOf<Corridor>();

        internal ObjectIdCollection AssemblyCollection => IdsOf<Assembly>();

        internal CivilStyles Styles => styles ??= new CivilStyles(database);

        internal ObjectIdCollection GetSurfaceIds()
        {
            return IdsOf<Surface>();
        }

        private ObjectIdCollection IdsOf<T>() where T : DBObject
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (T obj in database.Objects.OfType<T>())
            {
                ids.Add(obj.ObjectId);
            }
            return ids;
        }
    }

    internal class CivilStyles
    {
        internal CivilStyles(Database database)
        {
            AlignmentStyles = new Autodesk.Civil.DatabaseServices.Styles.AlignmentStyleCollection(database);
        }

        internal Autodesk.Civil.DatabaseServices.Styles.AlignmentStyleCollection AlignmentStyles { get; }

        internal LabelStyles LabelStyles { get; } = new LabelStyles();
    }

    internal class LabelStyles
    {
        internal DefaultLabelStyle DefaultLabelStyle { get; } = new DefaultLabelStyle();
    }

    internal class DefaultLabelStyle
    {
        internal LabelDefaults Label { get; } = new LabelDefaults();
    }

    internal class LabelDefaults
    {
        internal Setting<bool> Visibility { get; } = new Setting<bool> { Value = true };
    }

    internal class Setting<T>
    {
        internal T Value { get; set; }
    }
}

namespace Autodesk.Civil.DatabaseServices.Styles
{
    /// <summary>The parts of an alignment's display, by number.</summary>
    internal enum AlignmentDisplayStyleType { }

    internal class DisplayStyle
    {
        internal bool Visible { get; set; }
    }

    internal class AlignmentStyle : Entity
    {
        private readonly Dictionary<(bool, AlignmentDisplayStyleType), DisplayStyle> display = new Dictionary<(bool, AlignmentDisplayStyleType), DisplayStyle>();

        internal bool EnableRadiusSnap { get; set; }

        internal DisplayStyle GetDisplayStyleModel(AlignmentDisplayStyleType type) => Display(false, type);

        internal DisplayStyle GetDisplayStylePlan(AlignmentDisplayStyleType type) => Display(true, type);

        private DisplayStyle Display(bool plan, AlignmentDisplayStyleType type)
        {
            if (!display.TryGetValue((plan, type), out DisplayStyle style))
            {
                display[(plan, type)] = style = new DisplayStyle();
            }
            return style;
        }
    }

    /// <summary>A drawing's alignment styles, by name; a missing name throws ArgumentException.</summary>
    internal class AlignmentStyleCollection
    {
        private readonly Database database;

        internal AlignmentStyleCollection(Database database)
        {
            this.database = database;
        }

        internal ObjectId this[string name] => database.Objects.OfType<AlignmentStyle>().FirstOrDefault(s => s.Name == name)?.ObjectId
            ?? throw new ArgumentException("No alignment style has this name.", nameof(name));

        internal ObjectId Add(string name) => database.Add(new AlignmentStyle { Name = name });
    }
}
