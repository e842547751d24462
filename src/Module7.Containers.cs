/*
 * Low-level helpers that copy, allocate, construct and walk raw native memory, plus thin forwards
 * into database, editor and vehicle-drive calls. Pointer and object-id buffers are copied as
 * 8-byte slots through one bounds-checked memmove routine, which reports failure through errno and
 * the invalid-parameter handler. Two vector element kinds are served: waypoint attributes of 576
 * bytes and entries of 16 bytes. The allocate, deallocate and max-size helpers pass these element
 * sizes to Allocate and Deallocate, and the entry iterators step by the same 16 bytes. String
 * helpers count wide characters as 2 bytes each.
 */
using System.Runtime.InteropServices;

internal partial class Module7
{
  /// <summary>
  /// Both lengths are counts of 8-byte pointer slots and are scaled to bytes here. For example,
  /// nBufLen 10 and nCount 3 give a 80-byte capacity and a 24-byte copy. The status from
  /// MoveMemoryChecked is not returned, so a failed check is visible only through errno and the
  /// invalid-parameter handler.
  /// </summary>
  internal static unsafe void CopyUniqueStringBuffer(AcUniqueString** pDest, ulong nBufLen, AcUniqueString** pSource, ulong nCount, [MarshalAs(UnmanagedType.U1)] bool bSameBuffer)
  {
    // The count is unsigned, so this only catches zero. Returning early means null buffers are
    // accepted when nothing is copied.
    if (nCount <= 0UL)
      return;
    // Either branch ends in MoveMemoryChecked. Its memmove tolerates overlapping ranges, which a
    // shift inside one buffer needs.
    if (bSameBuffer)
      MoveMemoryChecked(pDest, nBufLen * 8UL, pSource, nCount * 8UL);
    else
      MoveMemoryChecked(pDest, nBufLen * 8UL, pSource, nCount * 8UL);
  }

  internal static unsafe AcUniqueString** ForwardUniqueString(AcUniqueString** _Arg) => _Arg;

  internal static unsafe void ClearPointerArray(PointerArray* self) => ClearArray(self, 0);

  /// <summary>
  /// Copies untyped pointer slots with the same 8-byte scaling and zero-count early return as
  /// CopyUniqueStringBuffer.
  /// </summary>
  internal static unsafe void CopyPointerBuffer(void** pDest, ulong nBufLen, void** pSource, ulong nCount, [MarshalAs(UnmanagedType.U1)] bool bSameBuffer)
  {
    if (nCount <= 0UL)
      return;
    if (bSameBuffer)
      MoveMemoryChecked(pDest, nBufLen * 8UL, pSource, nCount * 8UL);
    else
      MoveMemoryChecked(pDest, nBufLen * 8UL, pSource, nCount * 8UL);
  }

  internal static unsafe void SkipPointerBufferCopy([MarshalAs(UnmanagedType.U1)] bool bSameBuffer, void** pDest, ulong nBufLen, void** pSource, ulong nCount)
  {
  }

  /// <summary>
  /// Returns 0 on success or the error code it also stores in errno. The checks run in a fixed
  /// order (empty copy, null destination, null source, capacity), and the first one that fails
  /// decides the result.
  /// </summary>
  internal static unsafe int MoveMemoryChecked(void* _Destination, ulong _DestinationSize, void* _Source, ulong _SourceSize)
  {
    // The empty copy is accepted before the pointer checks, so two null pointers with size 0 still
    // return 0.
    if (_SourceSize == 0UL)
      return 0;
    // Sets errno first and then calls the invalid-parameter handler, so a caller that resumes
    // after the handler can still read the code.
    if (_Destination == null)
    {
      *_errno() = ErrorInvalidArgument;
      _invalid_parameter_noinfo();
      return ErrorInvalidArgument;
    }
    if (_Source == null)
    {
      *_errno() = ErrorInvalidArgument;
      _invalid_parameter_noinfo();
      return ErrorInvalidArgument;
    }
    // Both sizes are in bytes. A 32-byte destination and a 40-byte source fail here, and nothing
    // is copied.
    if (_DestinationSize < _SourceSize)
    {
      *_errno() = ErrorOutOfRange;
      _invalid_parameter_noinfo();
      return ErrorOutOfRange;
    }
    // memmove is used instead of a plain copy so that overlapping source and destination ranges
    // are handled.
    memmove(_Destination, _Source, _SourceSize);
    return 0;
  }

  internal static unsafe Acad.ErrorStatus GetSymbolTableRecord(AcDbSymbolTableIterator* self, AcDbSymbolTableRecord** pRecord, AcDb.OpenMode openMode, [MarshalAs(UnmanagedType.U1)] bool openErasedRec)
  {
    return GetIteratorRecord(self, pRecord, openMode, openErasedRec);
  }

  /// <summary>
  /// The first 8 bytes of the array header hold the base address of the slots, and the index is
  /// scaled by 8 per slot. Index 3 gives base + 24. No bounds check is made, so index must lie
  /// within the array.
  /// </summary>
  internal static unsafe void** PointerArrayElementAt(PointerArray* self, int index) => (void**) ((long) index * 8L + *(long*) self);

  /// <summary>
  /// The block-table iterator is reinterpreted as a generic symbol-table iterator before the record
  /// is fetched. The two types must therefore share the same leading layout.
  /// </summary>
  internal static unsafe Acad.ErrorStatus GetBlockTableRecord(AcDbBlockTableIterator* self, AcDbBlockTableRecord** pRecord, AcDb.OpenMode openMode, [MarshalAs(UnmanagedType.U1)] bool openErasedRec)
  {
    return GetBlockIteratorRecord((AcDbSymbolTableIterator*) self, pRecord, openMode, openErasedRec);
  }

