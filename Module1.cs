/*
 * Low-level helpers that work on raw structure pointers with a 32-bit layout: pointer fields are
 * stored as 4-byte ints, and members are reached by fixed byte offsets. They cover a growable byte
 * buffer, a critical-section mutex with a lock guard, and the Grisu-style number-to-text helpers
 * of the nlohmann JSON library (diyfp arithmetic, digit counting, last-digit rounding, exponent
 * writing). They also cover accessors, iterators, constructors and destructors for container and
 * JSON value layouts. Most routines only read or write a field and hand the rest to other routines
 * of the program. Objects are set up by a Construct call, used through accessors, and torn down by
 * Destroy or ScalarDelete.
 */
using System.Runtime.InteropServices;

internal partial class Module1 {
	/// <summary>
	/// Makes sure the buffer can hold sz bytes, growing to one and a half times the request, so sz
	/// = 10 gives a capacity of 15. It returns true at once when the current capacity already
	/// suffices, without touching the block.
	/// </summary>
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Reserve(MemBuffer* self, int sz) {
		if (self->m_capacity >= sz) {
			return true;
		}
		int newCapacity = sz * 3 / 2;
		self->m_capacity = newCapacity;
		// m_capacity is raised before the realloc call, so the failure branch below must reset it
		// to keep capacity consistent with the (emptied) contents.
		void* grown = realloc(self->m_sz, (uint)newCapacity);
		if (grown != null) {
			self->m_sz = (sbyte*)grown;
			return true;
		}
		// A failed realloc leaves the old block in place and still owned by m_sz; the buffer is
		// emptied all the same.
		self->m_size = 0;
		self->m_capacity = 0;
		return false;
	}
	internal unsafe static int Size(MemBuffer* self) => self->m_size;
	/// <summary>
	/// Reads the signed byte at byte offset 4 of the buffer structure directly, not through a named
	/// field.
	/// </summary>
	internal unsafe static sbyte HeadByte(MemBuffer* self) => *(sbyte*)((sbyte*)(self) + 4);
	/// <summary>
	/// Allocates 24 bytes for a Win32 critical section, stores its address in the first 4 bytes of
	/// the mutex and initializes it. Lock, Unlock, Destroy and the guard all read that stored
	/// address, so this must run first.
	/// </summary>
	internal unsafe static mutex* Construct(mutex* self) {
		void* section = malloc(24);
		*(int*)self = (int)section;
		InitializeCriticalSection((_RTL_CRITICAL_SECTION*)section);
		return self;
	}
	internal unsafe static void Destroy(mutex* self) {
		// The critical section is deleted before its memory is freed; the reverse order would hand
		// DeleteCriticalSection a released block.
		DeleteCriticalSection(*(int*)self);
		free(*(int*)self);
	}
	internal unsafe static void Lock(mutex* self) => EnterCriticalSection(*(int*)self);
	internal unsafe static void Unlock(mutex* self) => LeaveCriticalSection(*(int*)self);
	/// <summary>
	/// Records the mutex address in the guard's first int and enters the mutex's critical section
	/// immediately, so the lock is held from construction on.
	/// </summary>
	internal unsafe static mutexGuard* Construct(mutexGuard* self, mutex* rMutex) {
		*(int*)self = (int)rMutex;
		EnterCriticalSection(*(int*)rMutex);
		return self;
	}
	/// <summary>
	/// Passes the field at byte offset 116 of the AppAnal object, together with the version text,
	/// to fgc.
	/// </summary>
	internal unsafe static void SetVersion(AppAnal* self, sbyte* version) {
		fgc((std.ga*)((sbyte*)(self) + 116), version);
	}
	/// <summary>
	/// Returns self without copying any member from other, so assignment leaves the target
	/// unchanged.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	internal unsafe static std.gc* AssignFrom(std.gc* self, std.gc* other) => self;
	/// <summary>
	/// Each exception type's destructor below forwards to flq on its std.exception base; none has
	/// cleanup of its own.
	/// </summary>
	internal unsafe static void Destroy(std.bad_cast* self) => flq((std.exception*)self);
	internal unsafe static void Destroy(std.bad_weak_ptr* self) => flq((std.exception*)self);
	/// <summary>
	/// The base needs no cleanup of its own, and GetDeleter reports no deleter for any requested
	/// type.
	/// </summary>
	internal unsafe static void Destroy(std._Ref_count_base* self) {
	}
	internal unsafe static void* GetDeleter(std._Ref_count_base* self, type_info* type) => null;
	/// <summary>
	/// Both counts start at one: the use count stands for the first owner, and the weak count holds
	/// one reference on behalf of all shared owners together.
	/// </summary>
	internal unsafe static std._Ref_count_base* Construct(std._Ref_count_base* self) {
		self->_Uses = 1;
		self->_Weaks = 1;
		return self;
	}
	internal unsafe static void Destroy(std.runtime_error* self) => flq((std.exception*)self);
	internal unsafe static void Destroy(std.range_error* self) => flq((std.exception*)self);
	internal unsafe static void Destroy(std._System_error* self) => flq((std.exception*)self);
	internal unsafe static void Destroy(std.system_error* self) => flq((std.exception*)self);
	internal unsafe static void Destroy(std.ios_base.failure* self) => flq((std.exception*)self);
	/// <summary>
	/// The unsigned significand is stored in a signed field; the bit pattern is kept as-is, and the
	/// multiply routine casts it back to ulong.
	/// </summary>
	internal unsafe static nlohmann.detail.dtoa_impl.diyfp* DiyFpInit(nlohmann.detail.dtoa_impl.diyfp* self, ulong f_, int e_) {
		self->f = (long)f_;
		self->e = e_;
		return self;
	}
	/// <summary>
	/// The result keeps x's exponent, so the difference is only meaningful when x and y share the
	/// same exponent and x's significand is not smaller than y's.
	/// </summary>
	internal unsafe static nlohmann.detail.dtoa_impl.diyfp* DiyFpSubtract(nlohmann.detail.dtoa_impl.diyfp* self, nlohmann.detail.dtoa_impl.diyfp* x, nlohmann.detail.dtoa_impl.diyfp* y) {
		self->f = x->f - y->f;
		self->e = x->e;
		return self;
	}

