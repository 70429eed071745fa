// Stand-in for Autodesk Revit's API (RevitAPI.dll): Document, transactions (with a real undo log), the
// application objects, and Autodesk.Revit.Creation.Document (new elbow fittings).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        readonly List<Element> order = new List<Element>();
        readonly Dictionary<ElementId, Element> byId = new Dictionary<ElementId, Element>();
        long nextId = 1000;
        Creation.Document create;
        Units units;
        string title;
        View activeView;
        internal UI.Selection.Selection selection;
        internal readonly List<ElementType> postedPlacements = new List<ElementType>();

        public Document() : this(null, null) { }

        /// <summary>Stand-in: an empty document, listed in <paramref name="application"/>'s Documents.</summary>
        public Document(Application application, string pathName = null, bool isFamilyDocument = false)
        {
            Application = application; PathName = pathName ?? ""; IsFamilyDocument = isFamilyDocument;
            if (isFamilyDocument) FamilyManager = new FamilyManager();
            application?.Documents.Insert(this);
        }

        public Application Application { get; }
        public string PathName { get; internal set; }
        public string Title
        {
            get
            {
                if (title != null) return title;
                if (PathName == "") return IsFamilyDocument ? "Family1" : "Project1";
                string n = PathName.Substring(Math.Max(PathName.LastIndexOf('/'), PathName.LastIndexOf('\\')) + 1);
                int dot = n.LastIndexOf('.');
                return dot > 0 ? n.Substring(0, dot) : n;
            }
            set => title = value;
        }
        public bool IsFamilyDocument { get; }
        public bool IsLinked { get; internal set; }
        public bool IsModifiable => openTransaction != null;
        public DisplayUnit DisplayUnitSystem { get; set; } = DisplayUnit.METRIC;
        public FamilyManager FamilyManager { get; }
        public Creation.Document Create => create ?? (create = new Creation.Document(this));
        public View ActiveView { get => activeView ?? (activeView = AllElements.OfType<View>().FirstOrDefault() ?? new View { Name = "3D View" }); set => activeView = value; }

        public Units GetUnits() => units ?? (units = new Units(DisplayUnitSystem));

        internal IEnumerable<Element> AllElements => order;

        /// <summary>Stand-in: adds an element (keeping its Id when free, else giving it a new one).</summary>
        public T Add<T>(T element) where T : Element
        {
            if (element.Id == ElementId.InvalidElementId || byId.ContainsKey(element.Id)) element.Id = new ElementId(nextId);
            nextId = Math.Max(nextId, element.Id.Value + 1);
            element.Document = this;
            order.Add(element); byId[element.Id] = element;
            Log(() => Remove(element));
            return element;
        }

        void Remove(Element e) { order.Remove(e); byId.Remove(e.Id); }

        public Element GetElement(ElementId id) => id != null && byId.TryGetValue(id, out var e) ? e : null;

        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        /// <summary>Deletes the elements (and the types' instances, a family's types), disconnecting their connectors.</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var gone = new List<Element>();
            void Take(Element e)
            {
                if (e == null || gone.Contains(e)) return;
                gone.Add(e);
                if (e is Family f) foreach (var s in order.OfType<FamilySymbol>().Where(s => s.FamilyId == f.Id).ToList()) Take(s);
                if (e is ElementType t) foreach (var i in order.Where(i => i.GetTypeId() == t.Id).ToList()) Take(i);
            }
            foreach (var id in elementIds) Take(GetElement(id));
            if (gone.Count == 0) throw new ArgumentException("The element does not exist in the document.");
            foreach (var e in gone)
            {
                foreach (var c in e.OwnConnectors()) foreach (var o in c.joined.ToList()) c.DisconnectFrom(o);
                int index = order.IndexOf(e);
                Remove(e);
                Log(() => { order.Insert(Math.Min(index, order.Count), e); byId[e.Id] = e; });
            }
            return gone.Select(e => e.Id).ToList();
        }

        /// <summary>
        /// Empty here, so nothing is recomputed. Revit's Regenerate updates geometry and values
        /// that depend on earlier changes.
        /// </summary>
        public void Regenerate() { }

        public bool Close(bool saveModified)
        {
            if (saveModified && PathName != "" && !IsLinked) Save();
            Application?.Documents.Erase(this);
            return true;
        }

        public void Save()
        {
            if (PathName == "") throw new InvalidOperationException("The document has not yet been saved to a file.");
            ModelFile.Write(this, PathName);
        }

        public void SaveAs(string filepath)
        {
            ModelFile.Write(this, filepath);
            PathName = filepath;
        }

        // Undo log: every change made while a transaction scope is open records how to undo it.
        internal Transaction openTransaction;
        readonly List<Action> undo = new List<Action>();
        int scopes;
        bool undoing;

        /// <summary>
        /// Outside any scope, changes still apply but are not logged, so nothing can undo them.
        /// Revit instead throws a ModificationOutsideTransactionException.
        /// </summary>
        internal void Log(Action a) { if (scopes > 0 && !undoing) undo.Add(a); }
        internal int BeginScope() { scopes++; return undo.Count; }

        internal void EndScope(int mark, bool rollBack)
        {
            if (rollBack && mark < undo.Count)
            {
                undoing = true;
                try { for (int i = undo.Count - 1; i >= mark; i--) undo[i](); }
                finally { undoing = false; }
                undo.RemoveRange(mark, undo.Count - mark);
            }
            if (--scopes <= 0) { scopes = 0; undo.Clear(); }
        }

        public override string ToString() => Title;
    }

    public enum TransactionStatus { Uninitialized = 0, Started = 1, RolledBack = 2, Committed = 3, Pending = 4, Error = 5, Proceed = 6 }

    /// <summary>Shared by Transaction, SubTransaction, TransactionGroup: RollBack undoes every change since Start.</summary>
    public abstract partial class TransactionBase : IDisposable
    {
        protected readonly Document doc;
        int mark;
        protected TransactionStatus status = TransactionStatus.Uninitialized;
        protected TransactionBase(Document document) { doc = document; }

        public TransactionStatus GetStatus() => status;

        protected TransactionStatus Begin()
        {
            if (status == TransactionStatus.Started) throw new InvalidOperationException("It has already been started.");
            mark = doc.BeginScope();
            return status = TransactionStatus.Started;
        }

        protected TransactionStatus End(bool rollBack)
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("It has not been started.");
            doc.EndScope(mark, rollBack);
            Ended();
            return status = rollBack ? TransactionStatus.RolledBack : TransactionStatus.Committed;
        }

        protected virtual void Ended() { }
        public virtual TransactionStatus RollBack() => End(true);

        public void Dispose()
        {
            if (status == TransactionStatus.Started) RollBack();
        }
    }

    public partial class Transaction : TransactionBase
    {
        string name;
        FailureHandlingOptions options = new FailureHandlingOptions();
        public Transaction(Document document) : base(document) { }
        public Transaction(Document document, string name) : base(document) { this.name = name; }

        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => this.options = options;

        public TransactionStatus Start() => Start(name);
        /// <summary>
        /// Accepts a null or empty name here. Revit throws when a transaction is started without a
        /// name.
        /// </summary>
        public TransactionStatus Start(string transactionName)
        {
            if (doc.openTransaction != null && status != TransactionStatus.Started)
                throw new InvalidOperationException("Starting a new transaction is not permitted. It could be because another transaction already started and has not been completed yet.");
            name = transactionName;
            Begin();
            doc.openTransaction = this;
            return status;
        }

        public TransactionStatus Commit()
        {
            var pre = options.GetFailuresPreprocessor();
            if (status == TransactionStatus.Started && pre != null &&
                pre.PreprocessFailures(new FailuresAccessor(doc, name)) == FailureProcessingResult.ProceedWithRollBack)
                return RollBack();
            return End(false);
        }

        protected override void Ended() { if (doc.openTransaction == this) doc.openTransaction = null; }
    }

    public partial class SubTransaction : TransactionBase
    {
        public SubTransaction(Document document) : base(document) { }
        public TransactionStatus Start() => doc.openTransaction == null ? throw new InvalidOperationException("A sub-transaction can only be started inside an open transaction.") : Begin();
        public TransactionStatus Commit() => End(false);
    }

    public partial class TransactionGroup : TransactionBase
    {
        string name;
        public TransactionGroup(Document document) : base(document) { }
        public TransactionGroup(Document document, string name) : base(document) { this.name = name; }
        public TransactionStatus Start() => Begin();
        public TransactionStatus Start(string transactionName) { name = transactionName; return Begin(); }
        public TransactionStatus Assimilate() => End(false);
    }

    public enum FailureProcessingResult { Continue = 0, ProceedWithRollBack = 1, ProceedWithCommit = 2, WaitForUserInput = 3 }
    public enum FailureSeverity { None = 0, Warning = 1, Error = 2, DocumentCorruption = 3 }

    public partial interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public partial class FailureHandlingOptions
    {
        IFailuresPreprocessor pre;
        public IFailuresPreprocessor GetFailuresPreprocessor() => pre;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { pre = preprocessor; return this; }
    }

    /// <summary>The stand-in raises no failures: the list of messages is always empty.</summary>
    public partial class FailuresAccessor
    {
        readonly Document doc;
        readonly string name;
        internal FailuresAccessor(Document doc, string name) { this.doc = doc; this.name = name; }
        public IList<FailureMessageAccessor> GetFailureMessages() => new List<FailureMessageAccessor>();
        public void DeleteWarning(FailureMessageAccessor failure) { }
    }

    public partial class FailureMessageAccessor
    {
        /// <summary>
        /// Fixed at Warning here. Revit returns the severity of each message.
        /// </summary>
        public FailureSeverity GetSeverity() => FailureSeverity.Warning;
    }

    public partial class DocumentSet : APIObject, IEnumerable
    {
        readonly List<Document> items = new List<Document>();
        public bool Contains(Document d) => items.Contains(d);
        public bool Insert(Document d) { if (items.Contains(d)) return false; items.Add(d); return true; }
        public int Erase(Document d) => items.Remove(d) ? 1 : 0;
        public IEnumerator GetEnumerator() => items.ToList().GetEnumerator();
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;

    public abstract partial class ItemFactoryBase { }

    public partial class Document : ItemFactoryBase
    {
        readonly DB.Document doc;
        internal Document(DB.Document doc) { this.doc = doc; }

        /// <summary>An elbow (type from the pipe type's routing preferences) joined to c1 and c2, which meet at one point.</summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            if (connector1 == null || connector2 == null || connector1.Owner == connector2.Owner)
                throw new ArgumentException("The connectors are not valid for an elbow.");
            if (connector1.Origin.DistanceTo(connector2.Origin) > 1e-3)
                throw new InvalidOperationException("The connectors do not meet; failed to insert elbow.");
            var pipe = connector1.Owner as MEPCurve ?? connector2.Owner as MEPCurve;
            var rpm = (doc.GetElement(pipe?.GetTypeId()) as MEPCurveType)?.RoutingPreferenceManager;
            var symbol = rpm != null && rpm.GetNumberOfRules(RoutingPreferenceRuleGroupType.Elbows) > 0
                ? doc.GetElement(rpm.GetRule(RoutingPreferenceRuleGroupType.Elbows, 0).MEPPartId) as FamilySymbol : null;
            if (symbol == null) throw new InvalidOperationException("No elbow is defined in the routing preferences; failed to insert elbow.");

            var fi = new FamilyInstance(symbol, connector1.Origin) { Category = Category.Get((long)BuiltInCategory.OST_PipeFitting) };
            fi.LevelId = pipe.LevelId;
            fi.MEPModel = new MechanicalFitting { PartType = PartType.Elbow };
            doc.Add(fi);
            double bend = Math.PI - connector1.CoordinateSystem.BasisZ.AngleTo(connector2.CoordinateSystem.BasisZ);
            if (connector1.IsConnectedTo(connector2)) connector1.DisconnectFrom(connector2);
            foreach (var c in new[] { connector1, connector2 })
            {
                var own = fi.MEPModel.ConnectorManager.AddConnector(c.Origin, -c.CoordinateSystem.BasisZ, Connector.Opposite(c.Direction),
                    c.Domain, c.Radius, c.MEPSystem ?? connector1.MEPSystem ?? connector2.MEPSystem);
                own.Angle = bend;
                own.ConnectTo(c);
            }
            return fi;
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    using Autodesk.Revit.DB;

    public enum LanguageType
    {
        Unknown = -1, English_USA = 0, German, Spanish, French, Italian, Dutch, Chinese_Simplified, Chinese_Traditional,
        Japanese, Korean, Russian, Czech, Polish, Hungarian, Brazilian_Portuguese, English_GB
    }

    public enum ProductType { Unknown = 0, Revit, MEP, Architecture, Structure, LT, PPC }

    public partial class Application
    {
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        public DocumentSet Documents { get; } = new DocumentSet();

        /// <summary>Reads a model file (see ModelFile) into a new Document; an .rfa file gives a family document.</summary>
        public Document OpenDocumentFile(string modelPath) => ModelFile.Read(this, modelPath);
    }

    public partial class ControlledApplication
    {
        public ControlledApplication() : this(new Application()) { }
        public ControlledApplication(Application application) { Application = application; }
        /// <summary>Stand-in: the application behind it (Revit hides it).</summary>
        public Application Application { get; }
        public ProductType Product { get; set; } = ProductType.Revit;
    }
}