  /// <summary>
  /// An object id is a single 8-byte word holding the stub pointer, so construction is one store.
  /// The same pointer is returned so calls can be chained.
  /// </summary>
  internal static unsafe AcDbObjectId* InitObjectId(AcDbObjectId* self, AcDbStub* stub)
  {
    *(long*) self = (long) stub;
    return self;
  }

  /// <summary>
  /// Drives a vehicle along a path, creating the path first when none exists. A return of 1 means
  /// the step succeeded.
  /// </summary>
  internal static unsafe int ClassicDrive(PathHeader** Path, ObjectMapEntry* VehicleID)
  {
    int result;
    // The path is only positioned when the slot is still empty. An existing path goes straight to
    // the dialog.
    if (*Path == null)
    {
      result = PositionVehicleCommand(Path, VehicleID, 1102);
      // Any non-1 result from positioning is passed back unchanged, and the dialog is not shown.
      if (result != 1)
        return result;
    }
    // The path header pointer is read out of the slot as a raw 8-byte value and handed to the
    // dialog.
    result = ShowDriveControllerDialog(*(long*) Path, 0L);
    return result;
  }

  /// <summary>
  /// Walks up the runtime class hierarchy, matching either the DXF name or the class name without
  /// regard to case. Returns 1 on the first match and -1 when nothing matches or the input is
  /// unusable.
  /// </summary>
  internal static unsafe int IsEntityAutoCadNamedDXFEntity(AcRxClass* RxClass, char* DXFName, char* Name)
  {
    // At least one non-empty name is needed. With both names null or empty, or no class, the
    // result is -1 without any walk.
    if (RxClass != null && ((DXFName != null && *DXFName != '\0') || (Name != null && *Name != '\0')))
    {
      // Bounds the walk at 16 classes, the starting class plus up to 15 ancestors, even if the
      // parent chain is longer.
      int depth = 16;
      while (depth-- > 0)
      {
        // A class may report no DXF name, and that is checked before the name is converted and
        // compared.
        if (DXFName != null && *DXFName != '\0' && GetDxfName(RxClass) != null && _wcsicmp(AcadCharToChar(GetDxfName(RxClass), null), DXFName) == 0)
          return 1;
        if (Name != null && *Name != '\0' && _wcsicmp(AcadCharToChar(GetClassName(RxClass), null), Name) == 0)
          return 1;
        // A class that is its own parent would loop forever, so a self-parent ends the walk just
        // as a null parent does.
        if (GetParentClass(RxClass) != null && GetParentClass(RxClass) != RxClass)
          RxClass = GetParentClass(RxClass);
        else
          break;
      }
    }
    return -1;
  }

  internal static unsafe void TidyWaypointVector(std.WaypointVector* self)
  {
    // Releases the vector's storage through FreeWaypointVector.
    FreeWaypointVector(self);
  }

  /// <summary>
  /// Waypoint attributes are released as _Count elements of 576 bytes, matching the element size
  /// AllocateWaypoints uses.
  /// </summary>
  internal static unsafe void DeallocateWaypoints(std.acg* self, WaypointAttribute* _Ptr, ulong _Count) => Deallocate(_Ptr, _Count, 576UL);

  /// <summary>
  /// The vector's first field is its element pointer, so the vector address itself is
  /// reinterpreted.
  /// </summary>
  internal static unsafe WaypointAttribute** WaypointVectorFirst(std.dx* self) => (WaypointAttribute**) self;

  internal static unsafe std.acg* WaypointVectorAllocator(std.dx* self) => (std.acg*) self;

  internal static unsafe void DestroyWaypointVectorValue(std.dx* self)
  {
  }

  internal static unsafe void DestroyWaypointRange(std.WaypointVector* self, WaypointAttribute* _First, WaypointAttribute* _Last)
  {
  }

  internal static unsafe std.acg* WaypointPairAllocator(std.dz* self) => (std.acg*) self;

  internal static unsafe std.dy* WaypointVectorValue(std.dx* self) => (std.dy*) self;

  internal static unsafe void DeallocateWaypointsViaTraits(std.aci* self, WaypointAttribute* _Ptr, ulong _Count) => Deallocate(_Ptr, _Count, 576UL);

  internal static unsafe std.dy* WaypointPairValue(std.dz* self) => (std.dy*) self;

  internal static unsafe void DestroyWaypointsWithAllocator(
    WaypointAttribute* _First,
    WaypointAttribute* _Last,
    std.acg* _Al)
  {
  }

  internal static unsafe std.acg* ForwardWaypointAllocator(std.acg* self) => self;

  internal static unsafe void OrphanWaypointRange(std.WaypointVector* self, WaypointAttribute* first, WaypointAttribute* last)
  {
  }

  /// <summary>
  /// Returns a fixed count no matter what self holds. The allocator and traits variants below
  /// return the same value, so all size limits agree.
  /// </summary>
  internal static unsafe ulong WaypointVectorMaxSize(std.WaypointVector* self) => 32025597350190193;

  internal static unsafe std.aci* ForwardWaypointTraits(std.aci* self) => self;

  internal static unsafe ulong WaypointAllocatorMaxSize(std.acg* self, std._Nil nil) => 32025597350190193;