	/// <summary>
	/// Computes the upper 64 bits of the 128-bit product of the two significands, rounded to
	/// nearest, by splitting each into 32-bit halves. Because the low 64 bits are dropped, the
	/// exponent grows by 64.
	/// </summary>
	internal unsafe static nlohmann.detail.dtoa_impl.diyfp* DiyFpMultiply(nlohmann.detail.dtoa_impl.diyfp* self, nlohmann.detail.dtoa_impl.diyfp* x, nlohmann.detail.dtoa_impl.diyfp* y) {
		ulong crossLowHigh, crossHighLow, yHigh, yLow, yBits, xHigh, xLow;
		ulong xBits = (ulong)x->f;
		xLow = xBits & 0xffffffff;
		xHigh = xBits >> 32;
		yBits = (ulong)y->f;
		yLow = yBits & 0xffffffff;
		yHigh = yBits >> 32;
		// The two cross products each straddle the 64-bit boundary, so their low halves join the
		// middle sum and their high halves go straight into the result.
		crossHighLow = yHigh * xLow;
		crossLowHigh = yLow * xHigh;
		// The middle sum gathers the carry from the low product and the low halves of the cross
		// terms; adding 0x80000000 before the 32-bit shift rounds half up. Example: x.f = y.f =
		// 2^63 gives halves 2^31 and 0, all cross terms 0, a middle sum that shifts to 0, and f =
		// 2^31 * 2^31 = 2^62. That matches 2^126 = 2^62 * 2^64.
		self->f = (long)(((yLow * xLow >> 32) + (crossLowHigh & 0xffffffff) + (crossHighLow & 0xffffffff) + 0x80000000 >> 32) + yHigh * xHigh + (crossLowHigh >> 32) + (crossHighLow >> 32));
		self->e = y->e + x->e + 64;
		return self;
	}
	/// <summary>
	/// Shifts the significand left so the exponent becomes target_exponent while the value is kept.
	/// Example: e = -50, target -60 shifts by 10, multiplying f by 1024. The caller must ensure x.e
	/// is at least the target and that no set bits are shifted out; C# also masks a long shift
	/// count to its low six bits.
	/// </summary>
	internal unsafe static nlohmann.detail.dtoa_impl.diyfp* DiyFpNormalizeTo(nlohmann.detail.dtoa_impl.diyfp* self, nlohmann.detail.dtoa_impl.diyfp* x, int target_exponent) {
		self->f = x->f << x->e - target_exponent;
		self->e = target_exponent;
		return self;
	}
	/// <summary>
	/// Returns the number of decimal digits in n and writes the largest power of ten not above n.
	/// Example: n = 12345 gives 10000 and 5. n = 0 falls through to 1 and 1, so the result is never
	/// zero.
	/// </summary>
	internal unsafe static int FindLargestPow10(uint n, uint* pow10) {
		if (n >= 1000000000) {
			*(int*)pow10 = 1000000000;
			return 10;
		}
		if (n >= 100000000) {
			*(int*)pow10 = 100000000;
			return 9;
		}
		if (n >= 10000000) {
			*(int*)pow10 = 10000000;
			return 8;
		}
		if (n >= 1000000) {
			*(int*)pow10 = 1000000;
			return 7;
		}
		if (n >= 100000) {
			*(int*)pow10 = 100000;
			return 6;
		}
		if (n >= 10000) {
			*(int*)pow10 = 10000;
			return 5;
		}
		if (n >= 1000) {
			*(int*)pow10 = 1000;
			return 4;
		}
		if (n >= 100) {
			*(int*)pow10 = 100;
			return 3;
		}
		if (n >= 10) {
			*(int*)pow10 = 10;
			return 2;
		}
		*(int*)pow10 = 1;
		return 1;
	}
	/// <summary>
	/// Adjusts the last generated digit downward so the digits come closer to the exact value,
	/// staying inside the allowed window. Here rest is the current distance below the upper bound,
	/// and each step of ten_k corresponds to lowering buf[len - 1] by one.
	/// </summary>
	internal unsafe static void GrisuRound(sbyte* buf, int len, ulong dist, ulong delta, ulong rest, ulong ten_k) {
		// When rest is already at or past dist, nothing changes.
		if (rest < dist) {
			// The loop continues only while another step of ten_k still fits within delta, so the
			// digit never leaves the safe interval.
			while (delta - rest >= ten_k) {
				ulong next = rest + ten_k;
				// Stops before overshooting if the current point is at least as close to dist as
				// the next one would be. In unsigned arithmetic rest - dist + ten_k equals next -
				// dist. Example: dist 100, rest 70, ten_k 40 gives next 110; since 30 > 10 the
				// step is taken and the loop ends at 110.
				if (next >= dist && dist - rest <= rest - dist + ten_k) {
					break;
				}
				buf[len - 1]--;
				rest = next;
				if (rest >= dist) {
					break;
				}
			}
		}
	}
	/// <summary>
	/// Writes a signed decimal exponent with at least two digits and returns the position just past
	/// the last character; no terminator is written. Examples: -7 becomes "-07" and 308 becomes
	/// "+308".
	/// </summary>
	internal unsafe static sbyte* AppendExponent(sbyte* buf, int e) {
		if (e < 0) {
			e = -e;
			*buf = 45;
			buf += 1;
		} else {
			*buf = 43;
			buf += 1;
		}
		// Exponents below 10 get a leading '0', so the output always has at least two digits.
		if ((uint)e < 10) {
			*buf = 48;
			buf += 1;
			*buf = (sbyte)(e + 48);
			buf += 1;
		} else {
			uint tens, remainder, hundreds;
			if ((uint)e < 100) {
				uint firstDigit = (uint)e / 10;
				*buf = (sbyte)((int)firstDigit + 48);
				buf += 1;
				*buf = (sbyte)(e - (int)firstDigit * 10 + 48);
				buf += 1;
			} else {
				// The three-digit path splits e into a hundreds digit and a two-digit remainder,
				// as in 308 giving 3, then 0 and 8.
				hundreds = (uint)e / 100;
				*buf = (sbyte)((int)hundreds + 48);
				buf += 1;
				remainder = (uint)e - hundreds * 100;
				tens = remainder / 10;
				*buf = (sbyte)((int)tens + 48);
				buf += 1;
				*buf = (sbyte)((int)remainder - (int)tens * 10 + 48);
				buf += 1;
			}
		}
		return buf;
	}
	internal unsafe static void Destroy(std.gn* self) => cna((std.gs*)self);
	internal unsafe static void Destroy(std.gp* self) => cml((std.hh*)self);
	internal unsafe static std.gp* Construct(std.gp* self) {
		cmm((std.hh*)self);
		return self;
	}
	/// <summary>
	/// Has effect only while aud is false: it sets aue, clears the byte at offset 40 of the object,
	/// and then calls clo. The flag and byte are written before clo runs.
	/// </summary>
	internal unsafe static void Stop(AppAnal* self) {
		if (!aud) {
			aue = true;
			*(sbyte*)((sbyte*)(self) + 40) = 0;
			clo(self);
		}
	}
	internal unsafe static void Destroy(std.gs* self) => cna(self);
	/// <summary>
	/// Entries are 16 bytes apart, so _Pos 3 addresses byte offset 48. The caller must pass an
	/// index within the table.
	/// </summary>
	internal unsafe static nlohmann.detail.dtoa_impl.cached_power* CachedPowerAt(std.gt* self, uint _Pos) => (nlohmann.detail.dtoa_impl.cached_power*)((sbyte*)(self) + _Pos * 16);
	/// <summary>
	/// A JSON value keeps its type tag in its first byte and its payload eight bytes further on.
	/// cnd needs both to release the payload according to its type.
	/// </summary>
	internal unsafe static void Destroy(nlohmann.gr* self) => cnd((nlohmann.gr.json_value*)((sbyte*)(self) + 8), (nlohmann.detail.value_t)(*(byte*)self));
	/// <summary>
	/// Sets the tag to 0 and builds a null payload at offset 8, giving a value of the null kind.
	/// </summary>
	internal unsafe static nlohmann.gr* Construct(nlohmann.gr* self, void* nullPointer) {
		*(sbyte*)self = 0;
		cne((nlohmann.gr.json_value*)((sbyte*)(self) + 8), nlohmann.detail.value_t.@null);
		return self;
	}
	/// <summary>
	/// Element count is the second int of the layout.
	/// </summary>
	internal unsafe static uint Size(std.hg* self) => (uint)*(int*)((int*)(self) + 1);
	/// <summary>
	/// These gp members forward to the hh routines on the same address; Push first calls flf, as
	/// the hh Push does.
	/// </summary>
	internal unsafe static void Pop(std.gp* self) => coe((std.hh*)self);
	internal unsafe static void Push(std.gp* self, std.ga* _Val) {
		flf((std._Container_base12*)self);
		cpt((std.hh*)self, _Val);
	}
	internal unsafe static std.ga* Front(std.gp* self) => cog((std.hh*)self);
	/// <summary>
	/// The element count sits in the fifth int, at byte offset 16, matching SizeAddress on hh.
	/// </summary>
	internal unsafe static uint Size(std.gp* self) => (uint)*(int*)((int*)(self) + 4);
	internal unsafe static void Destroy(nlohmann.detail.hy* self) => crj((std.jv*)self);
	/// <summary>
	/// The Forward, Move and AddressOf overloads in this class return their argument unchanged;
	/// they exist only so pointer-typed call sites can pass values through.
	/// </summary>
	internal unsafe static sbyte** Forward(sbyte** _Arg) => _Arg;
	/// <summary>
	/// Replaces whatever j held with a string built by cyi from val.
	/// </summary>
	internal unsafe static void ToJson(nlohmann.gr* j, sbyte** val) {
		nlohmann.gr* value;
		value = (nlohmann.gr*)((sbyte*)(j) + 8);
		// The old payload is released using the old type tag, so this call must come before the
		// tag is overwritten with string; otherwise the old payload would be treated as a string.
		cnd((nlohmann.gr.json_value*)((sbyte*)(j) + 8), (nlohmann.detail.value_t)(*(byte*)j));
		*(nlohmann.detail.value_t*)j = nlohmann.detail.value_t.@string;
		*(int*)value = cyi(val);
	}
	internal unsafe static std.ga* Forward(std.ga* _Arg) => _Arg;
	internal unsafe static d.dg* Forward(d.dg* _Arg) => _Arg;
	/// <summary>
	/// Same replacement as the overload above, but cyl builds the string from a d.dg value.
	/// </summary>
	internal unsafe static void ToJson(nlohmann.gr* j, d.dg* val) {
		nlohmann.gr* value;
		value = (nlohmann.gr*)((sbyte*)(j) + 8);
		cnd((nlohmann.gr.json_value*)((sbyte*)(j) + 8), (nlohmann.detail.value_t)(*(byte*)j));
		*(nlohmann.detail.value_t*)j = nlohmann.detail.value_t.@string;
		*(int*)value = cyl(val);
	}
	internal unsafe static std.ga* Move(std.ga* _Arg) => _Arg;
	internal unsafe static std.gn* Forward(std.gn* _Arg) => _Arg;
	internal unsafe static std.ga* AddressOf(std.ga* _Val) => _Val;
	internal unsafe static std.gs* Construct(std.gs* self) {
		*(int*)((sbyte*)(self) + 36) = 0;
		return self;
	}
	/// <summary>
	/// The subtype flag is the byte at int offset 6 (byte 24) of the binary value.
	/// </summary>
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasSubtype(nlohmann.jd* self) => *(sbyte*)((int*)(self) + 6) != 0;
	/// <summary>
	/// Returns the 64-bit subtype stored at byte offset 16 when the flag byte is set.
	/// </summary>
	internal unsafe static ulong Subtype(nlohmann.jd* self) {
		long subtype;
		if (*(sbyte*)((int*)(self) + 6) != 0) {
			subtype = *((long*)(self) + 2);
		} else {
			// Without a subtype, -1 is returned, which becomes ulong.MaxValue after the cast.
			subtype = -1;
		}
		return (ulong)subtype;
	}

