/*
 * Connects native command code to the CAD host. Thin wrappers pass prompt, keyword and raw-input
 * requests to the host's acedGet* calls, each with a fixed 1024-character reply limit; other
 * helpers walk resbuf chains, redraw the screen, mark undo, and look up or create Civil 3D
 * alignment styles and label visibility. A large group of small routines treats a vector of
 * CSavXml.XmlItem records as raw memory: each iterator is one 64-bit address moved in 80-byte
 * steps, and items are allocated, copied, destroyed and freed through Allocate, CopyItem,
 * FreeItemStrings and Deallocate. The last routines handle module start-up and shutdown state,
 * exit and unload handlers, and module-load exceptions.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices.Styles;
using ATL;
using e;
using i;
using std;

internal unsafe partial class Module7
{
	private static unsafe int _impUserSelectObjectToFollow(int ForVerticalClearance, int ForBodyImport, char* Options, int PromptID, int ErrTextID, int* Option, LinkedList* FollowPts, sPoint* PickedPoint, PathHeader** PickedPath, CADObjectIdentifier* PickedObject, char* PickedBlockName)
	{
		// Forwards to UserSelectObject and returns its result unchanged; the 0 and the three nulls
		// fill the parameters this entry point does not expose, so the callee gets no values for
		// them.
		return UserSelectObject(ForVerticalClearance, ForBodyImport, Options, PromptID, ErrTextID, 0, null, Option, FollowPts, PickedPoint, PickedPath, null, PickedObject, null, PickedBlockName);
	}

	private static unsafe int GetKeywordInput(char* pszPrompt, ReplyBuffer* buf)
	{
		// The reply buffer must hold at least 1024 characters, because that length is passed
		// on as the limit for the reply.
		return acedGetKword(pszPrompt, (char*)buf, 1024uL);
	}

	private static unsafe int GetStringInput(int cronly, char* prompt, ReplyBuffer* buf)
	{
		// The 1024-character limit applies here as well, so a smaller reply buffer would be overrun
		// by a long reply.
		return acedGetString(cronly, prompt, (char*)buf, 1024uL);
	}

	private static unsafe int GetRawInput(ReplyBuffer* buf)
	{
		// acedGetInput returns the keyword text left by the previous input request, under the same
		// 1024-character limit as the wrappers above, so the reply buffer has the same minimum
		// size.
		return acedGetInput((char*)buf, 1024uL);
	}

	private static unsafe resbuf* GetxDataItem(resbuf* pxData, int SubIdOffset)
	{
		// Walks the chain through the first field of each resbuf, which holds the pointer to the
		// next node.
		resbuf* ptr = pxData;
		// The count is SubIdOffset + 2 links. With SubIdOffset 0 the loop follows two links and
		// returns the third node; with SubIdOffset -2 the count is zero and the head comes back
		// unchanged.
		int num = SubIdOffset + 2;
		if (num != 0)
		{
			do
			{
				num--;
				// A chain shorter than the requested depth ends the walk early, and the function
				// then returns null instead of a node.
				if (ptr == null)
				{
					break;
				}
				ptr = *(resbuf**)ptr;
			}
			while (num != 0);
		}
		return ptr;
	}

	private static unsafe aeu* DecrementItemCursor(aeu* self)
	{
		*(long*)self = *(long*)self - 80;
		return self;
	}

	private static unsafe aeu* ResetItemCursor(aeu* self)
	{
		*(long*)self = 0L;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool ItemIteratorsDiffer(aeo* self, aeo* _Right)
	{
		// Two iterators are compared only by the address in their first 64 bits, so the result
		// means anything only for iterators over the same vector.
		return *(long*)self != *(long*)_Right;
	}

	private static unsafe aen* IncrementItemIterator(aen* self)
	{
		*(long*)self += 80L;
		return self;
	}

	private static unsafe CSavXml.XmlItem* DereferenceItemIterator(aen* self)
	{
		// Reads the address stored in the iterator, which is the item it points at; no item data
		// is loaded here.
		return *(CSavXml.XmlItem**)self;
	}

	private static unsafe aen* GetItemsBegin(ItemVector* self, aen* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	private static unsafe void ReleaseItems(ItemVector* self)
	{
		FreeItemVector(self);
	}

	private static unsafe aen* InsertItem(ItemVector* self, aen* result, aeo _Where, CSavXml.XmlItem* _Val)
	{
		// The new iterator is written into the caller's result slot and the same pointer is
		// returned, so callers can chain on it.
		InsertItemCopy(self, result, _Where, _Val);
		return result;
	}

	private static unsafe wstring* MoveAssignString(wstring* self, wstring* _Right)
	{
		// The self check is needed because FreeString empties self before MoveString reads from
		// _Right; assigning a string to itself would otherwise lose its text.
		if (self != _Right)
		{
			FreeString(self, true, 0uL);
			MoveString(self, _Right);
		}
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool ItemIteratorsEqual(aeo* self, aeo* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	private static unsafe aeo* IncrementConstItemIterator(aeo* self)
	{
		*(long*)self += 80L;
		return self;
	}

	private static unsafe CSavXml.XmlItem* DereferenceConstItemIterator(aeo* self)
	{
		return *(CSavXml.XmlItem**)self;
	}

	private static unsafe aen* RetreatItemIterator(aen* self, long _Off)
	{
		*(long*)self -= _Off * 80;
		return self;
	}

	private static unsafe aen* AdvanceItemIterator(aen* self, long _Off)
	{
		*(long*)self += _Off * 80L;
		return self;
	}

	private static unsafe aen* DecrementItemIterator(aen* self)
	{
		*(long*)self -= 80L;
		return self;
	}

	private static unsafe aen* InitItemIterator(aen* self, CSavXml.XmlItem* _Parg, _Container_base0* _Pvector)
	{
		*(long*)self = (nint)_Parg;
		return self;
	}

	private static unsafe CSavXml.XmlItem** GetItemStorage(aew* self)
	{
		// The storage block is read as its own first field, the pointer to the first item, so the
		// cast needs that field at offset 0.
		return (CSavXml.XmlItem**)self;
	}

	private static unsafe CSavXml.XmlItem** GetItemStorageAlt(aew* self)
	{
		return (CSavXml.XmlItem**)self;
	}

	private static unsafe aex* GetStorageView(aew* self)
	{
		return (aex*)self;
	}

	private static unsafe aey* GetAllocatorView(aew* self)
	{
		return (aey*)self;
	}

	private static unsafe void OrphanItemRange(ItemVector* self, CSavXml.XmlItem* first, CSavXml.XmlItem* last)
	{
	}

	private static unsafe void FreeContainerProxy(mn* self, ni* _Al)
	{
	}

	private static unsafe aex* GetPairStorageView(afa* self)
	{
		return (aex*)self;
	}

	private static unsafe aey* GetPairAllocatorView(afa* self)
	{
		return (aey*)self;
	}

	private static unsafe void VerifyItemIteratorPair(aeo* self, aeo* other)
	{
	}

	private static unsafe aeo* AdvanceConstItemIterator(aeo* self, long _Off)
	{
		*(long*)self += _Off * 80L;
		return self;
	}

	private static unsafe aeo* DecrementConstItemIterator(aeo* self)
	{
		*(long*)self -= 80L;
		return self;
	}

	private static unsafe aeo* InitConstItemIterator(aeo* self, CSavXml.XmlItem* _Parg, _Container_base0* _Pvector)
	{
		*(long*)self = (nint)_Parg;
		return self;
	}

	private static unsafe void DeallocateItems(aey* self, CSavXml.XmlItem* _Ptr, ulong _Count)
	{
		// The byte count comes from _Count items of 80 bytes each, so _Count must equal the count
		// used when AllocateItems made the block.
		Deallocate(_Ptr, _Count, 80uL);
	}

	private static unsafe aex* GetStorageViewAlt(aew* self)
	{
		return (aex*)self;
	}

	private static unsafe void ReleaseItemStorage(aew* self)
	{
	}

	private static unsafe ulong GetItemsMaxSize(ItemVector* self)
	{
		// 230584300921369395 × 80 = 18446744073709551600, just under 2^64, so a request up to this
		// count multiplied by the 80-byte item size still fits in a 64-bit byte count.
		return 230584300921369395uL;
	}

	private static unsafe StringIterator* InitStringIterator(StringIterator* self, char* _Parg, _Container_base0* _Pstring)
	{
		*(long*)self = (nint)_Parg;
		return self;
	}

	private static unsafe char* PassCharPointer(ni* self, char* _Val)
	{
		return _Val;
	}

	private static unsafe char* ForwardCharPointer(char* _Val)
	{
		return _Val;
	}

	private static unsafe aex* GetPairStorageViewAlt(afa* self)
	{
		return (aex*)self;
	}

	private static unsafe ulong GetAllocatorMaxSize(aey* self, _Nil unused)
	{
		return 230584300921369395uL;
	}

	private static unsafe CSavXml.XmlItem* AllocateItems(aey* self, ulong _Count)
	{
		// Allocates room for _Count items of 80 bytes; the memory is not initialized, so each slot
		// needs one of the construct routines before use.
		return (CSavXml.XmlItem*)Allocate(_Count, 80uL, true);
	}

	private static unsafe aey* GetAllocatorViewAlt(aew* self)
	{
		return (aey*)self;
	}

	private static unsafe void DeallocateItemsAlt(afc* self, CSavXml.XmlItem* _Ptr, ulong _Count)
	{
		Deallocate(_Ptr, _Count, 80uL);
	}

	private static unsafe ConstStringIterator* InitConstStringIterator(ConstStringIterator* self, char* _Parg, _Container_base0* _Pstring)
	{
		*(long*)self = (nint)_Parg;
		return self;
	}

	private static unsafe aey* GetPairAllocatorViewAlt(afa* self)
	{
		return (aey*)self;
	}

	private static unsafe ulong GetAllocatorMaxSizeAlt(afc* _Al)
	{
		return 230584300921369395uL;
	}

	private static unsafe CSavXml.XmlItem* AllocateItemsAlt(afc* self, ulong _Count)
	{
		return (CSavXml.XmlItem*)Allocate(_Count, 80uL, true);
	}

	private static unsafe ulong GetAllocatorMaxSizeOf(afc* self)
	{
		return 230584300921369395uL;
	}

	private static unsafe CSavXml.XmlItem* AddressOfItem(CSavXml.XmlItem* _Val)
	{
		return _Val;
	}

	private static unsafe CSavXml.XmlItem* UnwrapItemPointer(CSavXml.XmlItem* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// A null target is treated as nothing to build and still counts as success. The finally block
	/// releases the target only when CopyItem throws, because the flag is set only after CopyItem returns.
	/// </summary>
	private static unsafe void ConstructItem(aey* self, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			// CopyItem fills the already allocated slot at _Ptr from source; _Ptr is not allocated
			// here.
			CopyItem(_Ptr, source);
			flag = true;
			return;
		}
		finally
		{
			if (!flag)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	/// <summary>
	/// Follows the same null and release rules as ConstructItem.
	/// </summary>
	private static unsafe void ConstructItemFromValue(aey* self, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			CopyItem(_Ptr, source);
			flag = true;
			return;
		}
		finally
		{
			if (!flag)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	private static unsafe CSavXml.XmlItem* ForwardItemArgument(CSavXml.XmlItem* _Arg)
	{
		return _Arg;
	}

	private static unsafe CSavXml.XmlItem* ForwardItemValue(CSavXml.XmlItem* _Val)
	{
		return _Val;
	}

	private static unsafe CSavXml.XmlItem* MoveItemArgument(CSavXml.XmlItem* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Unlike the constructors that guard with try/finally, nothing is released here if CopyItem fails.
	/// </summary>
	private static unsafe void ConstructItemIfPresent(aey* self, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		if (_Ptr != null)
		{
			CopyItem(_Ptr, source);
		}
	}

	private static unsafe void SwapAllocators(ni* _Left, ni* _Right)
	{
	}

	private static unsafe CSavXml.XmlItem* UninitializedCopyItems(ItemVector* self, CSavXml.XmlItem* _First, CSavXml.XmlItem* _Last, CSavXml.XmlItem* _Ptr)
	{
		// Copies the items in [_First, _Last) into raw memory starting at _Ptr, using the vector
		// itself as the allocator view, and returns what CopyItems returns.
		return CopyItems(_First, _Last, _Ptr, (aey*)self);
	}

	private static unsafe char* ForwardCharValue(char* _Val)
	{
		return _Val;
	}

	private static unsafe aey* GetItemAllocator(aey* self)
	{
		return self;
	}

	private static unsafe afc* GetItemAllocatorAlt(afc* self)
	{
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool StringIteratorsEqual(ConstStringIterator* self, ConstStringIterator* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	private static unsafe long StringIteratorDistance(ConstStringIterator* self, ConstStringIterator* _Right)
	{
		// The addresses are subtracted in bytes and shifted right by one because each character
		// takes 2 bytes: iterators 10 bytes apart are 5 characters apart. The sign shows which
		// iterator comes first.
		return *(long*)self - *(long*)_Right >> 1;
	}

	private static unsafe long StringIteratorDistanceFrom(StringIterator* self, ConstStringIterator* _Right)
	{
		return *(long*)self - *(long*)_Right >> 1;
	}

	private static unsafe char* DereferenceStringIterator(StringIterator* self)
	{
		return *(char**)self;
	}

	private static unsafe void VerifyStringIteratorPair(ConstStringIterator* self, ConstStringIterator* other)
	{
	}

	private static unsafe char* DereferenceConstStringIterator(ConstStringIterator* self)
	{
		return *(char**)self;
	}

	private static unsafe int TranslateOpenMode(aff* self, int _Mode)
	{
		int num;
		// Bit 1 of _Mode picks a starting value of 0, otherwise the result starts at 4. Example:
		// _Mode 1 gives 0 and then gains 2 because bit 2 is clear, so 2 comes back; _Mode 3 gives
		// 0; _Mode 2 gives 4.
		if ((_Mode & 1) != 0)
		{
			num = 0;
		}
		else
		{
			num = 4;
		}
		if ((_Mode & 2) == 0)
		{
			num |= 2;
		}
		// Bit 8 passes through unchanged and bit 4 moves up to 16, so _Mode 5 gives 0 | 2 | 16 =
		// 18.
		if ((_Mode & 8) != 0)
		{
			num |= 8;
		}
		if ((_Mode & 4) != 0)
		{
			num |= 16;
		}
		return num;
	}

	private static unsafe CSavXml.XmlItem* ForwardItemArgumentAlt(CSavXml.XmlItem* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same null and release rules as ConstructItem, with the allocator argument not read.
	/// </summary>
	private static unsafe void ConstructItemWithAllocator(afc* _Al, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			CopyItem(_Ptr, source);
			flag = true;
			return;
		}
		finally
		{
			if (!flag)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	private static unsafe CSavXml.XmlItem* MoveItemArgumentAlt(CSavXml.XmlItem* _Arg)
	{
		return _Arg;
	}

	private static unsafe void ConstructItemFromValueWithAllocator(afc* _Al, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			CopyItem(_Ptr, source);
			flag = true;
			return;
		}
		finally
		{
			if (!flag)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	private static unsafe void ConstructItemIfPresentWithAllocator(afc* _Al, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		if (_Ptr != null)
		{
			CopyItem(_Ptr, source);
		}
	}

	private static unsafe void SwapAllocators(ni* _Left, ni* _Right, acf tag)
	{
	}

	private static unsafe ni* AssignAllocator(ni* self, ni* _Right)
	{
		return self;
	}

	private static unsafe void CopyConstructItem(afc* self, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			CopyItem(_Ptr, source);
			flag = true;
			return;
		}
		finally
		{
			if (!flag)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	private static unsafe void MoveConstructItem(afc* self, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		bool flag = false;
		try
		{
			if (_Ptr == null)
			{
				flag = true;
				return;
			}
			CopyItem(_Ptr, source);
			flag = true;
			return;
		}
		finally
		{
			if (!flag)
			{
				delete(_Ptr, _Ptr);
			}
		}
	}

	/// <summary>
	/// Stores the raw address into the iterator and returns it, for code that rebuilds an iterator
	/// from a pointer.
	/// </summary>
	private static unsafe aen* SetItemIterator(aen* _Iter, CSavXml.XmlItem* _Right)
	{
		*(long*)_Iter = (nint)_Right;
		return _Iter;
	}

	private static unsafe void CopyConstructItemIfPresent(afc* self, CSavXml.XmlItem* _Ptr, CSavXml.XmlItem* source)
	{
		if (_Ptr != null)
		{
			CopyItem(_Ptr, source);
		}
	}

	private static unsafe void DestroyItem(aey* self, CSavXml.XmlItem* _Ptr)
	{
		// Frees only the strings the item owns; its 80-byte slot stays allocated and is released
		// later through DeallocateItems.
		FreeItemStrings(_Ptr);
	}

	private static unsafe CSavXml.XmlItem* PassItemSource(CSavXml.XmlItem* _Src)
	{
		return _Src;
	}

	private static unsafe CSavXml.XmlItem** StoreItemPointer(CSavXml.XmlItem** _Dest, CSavXml.XmlItem* _Src)
	{
		*(long*)_Dest = (nint)_Src;
		return _Dest;
	}

	private static unsafe CSavXml.XmlItem* GetItemIteratorPointer(aen* self)
	{
		return *(CSavXml.XmlItem**)self;
	}

	private static unsafe aen* AssignItemIterator(aen* self, CSavXml.XmlItem* _Right)
	{
		*(long*)self = (nint)_Right;
		return self;
	}

	private static unsafe void DestroyItemWithAllocator(afc* _Al, CSavXml.XmlItem* _Ptr)
	{
		FreeItemStrings(_Ptr);
	}

	private static unsafe void DestroyItemAlt(afc* self, CSavXml.XmlItem* _Ptr)
	{
		FreeItemStrings(_Ptr);
	}

	private static unsafe void* DeleteItem(CSavXml.XmlItem* item, uint flags)
	{
		// The item's strings are always freed; the 80-byte block itself is released only when bit
		// 1 of flags is set.
		FreeItemStrings(item);
		if ((flags & 1u) != 0)
		{
			delete(item, 80uL);
		}
		// The same address comes back whether or not it was freed, so when bit 1 was set the
		// caller must not read through it.
		return item;
	}

	private static unsafe void SwapItems(CSavXml.XmlItem* _Left, CSavXml.XmlItem* _Right)
	{
		ExchangeItems(_Left, _Right);
	}

	private static unsafe ushort NotEndOfFile(ushort* _Meta)
	{
		// Any value except the 0xFFFF end marker from EndOfFile passes through unchanged; the
		// marker becomes 0.
		ushort num = *_Meta;
		if (num != ushort.MaxValue)
		{
			return num;
		}
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U2)]
	private static unsafe char ToCharType(ushort* _Meta)
	{
		return (char)(*_Meta);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool CharsEqual(char* _Left, char* _Right)
	{
		// Characters are compared as raw 16-bit code units, with no case or culture rules.
		return *(ushort*)_Left == *(ushort*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool IntTypesEqual(ushort* _Left, ushort* _Right)
	{
		return *_Left == *_Right;
	}

	private static unsafe ushort ToIntType(char* _Ch)
	{
		return *(ushort*)_Ch;
	}

	private static ushort EndOfFile()
	{
		return ushort.MaxValue;
	}

	private static unsafe wstring* ForwardString(wstring* _Arg)
	{
		return _Arg;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool ProxyAllocatorsEqual(nm* left, nm* right)
	{
		// The allocator comparisons always report equal, so memory taken through one allocator
		// view can be released through another.
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool AllocatorsEqual(ni* _Left, ni* _Right)
	{
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool AllocatorsDiffer(ni* _Left, ni* _Right)
	{
		return false;
	}

	private static unsafe void PropagateAllocator(ni* left, ni* right, bf tag)
	{
	}

	private static unsafe void PropagateAllocator(ni* _Left, ni* _Right)
	{
	}

	private static unsafe void AllocateContainerProxy(mn* self, ni* _Al)
	{
	}

	private static unsafe wstring* AssignString(wstring* self, wstring* _Right)
	{
		// Passes offset 0 and the largest possible count, so the whole of _Right is requested;
		// unlike CopyAssignString there is no self check here.
		return AssignSubstring(self, _Right, 0uL, ulong.MaxValue);
	}

	private static unsafe wstring* CopyAssignString(wstring* self, wstring* _Right)
	{
		if (self != _Right)
		{
			AssignSubstring(self, _Right, 0uL, ulong.MaxValue);
		}
		return self;
	}

	private static unsafe int RunScript(int OneShot, PathHeader** Path, ObjectMapEntry* VehicleID)
	{
		// The script is continued only when StartScriptCommand reports 1; any other code is
		// returned as it is and ContinueScript is not called.
		int num = StartScriptCommand(CurrentDrawingSettingsPtr());
		if (num == 1)
		{
			num = ContinueScript(OneShot, Path, VehicleID);
		}
		return num;
	}

	private static int JigDefaultOptionNumber()
	{
		return 1;
	}

	private static unsafe int StartJigPrompt(int ResourceID, int* OptionNumber, char* KeyWords, char* Prompt)
	{
		// Each pointer is checked separately: a non-null KeyWords is cleared to an empty string,
		// and a null Prompt means no resource text is loaded.
		if (KeyWords != null)
		{
			*KeyWords = '\0';
		}
		if (Prompt != null)
		{
			// The resource text is loaded with 250 passed as the length, so Prompt must point to
			// at least that many characters.
			GetString(ResourceID, Prompt, 250, null, IntPtr.Zero, null, null);
		}
		*OptionNumber = 1;
		return 1;
	}

	private static int _impStartUndoBlock()
	{
		// EndUndoBlock is called before MarkSubCommandForUndo(0), and the function reports 1
		// whatever either call does.
		EndUndoBlock();
		MarkSubCommandForUndo(0);
		return 1;
	}

	private static unsafe char* AcadCharToChar(char* Value, char* Buffer)
	{
		// lstrcpyW takes no length, so a non-null Buffer must be large enough for all of Value and
		// its terminator. Value, not Buffer, is returned either way.
		if (Buffer != null)
		{
			lstrcpyW(Buffer, Value);
		}
		return Value;
	}

	private static unsafe char* CharToAcadChar(char* Value, char* Buffer)
	{
		if (Buffer != null)
		{
			lstrcpyW(Buffer, Value);
		}
		return Value;
	}

	private static int _impFlushCADTempGraphics()
	{
		return FlushCADGraphics();
	}

	private static unsafe int _impDropCADTempGraphics()
	{
		// A null entity with mode 0 asks acedRedraw to redraw the whole display, which clears
		// temporary graphics; 1 is then returned regardless.
		acedRedraw(null, 0);
		return 1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool ValidateAlignmentType(AcDbObjectId* AlignmentId, int RequiredAlignmentType)
	{
		// Any negative RequiredAlignmentType means no type is required, so every alignment passes
		// without GetAlignmentType being called.
		if (RequiredAlignmentType < 0)
		{
			return true;
		}
		return GetAlignmentType(AlignmentId) == RequiredAlignmentType;
	}

	private static unsafe ObjectId GetCreateAlignmentStyleID(CivilDocument CDOC, Transaction tr, char* Name)
	{
		ObjectId objectId = ObjectId.Null;
		AlignmentStyleCollection alignmentStyles = CDOC.Styles.AlignmentStyles;
		try
		{
			// The indexer throws when no style has this name, and that exception is the signal to
			// create the style.
			objectId = alignmentStyles[new string(Name)];
		}
		catch (Exception)
		{
			try
			{
				objectId = alignmentStyles.Add(new string(Name));
				// The new style is opened for read and then upgraded, so each setting below is
				// written under a write open; DowngradeOpen returns it to read once the settings
				// are done.
				AlignmentStyle obj = (AlignmentStyle)tr.GetObject(objectId, OpenMode.ForRead);
				obj.UpgradeOpen();
				// In both model and plan views, display types 3, 4, 5 and 20 are hidden and types
				// 0, 1 and 2 are shown.
				obj.GetDisplayStyleModel((AlignmentDisplayStyleType)3).Visible = false;
				obj.GetDisplayStylePlan((AlignmentDisplayStyleType)3).Visible = false;
				obj.GetDisplayStyleModel((AlignmentDisplayStyleType)1).Visible = true;
				obj.GetDisplayStylePlan((AlignmentDisplayStyleType)1).Visible = true;
				obj.GetDisplayStyleModel((AlignmentDisplayStyleType)0).Visible = true;
				obj.GetDisplayStylePlan((AlignmentDisplayStyleType)0).Visible = true;
				obj.GetDisplayStyleModel((AlignmentDisplayStyleType)2).Visible = true;
				obj.GetDisplayStylePlan((AlignmentDisplayStyleType)2).Visible = true;
				obj.GetDisplayStyleModel((AlignmentDisplayStyleType)4).Visible = false;
				obj.GetDisplayStylePlan((AlignmentDisplayStyleType)4).Visible = false;
				obj.GetDisplayStyleModel((AlignmentDisplayStyleType)5).Visible = false;
				obj.GetDisplayStylePlan((AlignmentDisplayStyleType)5).Visible = false;
				obj.GetDisplayStyleModel((AlignmentDisplayStyleType)20).Visible = false;
				obj.GetDisplayStylePlan((AlignmentDisplayStyleType)20).Visible = false;
				obj.EnableRadiusSnap = true;
				obj.DowngradeOpen();
			}
			catch (Exception)
			{
				// Any failure while adding or setting up the style makes the function return
				// ObjectId.Null, so callers must check for it.
				objectId = ObjectId.Null;
			}
		}
		return objectId;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static bool SetCivil3DLabelVisibility([MarshalAs(UnmanagedType.U1)] bool Visable)
	{
		bool result = false;
		CivilDocument activeDocument = CivilApplication.ActiveDocument;
		if (activeDocument != null)
		{
			// The result is the visibility before the call: true when labels were visible.
			// Example: visible labels with Visable false are hidden and true is returned, so a
			// caller can restore them later.
			if (activeDocument.Styles.LabelStyles.DefaultLabelStyle.Label.Visibility.Value)
			{
				result = true;
				if (!Visable)
				{
					activeDocument.Styles.LabelStyles.DefaultLabelStyle.Label.Visibility.Value = false;
				}
			}
			else if (Visable)
			{
				activeDocument.Styles.LabelStyles.DefaultLabelStyle.Label.Visibility.Value = true;
			}
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool ExtractPLineFromCivil3DFeatureLine(AcDbObjectId* FeatureLineId, sPLine* PLine)
	{
		return false;
	}

	private static unsafe int CompareWithCString(AcString* text, ew* csw)
	{
		// The raw characters of csw are compared against text, and the sign of the result follows
		// CompareAcString with text as its first argument.
		char* buf = GetCStringData((ex*)csw);
		return CompareAcString(text, buf);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool CStringMatches(ew* csw, AcString* acs)
	{
		char* buf = GetCStringData((ex*)csw);
		// A match means CompareAcString returned exactly 0.
		return CompareAcString(acs, buf) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static unsafe bool FeatureLineJigIsReady(vspaFeatureLineSelectJig* jig)
	{
		return true;
	}

	private static unsafe int ExtractProfileData(DrawingSettings* Dwg, AcDbObjectId* id, LinkedList* FollowPts, double* ScalingFactor, bool* ScalingError, bool* MultipleViewsError)
	{
		return -1;
	}

	private static unsafe void DisplayCADTicks(char* Name, char* Units, int Total, int Value)
	{
	}

	private static unsafe void DestroyApplication(CC3d181_ARXApp* app)
	{
	}

	private static unsafe CRuntimeClass* GetRuntimeClassPointer(afr* self)
	{
		// Reads the pointer stored in the first field of self.
		return *(CRuntimeClass**)self;
	}

	private static unsafe COleObjectFactory* GetObjectFactoryPointer(afs* self)
	{
		return *(COleObjectFactory**)self;
	}

	private static unsafe void* GetListHead(CSimpleList* list)
	{
		return *(void**)list;
	}

	private static unsafe void* AllocateMemory(ulong nSize)
	{
		// Memory from AllocateMemory must be released with FreeMemory so that the matching new and
		// delete are used.
		return @new(nSize);
	}

	private static unsafe void FreeMemory(void* p)
	{
		delete(p);
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage01(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage02(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage03(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage04(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage05(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage06(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage07(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage08(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage09(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage10(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage11(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage12(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage13(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static unsafe AcRx.AppRetCode HandleAppMessage14(AcRxDbxApp* app, void* pkt)
	{
		return AcRx.AppRetCode.kRetOK;
	}

	private static void RegisterExitCleanup()
	{
		// Registers OnExitCleanup with _atexit_m, so it runs at process exit.
		_atexit_m(OnExitCleanup);
	}

	private static void OnExitCleanup()
	{
	}

	private static unsafe void DestroyExtensionModule(CAcExtensionModule* module)
	{
	}

	private static unsafe CTidyUp* ConstructTidyUp(CTidyUp* tidyUp)
	{
		return tidyUp;
	}

	private static unsafe void DestroyTidyUp(CTidyUp* tidyUp)
	{
	}

	private static void RegisterSecondExitCleanup()
	{
		_atexit_m(OnSecondExitCleanup);
	}

	private static void OnSecondExitCleanup()
	{
	}

	private static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		// This always throws; it bundles the primary failure and the nested one so that neither is
		// lost.
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	private static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	private static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	private static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	private static bool __scrt_is_safe_for_managed_code()
	{
		// In the DllMain reason convention, 0 is process detach and 1 is process attach, so only
		// later reasons count as suitable for running managed code.
		return __scrt_native_dllmain_reason > 1u;
	}

	[System.Security.SecuritySafeCritical]
	private static unsafe int DefaultDomainCallback(void* cookie)
	{
		GC.KeepAlive(2147483647);
		return 0;
	}

	[System.Security.SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// Initialization is pending when a per-process part exists and is not yet initialized, or
		// when a native part exists, is not initialized, and native startup has not begun.
		return (HasPerProcess() && !InitializedPerProcess) || (HasNative() && !InitializedNative && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsManagedApp()
	{
		return ManagedApp;
	}

	private static void ResetInitializedCounterA()
	{
		// The Reset routines below return the counters, flag and progress markers to their start
		// values, zero, false and NotStarted.
		InitializedCounterA = 0;
	}

	private static void ResetInitializedCounterB()
	{
		InitializedCounterB = 0;
	}

	private static void ResetInitializedFlag()
	{
		InitializedFlag = false;
	}

	private static void ResetProgressA()
	{
		ProgressA = Progress.NotStarted;
	}

	private static void ResetProgressB()
	{
		ProgressB = Progress.NotStarted;
	}

	private static void ResetProgressC()
	{
		ProgressC = Progress.NotStarted;
	}

	private static void ResetProgressD()
	{
		ProgressD = Progress.NotStarted;
	}

	[System.Security.SecuritySafeCritical]
	private static unsafe void InitializeDefaultAppDomain(LanguageSupport* support)
	{
		// The stage message is recorded before the call it describes, in the same order
		// InitializeUninitializer uses for the unload registration.
		SetErrorMessage((aft*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		DoCallBackInDefaultDomain();
	}

	[System.Security.SecurityCritical]
	[System.Diagnostics.DebuggerStepThrough]
	private static unsafe void InitializeUninitializer(LanguageSupport* support)
	{
		SetErrorMessage((aft*)support, "The C++ module failed to load during registration for the unload events.\n");
		// Registers DomainUnload so that it runs when the domain unloads.
		RegisterModuleUninitializer(DomainUnload);
	}

	[System.Security.SecurityCritical]
	private static void OnAppExit()
	{
		// Hands exit handling to _app_exit_callback.
		_app_exit_callback();
	}
}