  /// <summary>
  /// Requests _Count elements of 576 bytes. Memory obtained here must be returned through
  /// DeallocateWaypoints with the same count.
  /// </summary>
  internal static unsafe WaypointAttribute* AllocateWaypoints(std.acg* self, ulong _Count) => (WaypointAttribute*) Allocate(_Count, 576UL, true);

  internal static unsafe std.acg* WaypointVectorAllocatorRef(std.dx* self) => (std.acg*) self;

  internal static unsafe std.acg* WaypointPairAllocatorRef(std.dz* self) => (std.acg*) self;

  internal static unsafe ulong WaypointTraitsMaxSize(std.aci* _Al) => 32025597350190193;

  internal static unsafe WaypointAttribute* AllocateWaypointsViaTraits(std.aci* self, ulong _Count) => (WaypointAttribute*) Allocate(_Count, 576UL, true);

  internal static unsafe ulong WaypointTraitsAllocatorMaxSize(std.aci* self) => 32025597350190193;

  internal static unsafe WaypointAttribute* ForwardWaypoint(WaypointAttribute* _Ptr) => _Ptr;

  internal static unsafe e.cl* ForwardKey(e.cl* _Arg) => _Arg;

  internal static unsafe char** ForwardStringPointer(char** _Arg) => _Arg;