	/// <summary>
	/// Iterators of this type compare and hold only a raw byte pointer in their first int.
	/// </summary>
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.jf* self, std.jf* _Right) => *(int*)self != *(int*)_Right;
	/// <summary>
	/// Advances by exactly one byte, matching the byte-sized elements that Dereference returns.
	/// </summary>
	internal unsafe static std.jf* Increment(std.jf* self) {
		*(int*)self = *(int*)self + 1;
		return self;
	}
	internal unsafe static byte* Dereference(std.jf* self) => (byte*)*(int*)self;
	internal unsafe static void Destroy(std.hz* self) => crj((std.jv*)self);
	/// <summary>
	/// Takes both pointer fields from _Right and then zeroes them in _Right, so only one object
	/// holds the pair afterwards.
	/// </summary>
	internal unsafe static std.hz* MoveFrom(std.hz* self, std.hz* _Right) {
		*(int*)self = *(int*)_Right;
		*(int*)((sbyte*)(self) + 4) = *(int*)((sbyte*)(_Right) + 4);
		*(int*)_Right = 0;
		*(int*)((sbyte*)(_Right) + 4) = 0;
		return self;
	}
	/// <summary>
	/// The type checks compare the tag byte at offset 0 against the value_t enumeration.
	/// </summary>
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsObject(nlohmann.gr* self) => (nlohmann.detail.value_t)(*(byte*)self) == nlohmann.detail.value_t.@object;
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNull(nlohmann.gr* self) => (nlohmann.detail.value_t)(*(byte*)self) == nlohmann.detail.value_t.@null;
	/// <summary>
	/// The tag is written first and then the matching empty payload is built at offset 8 by cne.
	/// </summary>
	internal unsafe static nlohmann.gr* Construct(nlohmann.gr* self, nlohmann.detail.value_t v) {
		*(nlohmann.detail.value_t*)self = v;
		cne((nlohmann.gr.json_value*)((sbyte*)(self) + 8), v);
		return self;
	}
	/// <summary>
	/// Returns j unchanged and ignores old_capacity; SetParents and AssertInvariant below perform
	/// no work.
	/// </summary>
	internal unsafe static nlohmann.gr* SetParent(nlohmann.gr* self, nlohmann.gr* j, uint old_capacity) => j;
	internal unsafe static void SetParents(nlohmann.gr* self) {
	}
	internal unsafe static void AssertInvariant(nlohmann.gr* self, [System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)] bool check_parents) {
	}
	/// <summary>
	/// The byte range runs from the first int (begin) to the second int (end), half-open, so Back
	/// is end - 1 and the range is empty when both are equal.
	/// </summary>
	internal unsafe static std.jf* End(std.jh* self, std.jf* result) {
		*(int*)result = *(int*)((int*)(self) + 1);
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	internal unsafe static std.jf* Begin(std.jh* self, std.jf* result) {
		*(int*)result = *(int*)self;
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	/// <summary>
	/// When storage is present, passes begin and end to fgu, with end worked out from 4-byte
	/// elements (3 elements at 0x1000 end at 0x100C), then deletes the block. Both fields are
	/// zeroed either way, so a second call finds no storage and does nothing.
	/// </summary>
	internal unsafe static void Release(std.hg* self) {
		uint storage = (uint)(*(int*)self);
		if (storage != 0) {
			fgu(storage, *(int*)((int*)(self) + 1) * 4 + (int)storage);
			delete((void*)*(int*)self);
		}
		*(int*)((int*)(self) + 1) = 0;
		*(int*)self = 0;
	}
	/// <summary>
	/// The ji data part starts at the same address as hh, so the cast needs no offset.
	/// </summary>
	internal unsafe static std.ji* GetData(std.hh* self) => (std.ji*)self;
	internal unsafe static std.il* GetAllocator(std.hh* self) => fhd((std.im*)self);
	/// <summary>
	/// Calls flf first, then pops through coe until the size field reaches zero, and only then
	/// hands a nonzero map to crw.
	/// </summary>
	internal unsafe static void Clear(std.hh* self) {
		flf((std._Container_base12*)self);
		while (!(*(int*)((int*)(self) + 4) == 0)) {
			coe(self);
		}
		if (*(int*)((int*)(self) + 1) != 0) {
			crw(self);
		}
	}
	internal unsafe static void Push(std.hh* self, std.ga* _Val) {
		flf((std._Container_base12*)self);
		cpt(self, _Val);
	}
	/// <summary>
	/// In this layout the map sits at int 1, the offset at int 3 and the size at int 4, as the
	/// address accessors below show.
	/// </summary>
	internal unsafe static uint Size(std.hh* self) => (uint)*(int*)((int*)(self) + 4);
	[System.Runtime.CompilerServices.SpecialName]
	internal unsafe static std.il* AssignFrom(std.il* self, std.il* other) => self;
	/// <summary>
	/// Both pointer fields start out zero, the empty state that MoveConstructFrom also leaves
	/// behind in its source.
	/// </summary>
	internal unsafe static std.jv* Construct(std.jv* self) {
		*(int*)self = 0;
		*(int*)((sbyte*)(self) + 4) = 0;
		return self;
	}
	/// <summary>
	/// CallToJson and ConstructString repeat the ToJson steps: release by the old tag, set the tag
	/// to string, store the new string.
	/// </summary>
	internal unsafe static void CallToJson(nlohmann.detail.to_json_fn* self, nlohmann.gr* j, sbyte** val) {
		nlohmann.gr* value;
		value = (nlohmann.gr*)((sbyte*)(j) + 8);
		cnd((nlohmann.gr.json_value*)((sbyte*)(j) + 8), (nlohmann.detail.value_t)(*(byte*)j));
		*(nlohmann.detail.value_t*)j = nlohmann.detail.value_t.@string;
		*(int*)value = cyi(val);
	}
	internal unsafe static void CallToJson(nlohmann.detail.to_json_fn* self, nlohmann.gr* j, d.dg* val) {
		nlohmann.gr* value;
		value = (nlohmann.gr*)((sbyte*)(j) + 8);
		cnd((nlohmann.gr.json_value*)((sbyte*)(j) + 8), (nlohmann.detail.value_t)(*(byte*)j));
		*(nlohmann.detail.value_t*)j = nlohmann.detail.value_t.@string;
		*(int*)value = cyl(val);
	}
	internal unsafe static nlohmann.detail.value_t* Forward(nlohmann.detail.value_t* _Arg) => _Arg;
	internal unsafe static nlohmann.gr.json_value* Forward(nlohmann.gr.json_value* _Arg) => _Arg;
	internal unsafe static std.ga* ForwardArgument(std.ga* _Arg) => _Arg;
	/// <summary>
	/// Stores the container address in the first int; nothing is checked or copied.
	/// </summary>
	internal unsafe static std.es* Construct(std.es* self, std.kb* _Cont) {
		*(int*)self = (int)_Cont;
		return self;
	}
	internal unsafe static nlohmann.gr* Forward(nlohmann.gr* _Arg) => _Arg;
	/// <summary>
	/// Each deallocator keeps its allocator's address in its first int and frees exactly one object
	/// through it.
	/// </summary>
	internal unsafe static void Deallocate(nlohmann.kj* self, std.je* obj) => fha(*(int*)self, obj, 1);
	internal unsafe static nlohmann.kj* Construct(nlohmann.kj* self, std.kd* allocator) {
		*(int*)self = (int)allocator;
		return self;
	}
	internal unsafe static void Deallocate(nlohmann.kk* self, std.kb* obj) => fgy(*(int*)self, obj, 1);
	internal unsafe static nlohmann.kk* Construct(nlohmann.kk* self, std.kf* allocator) {
		*(int*)self = (int)allocator;
		return self;
	}
	internal unsafe static void Deallocate(nlohmann.ba.__l2.kl* self, std.ga* obj) => fhe(*(int*)self, obj, 1);
	internal unsafe static nlohmann.ba.__l2.kl* Construct(nlohmann.ba.__l2.kl* self, std.il* allocator) {
		*(int*)self = (int)allocator;
		return self;
	}
	internal unsafe static void Deallocate(nlohmann.be.__l2.km* self, nlohmann.jd* obj) => fgw(*(int*)self, obj, 1);
	internal unsafe static nlohmann.be.__l2.km* Construct(nlohmann.be.__l2.km* self, std.ki* allocator) {
		*(int*)self = (int)allocator;
		return self;
	}
	internal unsafe static nlohmann.detail.kp* Get(std.hz* self) => (nlohmann.detail.kp*)*(int*)self;
	internal unsafe static std.hz* Forward(std.hz* _Arg) => _Arg;
	internal unsafe static std.hz* MoveFrom(std.hz* self, std.kq* _Right) {
		*(int*)self = *(int*)_Right;
		*(int*)((sbyte*)(self) + 4) = *(int*)((sbyte*)(_Right) + 4);
		*(int*)_Right = 0;
		*(int*)((sbyte*)(_Right) + 4) = 0;
		return self;
	}
	internal unsafe static void MoveConstructFrom(std.jv* self, std.jv* _Right) {
		*(int*)self = *(int*)_Right;
		*(int*)((sbyte*)(self) + 4) = *(int*)((sbyte*)(_Right) + 4);
		*(int*)_Right = 0;
		*(int*)((sbyte*)(_Right) + 4) = 0;
	}
	internal unsafe static std.kr* AddressOf(std.kr* _Val) => _Val;
	/// <summary>
	/// A zero count returns null without reaching the allocator; otherwise the request size comes
	/// from flg.
	/// </summary>
	internal unsafe static uint* Allocate(uint _Count) {
		if (_Count == 0) {
			return null;
		}
		return (uint*)@new(flg(_Count));
	}
	internal unsafe static void Destroy(std.kq* self) => cuf((std.ls*)self);
	/// <summary>
	/// Both write routines send their data through the int stored at byte offset 4 of the adapter.
	/// </summary>
	internal unsafe static void WriteCharacters(nlohmann.detail.kw* self, sbyte* s, uint length) => fga(*(int*)((sbyte*)(self) + 4), s, length);
	internal unsafe static void WriteCharacter(nlohmann.detail.kw* self, sbyte c) => fgn(*(int*)((sbyte*)(self) + 4), c);
	/// <summary>
	/// The implementation pointer lives at byte offset 36; Construct sets it to zero, which IsEmpty
	/// reports as empty.
	/// </summary>
	internal unsafe static void SetImpl(std.gs* self, std.lf* _Ptr) {
		*(int*)((sbyte*)(self) + 36) = (int)_Ptr;
	}
	internal unsafe static std.lf* GetImpl(std.gs* self) => (std.lf*)*(int*)((sbyte*)(self) + 36);
	/// <summary>
	/// Counts as local when the stored pointer is the object's own address, meaning the
	/// implementation lives inside the object itself.
	/// </summary>
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsLocal(std.gs* self) => *(int*)((sbyte*)(self) + 36) == (int)self;
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(std.gs* self) => *(int*)((sbyte*)(self) + 36) == 0;
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEqual(std.fk* self, std.fk* _Right) => *(int*)self != *(int*)_Right;
	/// <summary>
	/// Steps by 16 bytes, the size of one JSON value element, so Dereference yields the next value.
	/// </summary>
	internal unsafe static std.fk* Increment(std.fk* self) {
		*(int*)self = (int)(*(int*)self + 16);
		return self;
	}
	internal unsafe static nlohmann.gr* Dereference(std.fk* self) => (nlohmann.gr*)*(int*)self;
	internal unsafe static std.ko* Construct(std.ko* self) {
		cul((std.fy*)self);
		return self;
	}
	/// <summary>
	/// The stored value begins 16 bytes past the node address; the lh variant passes that same
	/// address through fhw.
	/// </summary>
	internal unsafe static std.lg* ValuePointer(std.ko* self) => (std.lg*)(*(int*)self + 16);
	internal unsafe static std.lh* Construct(std.lh* self) {
		cul((std.fy*)self);
		return self;
	}
	internal unsafe static std.lg* ValuePointer(std.lh* self) => (std.lg*)fhw(*(int*)self + 16);
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(std.li* self) => *(int*)((int*)(self) + 1) == 0;
	internal unsafe static uint Size(std.li* self) => (uint)*(int*)((int*)(self) + 1);
	/// <summary>
	/// Elements are 16 bytes, so the last element starts 16 bytes before the end pointer.
	/// </summary>
	internal unsafe static nlohmann.gr* Back(std.kb* self) => (nlohmann.gr*)(*(int*)((sbyte*)(self) + 4) - 16);
	/// <summary>
	/// Count is the byte span shifted right by 4. Example: begin 0x1000 and end 0x1030 give 48
	/// &gt;&gt; 4 = 3.
	/// </summary>
	internal unsafe static uint Size(std.kb* self) => (uint)(*(int*)((sbyte*)(self) + 4) - *(int*)self >> 4);
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(std.kb* self) => *(int*)self == *(int*)((sbyte*)(self) + 4);
	internal unsafe static std.fk* End(std.kb* self, std.fk* result) {
		*(int*)result = *(int*)((sbyte*)(self) + 4);
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	internal unsafe static std.fk* Begin(std.kb* self, std.fk* result) {
		*(int*)result = *(int*)self;
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	internal unsafe static std.et* End(std.kb* self, std.et* result) {
		*(int*)result = *(int*)((sbyte*)(self) + 4);
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	internal unsafe static std.et* Begin(std.kb* self, std.et* result) {
		*(int*)result = *(int*)self;
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	/// <summary>
	/// An already empty vector is left alone; otherwise the elements are destroyed through the
	/// allocator before end is reset to begin.
	/// </summary>
	internal unsafe static void Clear(std.kb* self) {
		if (*(int*)self != *(int*)((sbyte*)(self) + 4)) {
			fly((std._Container_base0*)self);
			std.mm* allocator = fjf((std.mo*)self);
			fhp(*(int*)self, *(int*)((sbyte*)(self) + 4), allocator);
			*(int*)((sbyte*)(self) + 4) = *(int*)self;
		}
	}
	/// <summary>
	/// The last element is destroyed first, and only then is the end pointer moved back 16 bytes,
	/// so the element is still addressable while it is torn down.
	/// </summary>
	internal unsafe static void PopBack(std.kb* self) {
		fhr(fjf((std.mo*)self), fhq(*(int*)((sbyte*)(self) + 4) - 16));
		*(int*)((sbyte*)(self) + 4) = (int)(*(int*)((sbyte*)(self) + 4) - 16);
	}
	internal unsafe static void PushBack(std.kb* self, nlohmann.gr* _Val) => ctk(self, _Val);
	internal unsafe static void Destroy(std.kb* self) => cuz(self);
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Equal(std.jf* self, std.jf* _Right) => *(int*)self == *(int*)_Right;
	internal unsafe static std.jf* Construct(std.jf* self, byte* _Parg, std._Container_base0* _Pvector) {
		*(int*)self = (int)_Parg;
		flh((std._Iterator_base0*)self, _Pvector);
		return self;
	}
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsArray(nlohmann.gr* self) => (nlohmann.detail.value_t)(*(byte*)self) == nlohmann.detail.value_t.array;
	internal unsafe static byte* Back(std.jh* self) => (byte*)(*(int*)((int*)(self) + 1) - 1);
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(std.jh* self) => *(int*)self == *(int*)((int*)(self) + 1);
	internal unsafe static std.jf* ConstEnd(std.jh* self, std.jf* result) {
		*(int*)result = *(int*)((int*)(self) + 1);
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	internal unsafe static std.jf* ConstBegin(std.jh* self, std.jf* result) {
		*(int*)result = *(int*)self;
		flh((std._Iterator_base0*)result, self);
		return result;
	}
	/// <summary>
	/// All five ints of the layout start at zero.
	/// </summary>
	internal unsafe static std.ji* Construct(std.ji* self) {
		*(int*)self = 0;
		*(int*)((int*)(self) + 1) = 0;
		*(int*)((sbyte*)(self) + 8) = 0;
		*(int*)((int*)(self) + 3) = 0;
		*(int*)((int*)(self) + 4) = 0;
		return self;
	}
	internal unsafe static uint* SizeAddress(std.hh* self) => (uint*)((int*)(self) + 4);
	internal unsafe static uint* ConstSizeAddress(std.hh* self) => (uint*)((int*)(self) + 4);
	internal unsafe static uint* OffsetAddress(std.hh* self) => (uint*)((int*)(self) + 3);
	internal unsafe static std.ga*** MapAddress(std.hh* self) => (std.ga***)((int*)(self) + 1);
	internal unsafe static void OrphanAll(std.hh* self) => flf((std._Container_base12*)self);
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(std.hh* self) => *(int*)((int*)(self) + 4) == 0;
	/// <summary>
	/// The ScalarDelete routines run the type's cleanup and free the block only when bit 0 of flags
	/// is set, so one routine serves both in-place destruction and delete. They return self in both
	/// cases.
	/// </summary>
	internal unsafe static void* ScalarDelete(std.je* self, uint flags) {
		std.mh* head = fjg((std.nu*)self);
		cxa((std.lu*)self, head);
		if ((flags & 1) != 0) {
			delete((void*)self, 8);
		}
		return self;
	}
	/// <summary>
	/// Block sizes passed to delete are fixed per type: 12 bytes here, 8 for je, 24 for ga and 32
	/// for jd.
	/// </summary>
	internal unsafe static void* ScalarDelete(std.kb* self, uint flags) {
		cuz(self);
		if ((flags & 1) != 0) {
			delete((void*)self, 12);
		}
		return self;
	}
	internal unsafe static void* ScalarDelete(std.ga* self, uint flags) {
		flz(self);
		if ((flags & 1) != 0) {
			delete((void*)self, 24);
		}
		return self;
	}
	internal unsafe static void* ScalarDelete(nlohmann.jd* self, uint flags) {
		cyd((std.jh*)self);
		if ((flags & 1) != 0) {
			delete((void*)self, 32);
		}
		return self;
	}
	internal unsafe static std.kq* Construct(std.kq* self) {
		*(int*)self = 0;
		*(int*)((sbyte*)(self) + 4) = 0;
		return self;
	}
	internal unsafe static std.ls* Construct(std.ls* self) {
		*(int*)self = 0;
		*(int*)((sbyte*)(self) + 4) = 0;
		return self;
	}
	/// <summary>
	/// The node address goes in the first int, then flh ties the iterator to its container.
	/// </summary>
	internal unsafe static std.ko* Construct(std.ko* self, std.lt* node, std.lu* container) {
		*(int*)self = (int)node;
		flh((std._Iterator_base0*)self, container);
		return self;
	}
	internal unsafe static std.et* Construct(std.et* self, nlohmann.gr* element, std._Container_base0* container) {
		*(int*)self = (int)element;
		flh((std._Iterator_base0*)self, container);
		return self;
	}
	/// <summary>
	/// Zeroes only the first int; the rest of the object is not touched.
	/// </summary>
	internal unsafe static std._Container_base12* Construct(std._Container_base12* self) {
		*(int*)self = 0;
		return self;
	}
	internal unsafe static void Destroy(std.je* self) {
		std.mh* head = fjg((std.nu*)self);
		cxa((std.lu*)self, head);
	}
	internal unsafe static void Destroy(nlohmann.jd* self) => cyd((std.jh*)self);
	internal unsafe static void ConstructString(nlohmann.gr* j, sbyte** s) {
		nlohmann.gr* value;
		value = (nlohmann.gr*)((sbyte*)(j) + 8);
		cnd((nlohmann.gr.json_value*)((sbyte*)(j) + 8), (nlohmann.detail.value_t)(*(byte*)j));
		*(nlohmann.detail.value_t*)j = nlohmann.detail.value_t.@string;
		*(int*)value = cyi(s);
	}
	internal unsafe static std.ga* MoveArgument(std.ga* _Arg) => _Arg;
	internal unsafe static void ConstructString(nlohmann.gr* j, d.dg* s) {
		nlohmann.gr* value;
		value = (nlohmann.gr*)((sbyte*)(j) + 8);
		cnd((nlohmann.gr.json_value*)((sbyte*)(j) + 8), (nlohmann.detail.value_t)(*(byte*)j));
		*(nlohmann.detail.value_t*)j = nlohmann.detail.value_t.@string;
		*(int*)value = cyl(s);
	}
	internal unsafe static std._Container_proxy* AddressOf(std._Container_proxy* _Val) => _Val;
	internal unsafe static std._Container_base12** Forward(std._Container_base12** _Arg) => _Arg;
	internal unsafe static d.dn* Forward(d.dn* _Arg) => _Arg;
	/// <summary>
	/// Returns true only when the bound's byte at offset 13 is zero and fjk, given the key and the
	/// bound's key at offset 16, returns false.
	/// </summary>
	[return : System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool LowerBoundDuplicate(std.li* self, std.lt* _Bound, std.ga* _Keyval) {
		// fjq is called before the key comparison and only on this branch.
		if (*(sbyte*)((sbyte*)(_Bound) + 13) == 0) {
			fjq((std.og*)self);
			if (!fjk(_Keyval, (std.ga*)((sbyte*)(_Bound) + 16))) {
				return true;
			}
		}
		return false;
	}
	internal unsafe static std.mf* Construct(std.mf* self, std.ga* key) {
		*(int*)self = (int)key;
		return self;
	}
	internal unsafe static std.gc* GetSelf(std.gc* self) => self;
	internal unsafe static nlohmann.detail.kw* AddressOf(nlohmann.detail.kw* _Val) => _Val;
	/// <summary>
	/// Stores the object pointer in the first int and the reference count block in the second.
	/// </summary>
	internal unsafe static void SetPointers(std.kq* self, nlohmann.detail.kw* _Px, std._Ref_count_base* _Rx) {
		*(int*)self = (int)_Px;
		*(int*)((sbyte*)(self) + 4) = (int)_Rx;
	}
	internal unsafe static std.kq* Forward(std.kq* _Arg) => _Arg;
	/// <summary>
	/// Same transfer as the other MoveConstructFrom: copy both ints from _Right, then zero them
	/// there.
	/// </summary>
	internal unsafe static void MoveConstructFrom(std.jv* self, std.ls* _Right) {
		*(int*)self = *(int*)_Right;
		*(int*)((sbyte*)(self) + 4) = *(int*)((sbyte*)(_Right) + 4);
		*(int*)_Right = 0;
		*(int*)((sbyte*)(_Right) + 4) = 0;
	}
	internal unsafe static uint* AddressOf(uint* _Val) => _Val;
	internal unsafe static uint* Forward(uint* _Arg) => _Arg;
	internal unsafe static std.iu* Forward(std.iu* _Arg) => _Arg;
	internal unsafe static std.ml* AddressOf(std.ml* _Val) => _Val;
}
