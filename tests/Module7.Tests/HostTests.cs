/*
 * Calls the module's private static routines through raw function pointers and checks prompts,
 * selection, undo and display counters, Civil 3D styles, script driving, module load and unload,
 * and string and XML item containers. F finds each routine by name through reflection, so a
 * renamed method fails at lookup and a changed signature is called wrongly. Reply swaps Console.In
 * for the given lines and captures Console.Out, and each prompting routine consumes those lines in
 * order. Tests that touch shared static state, such as the working database, the active Civil
 * document and the undo and display counters, set it before calling.
 */
using System;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Xunit;
using static Module7;
using ATL;
using std;
using i;
using Item = CSavXml.XmlItem;

public unsafe class HostTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

    /// <summary>
    /// Lookup by name alone throws an ambiguous-match error when the name is overloaded, so
    /// parameter types are passed to pick one. Each caller casts the pointer to a delegate*
    /// matching that signature.
    /// </summary>
    private static IntPtr F(string name, params Type[] types) =>
        (types.Length == 0 ? typeof(Module7).GetMethod(name, Private) : typeof(Module7).GetMethod(name, Private, types)).MethodHandle.GetFunctionPointer();

    /// <summary>
    /// Both console streams are replaced, and the returned writer collects everything the routines
    /// print.
    /// </summary>
    private static StringWriter Reply(string text)
    {
        Console.SetIn(new StringReader(text));
        var written = new StringWriter();
        Console.SetOut(written);
        return written;
    }

    /// <summary>
    /// Chars is read up to its first null.
    /// </summary>
    private static (int, string) R(int status, ReplyBuffer* reply) => (status, new string(reply->Chars));

    /// <summary>
    /// The wstring is built by assigning from offset 0 with count ulong.MaxValue, so the whole of
    /// text is taken.
    /// </summary>
    private static wstring S(string text)
    {
        fixed (char* c = text)
        {
            wstring s = default, source = new wstring { Ptr = c, Size = (ulong)text.Length };
            return *AssignSubstring(&s, &source, 0, ulong.MaxValue);
        }
    }

    /// <summary>
    /// Exactly Size characters are read, so no terminator is needed.
    /// </summary>
    private static string T(wstring* s) => new string(s->Ptr, 0, (int)s->Size);

    private static string T(Item* item) => T(&item->Name) + T(&item->Value);

    /// <summary>
    /// Value is the upper-cased name, so T of an item reads like aA.
    /// </summary>
    private static Item I(string name) => new Item { Name = S(name), Value = S(name.ToUpper()) };

    [Fact]
    public void PluginStartAndStop()
    {
        // Messages 2 to 13 each return 0 and leave the analytics session started by init running.
        // Unload ends it and sets the session to -1.
        Assert.True(acrxEntryPoint(AcRx.AppMsgCode.kInitAppMsg, null) == 0);
        for (int msg = 2; msg <= 13; msg++)
        {
            Assert.True(acrxEntryPoint((AcRx.AppMsgCode)msg, null) == 0 && DesktopAnalyticsSession > 0 && IsDesktopAnalyticsRunning());
        }
        Assert.True(acrxEntryPoint(AcRx.AppMsgCode.kUnloadAppMsg, null) == 0 && DesktopAnalyticsSession == -1 && !IsDesktopAnalyticsRunning());
    }

    [Fact]
    public void ModuleLoadAndUnload()
    {
        Assert.True(!NeedsInitialization() && IsManagedApp() && ((delegate*<bool>)F("__scrt_is_safe_for_managed_code"))());
        Assert.True(InitializedCounterA == 1 && InitializedFlag && ProgressD == Progress.Finished);
        string ran = "";
        // Exit callbacks run in reverse order of registration, hence 21.
        _atexit_m(() => ran += "1");
        _atexit_m(() => ran += "2");
        ((delegate*<void>)F("OnAppExit"))();
        Assert.Equal("21", ran);
        // Unloading the domain resets every counter and progress stage to zero and clears the
        // flag.
        DomainUnload(null, EventArgs.Empty);
        Assert.True(InitializedCounterA + InitializedCounterB + (int)ProgressA + (int)ProgressB + (int)ProgressC + (int)ProgressD == 0 && !InitializedFlag && !NeedsInitialization());

        Exception inner = new Exception(), nested = new Exception();
        // Passing parameter types picks the one- and two-argument overloads. Each throws with the
        // given message and inner exception, and the nested form keeps both exceptions.
        var one = Assert.Throws<ModuleLoadException>(() => ((delegate*<string, void>)F("ThrowModuleLoadException", typeof(string)))("m"));
        var two = Assert.Throws<ModuleLoadException>(() => ((delegate*<string, Exception, void>)F("ThrowModuleLoadException", typeof(string), typeof(Exception)))("m", inner));
        var both = Assert.Throws<ModuleLoadExceptionHandlerException>(() => ((delegate*<Exception, Exception, void>)F("ThrowNestedModuleLoadException"))(inner, nested));
        Assert.True(one.Message == "m" && two.Message == "m" && two.InnerException == inner && both.InnerException == inner && both.NestedException == nested);
    }

    [Fact]
    public void Input()
    {
        var keyword = (delegate*<char*, ReplyBuffer*, int>)F("GetKeywordInput");
        var text = (delegate*<int, char*, ReplyBuffer*, int>)F("GetStringInput");
        var raw = (delegate*<ReplyBuffer*, int>)F("GetRawInput");
        ReplyBuffer buf;
        // Keyword input keeps only the first word, Yes. Raw input then reports 5100 and Yes again,
        // and the next string read still gets the empty second line as 5000. Mode 1 keeps a spaced
        // line whole, mode 0 stops at the space, and end of input gives -5002.
        Reply("Yes please\n\nhello world\nhello world\n");
        fixed (char* p = "Go? ")
        {
            Assert.Equal((5100, "Yes"), R(keyword(p, &buf), &buf));
            Assert.Equal((5100, "Yes"), R(raw(&buf), &buf));
            Assert.Equal((5000, ""), R(text(1, p, &buf), &buf));
            Assert.Equal((5100, "hello world"), R(text(1, p, &buf), &buf));
            Assert.Equal((5100, "hello"), R(text(0, p, &buf), &buf));
            Assert.Equal(-5002, keyword(p, &buf));
        }

        char* keys = stackalloc char[] { 'A', '\0' };
        char* jig = stackalloc char[250];
        int option = 0;
        // Code 2001 returns 1, sets option to 1, clears the keyword string and writes a prompt
        // beginning Vehicle position.
        Assert.True(((delegate*<int, int*, char*, char*, int>)F("StartJigPrompt"))(2001, &option, keys, jig) == 1 && option == 1 && keys[0] == '\0' && new string(jig).StartsWith("Vehicle position"));

        // GetxDataItem(chain, n) returns the node n+2 links from the head, and null once that
        // passes the last: n = 3 would need node 5.
        resbuf* chain = stackalloc resbuf[5];
        for (int k = 0; k < 4; k++)
        {
            chain[k].Next = &chain[k + 1];
        }
        var item = (delegate*<resbuf*, int, resbuf*>)F("GetxDataItem");
        Assert.True(item(chain, 0) == &chain[2] && item(chain, 2) == &chain[4] && item(chain, 3) == null);
    }

    [Fact]
    public void FollowSelection()
    {
        var db = new Database();
        HostApplicationServices.WorkingDatabase = db;
        var line = db.Add(new DrawingPolyline { Vertices = new[] { new sPoint(), new sPoint { x = 10d }, new sPoint { x = 10d, y = 10d } } });
        var block = db.Add(new DrawingBlockReference { Name = "Van" });
        var sel = (delegate*<int, int, char*, int, int, int*, LinkedList*, sPoint*, PathHeader**, CADObjectIdentifier*, char*, int>)F("_impUserSelectObjectToFollow");
        int opt = 0;
        LinkedList pts = default;
        var pick = new sPoint { x = 5d };
        PathHeader* path = null;
        CADObjectIdentifier obj = default;
        char* nm = stackalloc char[64];
        // The first call rejects LINE, then returns on the block handle with option 2. The second
        // rejects zz and takes the polyline. The third, with 1 as second argument, takes the
        // block. Each rejection prints the Nothing usable message, two in all.
        var log = Reply($"LINE\n{block.Value:X}\nzz\n{line.Value:X}\n{block.Value:X}\n\n");
        fixed (char* o = "Path Line")
        {
            Assert.Equal((1, 2), (sel(0, 0, o, 2003, 2006, &opt, &pts, &pick, &path, &obj, nm), opt));
            Assert.Equal(1, sel(0, 0, o, 2003, 2006, &opt, &pts, &pick, &path, &obj, nm));
        }
        Assert.True(log.ToString().Split("Nothing usable was picked.").Length == 3 && log.ToString().Contains("[Path Line]: "));
        // The followed polyline puts its three vertices into pts, and pick.x becomes 0. Each
        // vertex takes its outgoing segment's angle, and the last reuses the previous one, giving
        // 0, pi/2, pi/2.
        Assert.Equal(((long)line.Value, 0d, 3), (obj.Id, pick.x, CountLListElements(&pts)));
        PathPoint* first = (PathPoint*)pts.First, second = (PathPoint*)first->Header.Next, third = (PathPoint*)second->Header.Next;
        Assert.Equal((10d, 10d, 0d, Math.PI / 2d, Math.PI / 2d), (second->Point.x, third->Point.y, first->Angle, second->Angle, third->Angle));

        Assert.Equal(1, sel(0, 1, null, 2003, 2006, &opt, &pts, &pick, &path, &obj, nm));
        Assert.Equal(((long)block.Value, "Van"), (obj.Id, new string(nm)));
        // The empty reply and then end of input both return -1.
        Assert.Equal((-1, -1), (sel(0, 1, null, 0, 0, &opt, &pts, &pick, &path, &obj, nm), sel(0, 1, null, 0, 0, &opt, &pts, &pick, &path, &obj, nm)));
    }

    [Fact]
    public void HostDisplayAndUndo()
    {
        OpenUndoGroups = 0;
        var start = (delegate*<int>)F("_impStartUndoBlock");
        // A start while a group is open returns 1 but opens no other, so OpenUndoGroups stays 1.
        // Two ends bring it back to 0.
        Assert.Equal((1, 1, 1), (start(), start(), OpenUndoGroups));
        EndUndoBlock();
        EndUndoBlock();
        Assert.True(OpenUndoGroups == 0);
        int updates = DisplayUpdates;
        // A flush adds one to DisplayUpdates, and dropping temp graphics resets TempGraphics to 0.
        Assert.Equal((1, updates + 1), (((delegate*<int>)F("_impFlushCADTempGraphics"))(), DisplayUpdates));
        TempGraphics = 3;
        Assert.Equal((1, 0), (((delegate*<int>)F("_impDropCADTempGraphics"))(), TempGraphics));
    }

    [Fact]
    public void CivilStyles()
    {
        var db = new Database();
        HostApplicationServices.WorkingDatabase = db;
        var doc = new CivilDocument(db);
        CivilApplication.ActiveDocument = doc;
        var basic = doc.Styles.AlignmentStyles.Add("Basic");
        var getCreate = (delegate*<CivilDocument, Transaction, char*, ObjectId>)F("GetCreateAlignmentStyleID");
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            fixed (char* b = "Basic", r = "Road")
            {
                // An existing name returns its id. A new name creates a style with radius snap on,
                // opened for read, that shows only display types 0 to 2 in model and plan.
                Assert.Equal(basic, getCreate(doc, tr, b));
                var road = getCreate(doc, tr, r);
                var style = (AlignmentStyle)tr.GetObject(road, OpenMode.ForRead);
                Assert.True(road.Equals(doc.Styles.AlignmentStyles["Road"]) && style.EnableRadiusSnap && !style.IsWriteEnabled);
                foreach (int type in new[] { 0, 1, 2, 3, 4, 5, 20 })
                {
                    Assert.True(style.GetDisplayStyleModel((AlignmentDisplayStyleType)type).Visible == type < 3 && style.GetDisplayStylePlan((AlignmentDisplayStyleType)type).Visible == type < 3);
                }
            }
        }

        var labels = (delegate*<bool, bool>)F("SetCivil3DLabelVisibility");
        var vis = doc.Styles.LabelStyles.DefaultLabelStyle.Label.Visibility;
        // The results fit a return of the previous visibility: true, then false, false, while the
        // value becomes false and then true. With no active document it returns false.
        Assert.Equal((true, false, false, false, true), (labels(false), vis.Value, labels(false), labels(true), vis.Value));
        CivilApplication.ActiveDocument = null;
        Assert.False(labels(true));

        var alignment = db.Add(new Alignment { AlignmentType = (AlignmentType)2 });
        AcDbObjectId id = new AcDbObjectId { Stub = (AcDbStub*)alignment.Value }, styleId = new AcDbObjectId { Stub = (AcDbStub*)basic.Value };
        var validate = (delegate*<AcDbObjectId*, int, bool>)F("ValidateAlignmentType");
        // -1 accepts any alignment, 2 matches this alignment's type, and 1 does not. A style id
        // fails because it is no alignment.
        Assert.True(validate(&id, -1) && validate(&id, 2) && !validate(&id, 1) && !validate(&styleId, 2));
    }

    [Fact]
    public void ScriptDrive()
    {
        // Lines starting with ';', leading spaces allowed, are skipped, leaving start 0,0,90 and
        // two targets.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "; drive\n  ; east\n0,0,90\n10,0\n10,10\n");
        var van = new ObjectMapEntry { Wheelbase = 6d };
        PathHeader* path = null;
        var run = (delegate*<int, PathHeader**, ObjectMapEntry*, int>)F("RunScript");
        var dwg = CurrentDrawingSettingsPtr();
        Reply(file + "\n");
        // Mode 0 runs the whole script, closes it, and tags the path 1104 with the given vehicle.
        Assert.True(run(0, &path, &van) == 1 && dwg->ScriptFile == null && path->Vehicle == &van && path->CommandID == 1104);
        PathPoint* p0 = (PathPoint*)path->Points.First, p1 = (PathPoint*)p0->Header.Next, p2 = (PathPoint*)p1->Header.Next;
        // Each target is the front, with the stored point one wheelbase (6) behind it. (10,0) from
        // (0,0) gives (4,0). For (10,10) from (4,0) the heading is atan2(10,6) ≈ 1.030 rad, giving
        // (10 − 6·0.514, 10 − 6·0.857) ≈ (6.91, 4.855).
        double h = Math.Atan2(10d, 6d);
        Assert.Equal((0d, 0d, 0d, 4d, 0d, 0d), (p0->Point.x, p0->Point.y, Math.Round(p0->Angle, 9), p1->Point.x, p1->Point.y, p1->Angle));
        Assert.Equal((10d - 6d * Math.Cos(h), 10d - 6d * Math.Sin(h), h, 0L), (p2->Point.x, p2->Point.y, p2->Angle, (long)p2->Header.Next));

        path = null;
        Reply(file + "\n");
        // Mode 1 steps. The run places the start point, each ContinueScript adds one point, and
        // the call after the last point closes the file.
        Assert.True(run(1, &path, &van) == 1 && CountLListElements(&path->Points) == 1);
        Assert.Equal((1, 1, 3), (ContinueScript(1, &path, &van), ContinueScript(1, &path, &van), CountLListElements(&path->Points)));
        Assert.True(dwg->ScriptFile != null && ContinueScript(1, &path, &van) == 1 && dwg->ScriptFile == null);

        // A missing file, and then an empty reply, both return -1.
        Reply(file + ".missing\n\n");
        Assert.Equal((-1, -1), (run(0, &path, &van), run(0, &path, &van)));
        // An unreadable number after a good start point returns -1, keeps the one point, and
        // closes the script.
        File.WriteAllText(file, "0,0,90\nten,0\n");
        path = null;
        Reply(file + "\n");
        Assert.True(run(0, &path, &van) == -1 && CountLListElements(&path->Points) == 1 && dwg->ScriptFile == null);
        File.Delete(file);
    }

    [Fact]
    public void XmlItemsAndStrings()
    {
        Item* items = ((delegate*<aey*, ulong, Item*>)F("AllocateItems"))(null, 2);
        Item a = I("a"), b = I("b"), c = I("c"), x = I("x");
        // Each of the five constructors copies the item into a Name buffer of its own and skips a
        // null target. DestroyItem releases the copy before the next round.
        foreach (string name in "ConstructItem ConstructItemIfPresent ConstructItemWithAllocator ConstructItemIfPresentWithAllocator CopyConstructItemIfPresent".Split())
        {
            var construct = (delegate*<void*, Item*, Item*, void>)F(name);
            construct(null, items, &a);
            construct(null, null, &a);
            Assert.True(T(items) == "aA" && items->Name.Ptr != a.Name.Ptr);
            ((delegate*<aey*, Item*, void>)F("DestroyItem"))(null, items);
        }
        var insert = (delegate*<ItemVector*, aen*, aeo, Item*, aen*>)F("InsertItem");
        ItemVector v = default;
        aen at;
        // Inserting at Last appends, and inserting at First+1 shifts b and c up. at points to the
        // inserted slot each time.
        insert(&v, &at, new aeo { Ptr = v.Last }, &a);
        insert(&v, &at, new aeo { Ptr = v.Last }, &b);
        insert(&v, &at, new aeo { Ptr = v.Last }, &c);
        insert(&v, &at, new aeo { Ptr = (Item*)v.First + 1 }, &x);
        Item* f = (Item*)v.First;
        Assert.True(at.Ptr == f + 1 && T(f) + T(f + 1) + T(f + 2) + T(f + 3) == "aAxXbBcC");
        ((delegate*<aen*, long, aen*>)F("AdvanceItemIterator"))(&at, 3);
        Assert.Equal("cC", T(((delegate*<aen*, Item*>)F("DereferenceItemIterator"))(((delegate*<aen*, aen*>)F("DecrementItemIterator"))(&at))));
        ((delegate*<Item*, Item*, void>)F("SwapItems"))(f, f + 3);
        Assert.Equal("cCaA", T(f) + T(f + 3));
        ((delegate*<ItemVector*, void>)F("ReleaseItems"))(&v);
        // ReleaseItems nulls the vector. DeleteItem with flag 0 returns its argument and leaves
        // Name.Ptr null.
        Assert.True(v.First == null && v.Last == null && ((delegate*<Item*, uint, void*>)F("DeleteItem"))(&b, 0u) == &b && b.Name.Ptr == null);

        var assign = (delegate*<wstring*, wstring*, wstring*>)F("AssignString");
        var move = (delegate*<wstring*, wstring*, wstring*>)F("MoveAssignString");
        wstring left = S("left"), right = S("right");
        // Moving transfers the buffer and nulls the source, and a self-move keeps the value. Copy
        // assignment gives right a buffer of its own, and self-assignment keeps the value.
        move(&left, &right);
        move(&left, &left);
        Assert.True(T(&left) == "right" && right.Ptr == null);
        assign(&right, &left);
        ((delegate*<wstring*, wstring*, wstring*>)F("CopyAssignString"))(&right, &right);
        assign(&left, &left);
        Assert.True(T(&left) == "right" && T(&right) == "right" && right.Ptr != left.Ptr);

        fixed (char* road = "Road", rail = "Rail")
        {
            var acs = new AcString { Data = road };
            ew same = new ew { Data = road }, other = new ew { Data = rail };
            var matches = (delegate*<ew*, AcString*, bool>)F("CStringMatches");
            // Road compares greater than Rail. CStringMatches is true for equal text and false for
            // other text.
            Assert.True(((delegate*<AcString*, ew*, int>)F("CompareWithCString"))(&acs, &other) > 0 && matches(&same, &acs) && !matches(&other, &acs));
        }

        var mode = (delegate*<aff*, int, int>)F("TranslateOpenMode");
        // Mode 1 maps to 2, 3 to 0 and 12 to 30.
        Assert.Equal((2, 0, 30), (mode(null, 1), mode(null, 3), mode(null, 12)));
        var notEnd = (delegate*<ushort*, ushort>)F("NotEndOfFile");
        var chars = (delegate*<char*, char*, bool>)F("CharsEqual");
        ushort eof = ((delegate*<ushort>)F("EndOfFile"))(), letter = 'A';
        char ch = 'A';
        // EndOfFile is 0xFFFF. NotEndOfFile returns 0 for it and the character otherwise, and
        // CharsEqual compares single characters.
        Assert.True(eof == 0xFFFF && notEnd(&eof) == 0 && notEnd(&letter) == 'A' && chars(&ch, (char*)&letter) && !chars(&ch, (char*)&eof));
    }
}