  /// <summary>
  /// A null slot counts as constructed, so nothing happens. The flag is set only after
  /// SetWaypointAttribute returns, so the finally block frees the slot only when it throws.
  /// </summary>
  internal static unsafe void ConstructWaypoint(std.acg* self, WaypointAttribute* _Ptr, e.cl* key, char** value)
  {
    // Set on every successful exit, including the null-slot one, so that only an exception
    // reaching the finally block triggers the delete.
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      // The value argument is a slot holding a pointer, and its 8-byte content is passed on rather
      // than the slot's address.
      SetWaypointAttribute(_Ptr, (char*) key, *(long*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  internal static unsafe e.aq* ForwardKeyReference(e.aq* _Arg) => _Arg;

  internal static unsafe e.aw* ForwardValueReference(e.aw* _Arg) => _Arg;

  /// <summary>
  /// Follows the same guard as ConstructWaypoint, but key and value arrive as references and are
  /// passed on as pointers without dereferencing.
  /// </summary>
  internal static unsafe void ConstructWaypointFromReferences(std.acg* self, WaypointAttribute* _Ptr, e.aq* key, e.aw* value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) key, (char*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  internal static unsafe void DestroyWaypointRangeTagged(
    WaypointAttribute* first,
    WaypointAttribute* last,
    std.acg* allocator,
    std.acf tag)
  {
  }

  /// <summary>
  /// Moves the range [_First, _Last) into uninitialized storage at _Ptr, using the vector itself as
  /// the allocator. Returns the position just past the last element moved, as
  /// UninitializedMoveWaypoints reports it.
  /// </summary>
  internal static unsafe WaypointAttribute* MoveWaypointRange(
    std.WaypointVector* self,
    WaypointAttribute* _First,
    WaypointAttribute* _Last,
    WaypointAttribute* _Ptr)
  {
    std._Any_tag _Ftag;
    std._General_ptr_iterator_tag _Tag;
    return UninitializedMoveWaypoints(_First, _Last, _Ptr, (std.acg*) self, _Tag, _Ftag);
  }

  internal static unsafe AcDbObjectId* ForwardObjectId(AcDbObjectId* _Arg) => _Arg;

  /// <summary>
  /// A traits-allocator form of ConstructWaypoint. The allocator argument is not consulted, and a
  /// throw from SetWaypointAttribute frees the slot.
  /// </summary>
  internal static unsafe void ConstructWaypointViaTraits(std.aci* _Al, WaypointAttribute* _Ptr, e.cl* key, char** value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) key, *(long*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  /// <summary>
  /// A traits form of ConstructWaypointFromReferences. Key and value are passed as given, and the
  /// slot is deleted only if construction throws.
  /// </summary>
  internal static unsafe void ConstructWaypointFromReferencesViaTraits(std.aci* _Al, WaypointAttribute* _Ptr, e.aq* key, e.aw* value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) key, (char*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  /// <summary>
  /// Relocates [_First, _Last) into raw storage at _Dest through UninitializedMoveWaypoints and
  /// returns its end position.
  /// </summary>
  internal static unsafe WaypointAttribute* MoveWaypoints(
    WaypointAttribute* _First,
    WaypointAttribute* _Last,
    WaypointAttribute* _Dest,
    std.acg* _Al)
  {
    std._Any_tag _Ftag;
    std._General_ptr_iterator_tag _Tag;
    return UninitializedMoveWaypoints(_First, _Last, _Dest, _Al, _Tag, _Ftag);
  }

  /// <summary>
  /// Same guarded construction as the other dereferencing variants. The value slot's 8-byte content
  /// becomes the attribute value.
  /// </summary>
  internal static unsafe void ConstructTraitsWaypoint(std.aci* self, WaypointAttribute* _Ptr, e.cl* key, char** value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) key, *(long*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  /// <summary>
  /// Reference form of the traits constructor. A null slot is treated as done, and a throw deletes
  /// the slot.
  /// </summary>
  internal static unsafe void ConstructTraitsWaypointFromReferences(std.aci* self, WaypointAttribute* _Ptr, e.aq* key, e.aw* value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) key, (char*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  internal static unsafe WaypointAttribute* UnwrapWaypoint(WaypointAttribute* _Src) => _Src;

  /// <summary>
  /// Goes through the same uninitialized move as MoveWaypoints, so copying and moving follow one
  /// path here.
  /// </summary>
  internal static unsafe WaypointAttribute* CopyWaypoints(
    WaypointAttribute* _First,
    WaypointAttribute* _Last,
    WaypointAttribute* _Dest,
    std.acg* _Al)
  {
    std._Any_tag _Ftag;
    std._General_ptr_iterator_tag _Tag;
    return UninitializedMoveWaypoints(_First, _Last, _Dest, _Al, _Tag, _Ftag);
  }

  /// <summary>
  /// Stores the element pointer into the slot as a raw 8-byte word and returns the slot for
  /// chaining.
  /// </summary>
  internal static unsafe WaypointAttribute** StoreWaypointPointer(WaypointAttribute** _Dest, WaypointAttribute* _Src)
  {
    *(long*) _Dest = (long) _Src;
    return _Dest;
  }

  internal static unsafe std._Trivially_copyable_ptr_iterator_tag* InitCopyableIteratorTag(
    std._Trivially_copyable_ptr_iterator_tag* self,
    WaypointAttribute** first,
    WaypointAttribute** last)
  {
    return self;
  }

  internal static unsafe std._Any_tag* InitAnyTag(std._Any_tag* self, std.acf* tag) => self;

  internal static unsafe WaypointAttribute* ForwardWaypointValue(WaypointAttribute* _Arg) => _Arg;

  internal static unsafe WaypointAttribute* ForwardWaypointArgument(WaypointAttribute* _Arg) => _Arg;

  internal static unsafe void OrphanAllIterators(std._Container_base0* self)
  {
  }

  internal static unsafe void ClearObjectIdArray(ObjectIdArray* self) => ClearArray(self, 0);

  internal static unsafe void SkipObjectIdBufferCopy(
    [MarshalAs(UnmanagedType.U1)] bool bSameBuffer,
    AcDbObjectId* pDest,
    ulong nBufLen,
    AcDbObjectId* pSource,
    ulong nCount)
  {
  }

  /// <summary>
  /// Performs the same ordered checks and error reporting as MoveMemoryChecked: empty is accepted,
  /// null pointers are rejected, and capacity must cover the source.
  /// </summary>
  internal static unsafe int MoveObjectIdMemoryChecked(void* _Destination, ulong _DestinationSize, void* _Source, ulong _SourceSize)
  {
    if (_SourceSize == 0UL)
      return 0;
    if (_Destination == null)
    {
      *_errno() = ErrorInvalidArgument;
      _invalid_parameter_noinfo();
      return ErrorInvalidArgument;
    }
    if (_Source == null)
    {
      *_errno() = ErrorInvalidArgument;
      _invalid_parameter_noinfo();
      return ErrorInvalidArgument;
    }
    if (_DestinationSize < _SourceSize)
    {
      *_errno() = ErrorOutOfRange;
      _invalid_parameter_noinfo();
      return ErrorOutOfRange;
    }
    memmove(_Destination, _Source, _SourceSize);
    return 0;
  }

  /// <summary>
  /// Object ids are 8 bytes each, so counts are scaled by 8. With nBufLen 2 and nCount 3, 16 bytes
  /// of capacity cannot take 24 bytes, and the copy is refused with the out-of-range code.
  /// </summary>
  internal static unsafe void CopyObjectIdBuffer(
    AcDbObjectId* pDest,
    ulong nBufLen,
    AcDbObjectId* pSource,
    ulong nCount,
    [MarshalAs(UnmanagedType.U1)] bool bSameBuffer)
  {
    if (nCount <= 0UL)
      return;
    // Same-buffer moves go through MoveObjectIdMemoryChecked and other copies through
    // MoveMemoryChecked. Both perform the identical checks and memmove, and the status is not
    // returned.
    if (bSameBuffer)
      MoveObjectIdMemoryChecked(pDest, nBufLen * 8UL, pSource, nCount * 8UL);
    else
      MoveMemoryChecked(pDest, nBufLen * 8UL, pSource, nCount * 8UL);
  }

  /// <summary>
  /// The layer table and layer record are reinterpreted as their generic symbol-table forms so that
  /// the shared AddRecord can insert the record.
  /// </summary>
  internal static unsafe Acad.ErrorStatus AddLayerTableRecord(AcDbLayerTable* self, AcDbLayerTableRecord* pRecord)
  {
    return AddRecord((AcDbSymbolTable*) self, (AcDbSymbolTableRecord*) pRecord);
  }

  /// <summary>
  /// Positions the path when the slot is empty, then runs the drag command with SubCommand. A
  /// positioning result other than 1 stops the call there.
  /// </summary>
  internal static unsafe int DragDrive(PathHeader** Path, ObjectMapEntry* VehicleID, int SubCommand)
  {
    int result;
    if (*Path == null)
    {
      result = PositionVehicleCommand(Path, VehicleID, 1100);
      if (result != 1)
        return result;
    }
    result = DragDriveCommand(Path, SubCommand);
    return result;
  }

  /// <summary>
  /// With an existing path nothing is done and 1 is returned. Otherwise the positioning result is
  /// returned as is.
  /// </summary>
  internal static unsafe int ParkDrive(PathHeader** Path, ObjectMapEntry* VehicleID)
  {
    int result = 1;
    if (*Path == null)
      result = PositionVehicleCommand(Path, VehicleID, 1112);
    return result;
  }

  /// <summary>
  /// Starts the main drive loop with the given sub-command and a zero second argument.
  /// </summary>
  internal static unsafe int _impDriveVehicle(int subCommand, ObjectMapEntry* VehicleID) => MainDriveCommandHandlerLoop(subCommand, 0L, VehicleID);

  /// <summary>
  /// Two-argument form that calls the three-argument wcstok with a null context.
  /// </summary>
  internal static unsafe char* wcstok(char* _String, char* _Delimiter) => wcstok(_String, _Delimiter, null);

  internal static unsafe void IgnoreEditorFileEvent(CEdReactor* self, char* filename)
  {
  }

  internal static unsafe void DestroyEditorReactor(CEdReactor* self)
  {
  }

  internal static unsafe void DestroySurfaceEdgeReactor(CSurfaceEdgeReactor* self)
  {
  }

  internal static unsafe void DestroyObjectReactor(AcDbObjectReactor* self)
  {
  }

  /// <summary>
  /// Iterators compare by the raw element address stored in their first 8 bytes.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool EntryIteratorsDiffer(std.EntryIterator* self, std.EntryIterator* _Right) => *(long*) self != *(long*) _Right;

  /// <summary>
  /// Entries are 16 bytes, so advancing adds 16 to the stored address. This matches the element
  /// size used by AllocateEntries.
  /// </summary>
  internal static unsafe std.EntryIterator* AdvanceEntryIterator(std.EntryIterator* self)
  {
    *(long*) self += 16L;
    return self;
  }

  /// <summary>
  /// Dereferencing returns the stored element address unchanged.
  /// </summary>
  internal static unsafe std.acp* EntryIteratorTarget(std.EntryIterator* self) => (std.acp*) *(long*) self;

  internal static unsafe std.ConstEntryIterator* AdvanceConstEntryIterator(std.ConstEntryIterator* self)
  {
    *(long*) self += 16L;
    return self;
  }

  internal static unsafe std.acp* ConstEntryIteratorTarget(std.ConstEntryIterator* self) => (std.acp*) *(long*) self;

  /// <summary>
  /// The vector's first word is the address of its first element, and that word is copied into
  /// result.
  /// </summary>
  internal static unsafe std.ConstEntryIterator* BeginOfEntryVector(std.EntryVector* self, std.ConstEntryIterator* result)
  {
    *(long*) result = *(long*) self;
    return result;
  }

  internal static unsafe void TidyEntryVector(std.EntryVector* self) => FreeEntryVector(self);

  internal static unsafe std.acp* ForwardEntry(std.acp* _Val) => _Val;

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool EntryIteratorsEqual(std.EntryIterator* self, std.EntryIterator* _Right) => *(long*) self == *(long*) _Right;

  internal static unsafe std.acp* ConstEntryIteratorPointer(std.ConstEntryIterator* self) => (std.acp*) *(long*) self;

  /// <summary>
  /// Only the element address is stored, and the container argument is not recorded.
  /// </summary>
  internal static unsafe std.ConstEntryIterator* InitConstEntryIterator(std.ConstEntryIterator* self, std.acp* _Parg, std._Container_base0* _Pvector)
  {
    *(long*) self = (long) _Parg;
    return self;
  }

  internal static unsafe std.acp** EntryVectorFirst(std.acu* self) => (std.acp**) self;

  internal static unsafe std.acv* EntryVectorValue(std.acu* self) => (std.acv*) self;

  internal static unsafe std.acv* EntryPairValue(std.acw* self) => (std.acv*) self;

  internal static unsafe void CopyEntryIterator(std.EntryIterator* self, std.EntryIterator* other)
  {
  }

  internal static unsafe std.EntryIterator* InitEntryIterator(std.EntryIterator* self, std.acp* _Parg, std._Container_base0* _Pvector)
  {
    *(long*) self = (long) _Parg;
    return self;
  }

  /// <summary>
  /// Frees _Count entries of 16 bytes each, mirroring AllocateEntries.
  /// </summary>
  internal static unsafe void DeallocateEntries(std.acx* self, std.acp* _Ptr, ulong _Count) => Deallocate(_Ptr, _Count, 16UL);

  internal static unsafe std.acx* EntryVectorAllocator(std.acu* self) => (std.acx*) self;

  internal static unsafe void DestroyEntryVectorValue(std.acu* self)
  {
  }

  internal static unsafe void DestroyEntryRange(std.EntryVector* self, std.acp* _First, std.acp* _Last)
  {
  }

  internal static unsafe std.acx* EntryPairAllocator(std.acw* self) => (std.acx*) self;

  internal static unsafe void DeallocateEntriesViaTraits(std.acz* self, std.acp* _Ptr, ulong _Count) => Deallocate(_Ptr, _Count, 16UL);

  internal static unsafe std.acp* ForwardEntryValue(std.acp* _Val) => _Val;

  internal static unsafe void DestroyEntriesWithAllocator(std.acp* _First, std.acp* _Last, std.acx* _Al)
  {
  }

  internal static unsafe std.acx* ForwardEntryAllocator(std.acx* self) => self;

  internal static unsafe void OrphanEntryRange(std.EntryVector* self, std.acp* first, std.acp* last)
  {
  }

  /// <summary>
  /// Returns a fixed limit independent of the vector. The allocator and traits forms return the
  /// same value.
  /// </summary>
  internal static unsafe ulong EntryVectorMaxSize(std.EntryVector* self) => 1152921504606846975;

  internal static unsafe std.acz* ForwardEntryTraits(std.acz* self) => self;

  internal static unsafe ulong EntryAllocatorMaxSize(std.acx* self, std._Nil nil) => 1152921504606846975;

  /// <summary>
  /// Requests _Count elements of 16 bytes, to be released with DeallocateEntries using the same
  /// count.
  /// </summary>
  internal static unsafe std.acp* AllocateEntries(std.acx* self, ulong _Count) => (std.acp*) Allocate(_Count, 16UL, true);

  internal static unsafe std.acp** EntryVectorData(std.acu* self) => (std.acp**) self;

  internal static unsafe std.acx* EntryVectorAllocatorRef(std.acu* self) => (std.acx*) self;

  internal static unsafe std.acx* EntryPairAllocatorRef(std.acw* self) => (std.acx*) self;

  internal static unsafe ulong EntryTraitsMaxSize(std.acz* _Al) => 1152921504606846975;

  internal static unsafe std.acv* EntryVectorStorage(std.acu* self) => (std.acv*) self;

  internal static unsafe std.acp* AllocateEntriesViaTraits(std.acz* self, ulong _Count) => (std.acp*) Allocate(_Count, 16UL, true);

  internal static unsafe std.acv* EntryPairStorage(std.acw* self) => (std.acv*) self;

  internal static unsafe ulong EntryTraitsAllocatorMaxSize(std.acz* self) => 1152921504606846975;

  internal static unsafe e.ct* ForwardFirstArgument(e.ct* _Arg) => _Arg;

  internal static unsafe int* ForwardInt(int* _Arg) => _Arg;

  internal static unsafe e.cv* ForwardSecondArgument(e.cv* _Arg) => _Arg;

  internal static unsafe e.co* ForwardThirdArgument(e.co* _Arg) => _Arg;

  internal static unsafe int* ForwardIntValue(int* _Arg) => _Arg;

  internal static unsafe std.acp* UnfancyEntry(std.acp* _Ptr) => _Ptr;

  internal static unsafe std.ada* ForwardEntryPair(std.ada* _Arg) => _Arg;

  internal static unsafe e.fr* ForwardNameReference(e.fr* _Arg) => _Arg;

  internal static unsafe char** ForwardStringArgument(char** _Arg) => _Arg;

  /// <summary>
  /// Name-keyed waypoint constructor. The name is passed as a character pointer, and the value
  /// slot's 8-byte content is passed as the value. The slot is deleted only when
  /// SetWaypointAttribute throws.
  /// </summary>
  internal static unsafe void ConstructWaypointFromName(std.acg* self, WaypointAttribute* _Ptr, e.fr* name, char** value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) name, *(long*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  internal static unsafe e.wy* ForwardFourthArgument(e.wy* _Arg) => _Arg;

  internal static unsafe void DestroyEntryRangeTagged(
    std.acp* first,
    std.acp* last,
    std.acx* allocator,
    std.acf tag)
  {
  }

  /// <summary>
  /// Moves [_First, _Last) into uninitialized storage at _Ptr, using the vector as the allocator,
  /// and returns the end of the moved range.
  /// </summary>
  internal static unsafe std.acp* MoveEntryRange(std.EntryVector* self, std.acp* _First, std.acp* _Last, std.acp* _Ptr) => UninitializedMoveEntries(_First, _Last, _Ptr, (std.acx*) self);

  internal static unsafe std.acp* ConstEntryIteratorAddress(std.ConstEntryIterator* self) => (std.acp*) *(long*) self;

  /// <summary>
  /// Traits form of ConstructWaypointFromName, with the same null-slot shortcut and delete-on-throw
  /// behaviour.
  /// </summary>
  internal static unsafe void ConstructWaypointFromNameViaTraits(std.aci* _Al, WaypointAttribute* _Ptr, e.fr* name, char** value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) name, *(long*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  /// <summary>
  /// Another name-keyed constructor with identical flow: a null slot succeeds at once, and a failed
  /// set deletes the slot.
  /// </summary>
  internal static unsafe void ConstructTraitsWaypointFromName(std.aci* self, WaypointAttribute* _Ptr, e.fr* name, char** value)
  {
    bool constructed = false;
    try
    {
      if (_Ptr == null)
      {
        constructed = true;
        return;
      }
      SetWaypointAttribute(_Ptr, (char*) name, *(long*) value);
      constructed = true;
    }
    finally
    {
      if (!constructed)
        delete(_Ptr, _Ptr);
    }
  }

  internal static unsafe std.acp* UnwrapEntry(std.acp* _Src) => _Src;

  /// <summary>
  /// Writes the entry pointer into the slot as an 8-byte word and returns the slot.
  /// </summary>
  internal static unsafe std.acp** StoreEntryPointer(std.acp** _Dest, std.acp* _Src)
  {
    *(long*) _Dest = (long) _Src;
    return _Dest;
  }

  internal static unsafe std.acp* ForwardEntryArgument(std.acp* _Arg) => _Arg;

  internal static unsafe int* ForwardIntArgument(int* _Arg) => _Arg;

  internal static unsafe std.acp** ForwardEntryPointer(std.acp** _Arg) => _Arg;

  internal static unsafe std.acp* ForwardEntryReference(std.acp* _Arg) => _Arg;

  /// <summary>
  /// Swaps the two stored string pointers through a temporary. The characters themselves are not
  /// moved.
  /// </summary>
  internal static unsafe void SwapStrings(char** _Left, char** _Right)
  {
    char* temp = *_Left;
    *_Left = *_Right;
    *_Right = temp;
  }

  /// <summary>
  /// Exchanges two integers through a temporary.
  /// </summary>
  internal static unsafe void SwapInts(int* _Left, int* _Right)
  {
    int temp = *_Left;
    *_Left = *_Right;
    *_Right = temp;
  }

  internal static unsafe void SwapStringPointers(char** _Left, char** _Right)
  {
    char* temp = *_Left;
    *_Left = *_Right;
    *_Right = temp;
  }

  internal static unsafe void SwapIntValues(int* _Left, int* _Right)
  {
    int temp = *_Left;
    *_Left = *_Right;
    *_Right = temp;
  }

  internal static unsafe char** ForwardStringReference(char** _Arg) => _Arg;

  internal static unsafe int* ForwardIntReference(int* _Arg) => _Arg;

  internal static unsafe void DestroyRxObject(AcRxObject* self)
  {
  }

  internal static unsafe void DestroyEventReactor(AcRxEventReactor* self)
  {
  }

  internal static unsafe void DestroyEditorReactorBase(AcEditorReactor* self)
  {
  }

  internal static unsafe void IgnoreEditorTextEvent(AcEditorReactor* self, char* text, int code)
  {
  }

  internal static unsafe void IgnoreEditorPairEvent(AcEditorReactor* self, int first, int second)
  {
  }

  internal static unsafe void IgnoreEditorEvent(AcEditorReactor* self, int value)
  {
  }

  internal static unsafe void IgnoreEditorStateEvent(AcEditorReactor* self, int value)
  {
  }

  internal static unsafe void IgnoreEditorReset(AcEditorReactor* self)
  {
  }

  /// <summary>
  /// A null list yields null. Otherwise the list's first word is read as the head item.
  /// </summary>
  internal static unsafe StructHeader* FirstListItem(LinkedList* list) => list != null ? (StructHeader*) *(long*) list : null;

  /// <summary>
  /// Returns the host document window handle as reported by adsw_acadDocWnd.
  /// </summary>
  internal static unsafe HWND__* _impGetHostDocumentWindow() => adsw_acadDocWnd();

  /// <summary>
  /// Reinterprets the layer iterator as a generic symbol-table iterator before fetching the current
  /// layer record.
  /// </summary>
  internal static unsafe Acad.ErrorStatus GetLayerTableRecord(AcDbLayerTableIterator* self, AcDbLayerTableRecord** pRecord, AcDb.OpenMode openMode, [MarshalAs(UnmanagedType.U1)] bool openErasedRec)
  {
    return GetLayerIteratorRecord((AcDbSymbolTableIterator*) self, pRecord, openMode, openErasedRec);
  }

  /// <summary>
  /// Re-posts the editor's command prompt and always reports 1.
  /// </summary>
  internal static int _impFlushCADDisplayTextBuffer()
  {
    acedPostCommandPrompt();
    return 1;
  }

  /// <summary>
  /// Replaces the id's stored stub pointer in place and returns the same id.
  /// </summary>
  internal static unsafe AcDbObjectId* SetObjectIdStub(AcDbObjectId* self, AcDbStub* stub)
  {
    *(long*) self = (long) stub;
    return self;
  }

  /// <summary>
  /// Looks up a record id by name through the generic symbol-table lookup. getErasedRec decides
  /// whether erased records may be returned.
  /// </summary>
  internal static unsafe Acad.ErrorStatus GetLinetypeId(
    AcDbLinetypeTable* self,
    char* entryName,
    AcDbObjectId* recordId,
    [MarshalAs(UnmanagedType.U1)] bool getErasedRec)
  {
    return GetRecordIdAt((AcDbSymbolTable*) self, entryName, recordId, getErasedRec);
  }

  /// <summary>
  /// Opens the database's linetype table in the requested mode through OpenLinetypeTable.
  /// </summary>
  internal static unsafe Acad.ErrorStatus GetLinetypeTable(
    AcDbDatabase* self,
    AcDbLinetypeTable** pTable,
    AcDb.OpenMode mode)
  {
    return OpenLinetypeTable(self, pTable, mode);
  }

  /// <summary>
  /// Clears the holder's first word to zero and returns the holder.
  /// </summary>
  internal static unsafe std.aen* ResetFirstHolder(std.aen* self)
  {
    *(long*) self = 0L;
    return self;
  }

  internal static unsafe std.aeo* ResetSecondHolder(std.aeo* self)
  {
    *(long*) self = 0L;
    return self;
  }

  /// <summary>
  /// Always picks the other allocator, so a copied string takes its allocator from the source.
  /// </summary>
  internal static unsafe std.ni* SelectStringAllocator(std.ni* self, std.ni* other, std._Nil nil) => other;

  internal static unsafe std.nm* InitCharAllocatorFrom(std.nm* self, std.nm* _Al) => self;

  internal static unsafe std.ni* InitStringAllocatorFrom(std.ni* self, std.nm* _Right) => self;

  internal static unsafe std.nm* ForwardCharAllocator(std.nm* _Arg) => _Arg;

  internal static unsafe std.ni* ForwardStringAllocator(std.ni* _Arg) => _Arg;

  internal static unsafe std.ni* CopyStringAllocator(std.ni* self, std.ni* _Right) => self;

  internal static unsafe std.ni* ForwardStringAllocatorArgument(std.ni* _Arg) => _Arg;

  /// <summary>
  /// Forwards to the wide-character Win32 DeleteFileW, which returns nonzero on success.
  /// </summary>
  internal static unsafe int DeleteFile(char* lpFileName) => DeleteFileW(lpFileName);

  /// <summary>
  /// Forwards to CopyFileW. A nonzero bFailIfExists makes the copy fail when the target already
  /// exists.
  /// </summary>
  internal static unsafe int CopyFile(char* lpExistingFileName, char* lpNewFileName, int bFailIfExists) => CopyFileW(lpExistingFileName, lpNewFileName, bFailIfExists);

  /// <summary>
  /// _N counts wide characters, and each is 2 bytes, so 5 characters move 10 bytes. Overlapping
  /// ranges are allowed.
  /// </summary>
  internal static unsafe char* wmemmove(char* _S1, char* _S2, ulong _N) => (char*) memmove(_S1, _S2, _N * 2UL);

  /// <summary>
  /// A zero count skips memmove entirely and returns the destination as is.
  /// </summary>
  internal static unsafe char* MoveChars(char* _First1, char* _First2, ulong _Count) => _Count != 0UL ? (char*) memmove(_First1, _First2, _Count * 2UL) : _First1;

  internal static unsafe ulong CharAllocatorMaxSize(std.nm* self) => (ulong) long.MaxValue;

  internal static unsafe ulong CharTraitsMaxSize(std.nm* _Al) => (ulong) long.MaxValue;

  internal static unsafe ulong StringAllocatorMaxSize(std.ni* self, std._Nil nil) => (ulong) long.MaxValue;

  internal static unsafe std.ni* StringAllocatorOf(std.mr* self) => (std.ni*) self;

  internal static unsafe std.ni* StringBaseAllocatorOf(std.mn* self) => (std.ni*) self;

  /// <summary>
  /// Returns a fixed character limit independent of the string.
  /// </summary>
  internal static unsafe ulong StringMaxSize(std.wstring* self) => 9223372036854775806;

  /// <summary>
  /// Requests _Count characters of 2 bytes each, to be released with DeallocateChars using the same
  /// count.
  /// </summary>
  internal static unsafe char* AllocateChars(std.nm* self, ulong _Count) => (char*) Allocate(_Count, 2UL, true);

  internal static unsafe char* AllocateStringChars(std.ni* self, ulong _Count) => (char*) Allocate(_Count, 2UL, true);

  /// <summary>
  /// Copies the pointer held in source into the slot, not the characters it points to. A null slot
  /// does nothing.
  /// </summary>
  internal static unsafe void ConstructCharPointer(std.nm* self, char** _Ptr, char** source)
  {
    if (_Ptr == null)
      return;
    *_Ptr = *source;
  }

  internal static unsafe void ConstructCharPointerViaTraits(std.nm* _Al, char** _Ptr, char** source)
  {
    if (_Ptr == null)
      return;
    *_Ptr = *source;
  }

  internal static unsafe char** ForwardStringSlot(char** _Arg) => _Arg;

  internal static unsafe void ConstructStringCharPointer(std.ni* self, char** _Ptr, char** source)
  {
    if (_Ptr == null)
      return;
    *_Ptr = *source;
  }

  internal static unsafe std.mv* StringValueOf(std.mr* self) => (std.mv*) self;

  internal static unsafe std.mv* StringBaseValueOf(std.mn* self) => (std.mv*) self;

  internal static unsafe std.nm* InitCharAllocator(std.nm* self) => self;

  internal static unsafe std.ni* InitStringAllocator(std.ni* self) => self;

  internal static unsafe std.mv._Bxty* InitStringBuffer(std.mv._Bxty* self) => self;

  internal static unsafe void DestroyStringBuffer(std.mv._Bxty* self)
  {
  }

  internal static unsafe void DestroyStringValue(std.mv* self)
  {
  }

  internal static unsafe void DestroyString(std.mr* self)
  {
  }

  internal static unsafe void DestroyStringBase(std.mn* self)
  {
  }

  internal static unsafe void DestroyCharPointer(std.nm* self, char** _Ptr)
  {
  }

  internal static unsafe void DestroyCharPointerViaTraits(std.nm* _Al, char** _Ptr)
  {
  }

  internal static unsafe void DestroyStringCharPointer(std.ni* self, char** _Ptr)
  {
  }

  internal static unsafe char** ForwardStringValue(char** _Val) => _Val;

  internal static unsafe std.mv._Bxty* StringBaseBuffer(std.mn* self) => (std.mv._Bxty*) self;

  /// <summary>
  /// Frees _Count two-byte characters. The count must match the one used to allocate them.
  /// </summary>
  internal static unsafe void DeallocateChars(std.nm* self, char* _Ptr, ulong _Count) => Deallocate(_Ptr, _Count, 2UL);

  internal static unsafe void DeallocateStringChars(std.ni* self, char* _Ptr, ulong _Count) => Deallocate(_Ptr, _Count, 2UL);

  internal static unsafe std.ni* StringAllocatorRef(std.mr* self) => (std.ni*) self;

  internal static unsafe std.ni* StringBaseAllocatorRef(std.mn* self) => (std.ni*) self;

  internal static unsafe std.mv* StringValueRef(std.mr* self) => (std.mv*) self;

  internal static unsafe std.mv* StringBaseValueRef(std.mn* self) => (std.mv*) self;

  /// <summary>
  /// Copies a single wide character.
  /// </summary>
  internal static unsafe void AssignChar(char* _Left, char* _Right)
  {
    *_Left = *_Right;
  }

  internal static unsafe char* ForwardChars(char* _Ptr) => _Ptr;

  /// <summary>
  /// Clears the pickfirst and grip selection by passing null to acedSSSetFirst and then flushes
  /// graphics so the change shows. Always returns 1.
  /// </summary>
  internal static unsafe int _impDropCurrentSelectionSet([MarshalAs(UnmanagedType.U1)] bool queueCommand)
  {
    acedSSSetFirst(null, null);
    FlushCADGraphics();
    return 1;
  }
}
