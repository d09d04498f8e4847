/*
 * Provides the list containers used across the library. TelvelixList wraps a List<T>; in sorted or
 * unique mode each Add goes through BinarySearch, which uses TelvelixComparer to find either an
 * equal item to overwrite or the slot that keeps the order. TelvelixCollection and its callback
 * subclasses hold a TelvelixList and invoke their items in index order, and DelegateCollection
 * does the same through reflection. KeyValue pairs a fixed key with a mutable value and renders
 * itself with TelvelixEncoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Telvelix {
//==========================================================
// DelegateCollection
//==========================================================
public class DelegateCollection {
    /// <summary>
    /// A plain list: not sorted and not unique, so callbacks run in the order they were added and
    /// the same delegate may be added twice.
    /// </summary>
    protected readonly TelvelixList<System.Delegate> list = new TelvelixList<System.Delegate>();

    public DelegateCollection() {}

    public void Add(System.Delegate callback) {
        list.Add(callback);
    }

    public void Remove(System.Delegate callback) {
        list.Remove(callback);
    }

    /// <summary>
    /// Every delegate receives the same args array through DynamicInvoke, so its length and types
    /// must fit each signature. A mismatch, or an exception thrown from a callback, leaves
    /// DynamicInvoke and stops the loop before the later callbacks run.
    /// </summary>
    public void Invoke(params object[] args) {
        for (int i=0; i < list.Count; i++) {
            list[i].DynamicInvoke(args);
        }
    }
}

//==========================================================
// TelvelixCollection
//==========================================================
public class TelvelixCollection<T> : TelvelixObject, IEnumerable {
    protected readonly TelvelixList<T> list;

    /// <summary>
    /// sort and unique are passed straight to TelvelixList, so they determine how Add places items.
    /// </summary>
    public TelvelixCollection(SortType sort = SortType.None, bool unique = false) {
        list = new TelvelixList<T>(sort, unique);
    }

    public int Count { get { return list.Count; } }

    /// <summary>
    /// Reads return def when index is out of range. Writes go through TelvelixList.Add, so they
    /// insert rather than overwrite, unless the list is sorted or unique.
    /// </summary>
    public T this[int index, T def = default(T)] { get { return list[index, def]; } set { list[index] = value; } }

	public IEnumerator GetEnumerator() {
		return list.GetEnumerator();
	}

	/// <summary>
	/// On a sorted or unique collection, an item the comparer calls equal is overwritten rather
	/// than added again.
	/// </summary>
	public void Add(T callback) {
		list.Add(callback);
	}
	
	public void Remove(T callback) {
		list.Remove(callback);
	}
}

//==========================================================
// TelvelixCallbackCollection
//==========================================================
public class TelvelixCallbackCollection : TelvelixCollection<TelvelixCallback> {
	public TelvelixCallbackCollection() : base() {}

	/// <summary>
	/// Calls each callback in index order. Count is reread on every pass, so a callback appended
	/// during the call is also reached. The numbered variants below walk their lists the same way.
	/// </summary>
	public void Invoke() {
		for (int i = 0; i < list.Count; i++) {
			list[i].Invoke();
		}
	}
}
//==========================================================
// TelvelixCallbackCollection1
//==========================================================
public class TelvelixCallbackCollection1<T> : TelvelixCollection<TelvelixCallback1<T>> {
	public TelvelixCallbackCollection1() : base() {}
	
	public void Invoke(T t) {
		for (int i = 0; i < list.Count; i++) {
			list[i].Invoke(t);
		}
	}
}
//==========================================================
// TelvelixCallbackCollection2
//==========================================================
public class TelvelixCallbackCollection2<T1, T2> : TelvelixCollection<TelvelixCallback2<T1,T2>> {
	public TelvelixCallbackCollection2() : base() {}
	
	public void Invoke(T1 t1, T2 t2) {
		for (int i = 0; i < list.Count; i++) {
			list[i].Invoke(t1, t2);
		}
	}
}
//==========================================================
// TelvelixCallbackCollection3
//==========================================================
public class TelvelixCallbackCollection3<T1, T2, T3> : TelvelixCollection<TelvelixCallback3<T1, T2, T3>> {
	public TelvelixCallbackCollection3() : base() {}
	
	public void Invoke(T1 t1, T2 t2, T3 t3) {
		for (int i = 0; i < list.Count; i++) {
			list[i].Invoke(t1, t2, t3);
		}
	}
}

//==========================================================
// TelvelixComparer
//==========================================================
public class TelvelixComparer<T> : IComparer<T> {
    /// <summary>
    /// True only for value types that implement IComparable; strings and other reference types
    /// never take this path.
    /// </summary>
    private bool IsComparable;
    private bool IsUnityObject;

    /// <summary>
    /// Shared instance used by TelvelixList whenever no comparer is set.
    /// </summary>
    private static TelvelixComparer<T> m_Default = new TelvelixComparer<T>();

    /// <summary>
    /// Comparable value types (int, float, ...) compare by value and Unity objects by name; other
    /// types, strings among them, by their text ignoring case.
    /// </summary>
    public TelvelixComparer() {
        var t = typeof(T);
        IsComparable = t.IsValueType && typeof(IComparable).IsAssignableFrom(t);
        IsUnityObject = typeof(UnityEngine.Object).IsAssignableFrom(t);
    }

    public static TelvelixComparer<T> Default { get { return m_Default; } }

    /// <summary>
    /// Example: for string, "apple" and "Apple" both reach the text path and compare as 0, so a
    /// unique TelvelixList&lt;string&gt; keeps only one of them.
    /// </summary>
    public virtual int Compare (T obj1, T obj2) {
        if (IsComparable) {
            if (obj1 == null) {
                if (obj2 == null) return 0;
                return -1;
            }
            return (obj1 as IComparable).CompareTo(obj2);
        }
        else if (IsUnityObject) {
            UnityEngine.Object o1 = obj1 as UnityEngine.Object;
            UnityEngine.Object o2 = obj2 as UnityEngine.Object;
            
            // Unity's bool conversion treats null and destroyed objects as false, so they compare
            // as an empty name.
            return String.Compare(o1 ? o1.name : string.Empty, o2 ? o2.name : string.Empty, true);
        }

        String s1 = obj1 == null ? String.Empty : obj1.ToString();
        String s2 = obj2 == null ? String.Empty : obj2.ToString();
        return String.Compare(s1, s2, true);
    }
}

//==========================================================
// SearchResult
//==========================================================
public class SearchResult {
    /// <summary>
    /// replace is stored as IsEqual. True means Index holds an item equal to the key, which
    /// Internal_Add overwrites; false means Index is where the key belongs.
    /// </summary>
    public SearchResult(int index, bool replace) {
        Index = index;
        IsEqual = replace;
    }

    public int Index { get; set; }

    public bool IsEqual { get; set; }
}

//==========================================================
// TelvelixList
//==========================================================
public class TelvelixList<T> : IEnumerable {
    private readonly List<T> m_List;
    private TelvelixComparer<T> m_Comparer;

    /// <summary>
    /// capacity only presizes the backing List&lt;T&gt;. Sort mode and uniqueness cannot change
    /// after construction because their setters are private.
    /// </summary>
    public TelvelixList(SortType sort = SortType.None, bool unique = false, TelvelixComparer<T> comparer = null, int capacity = 4) {
        m_List = new List<T>(capacity);
        this.SortType = sort;
        this.IsUnique = unique;
        this.Comparer  = comparer;
    }

    public SortType SortType { get; private set; }

    public bool IsSorted { get { return this.SortType != SortType.None; } }

    public int Count { get { return m_List.Count; } }

    public bool IsEmpty { get { return Count == 0; } }

    public bool IsUnique { get; private set; }

    /// <summary>
    /// A null comparer, whether passed in or set later, falls back to
    /// TelvelixComparer&lt;T&gt;.Default on the next read.
    /// </summary>
    public TelvelixComparer<T> Comparer {
        get {
            if (m_Comparer == null) {
                m_Comparer = TelvelixComparer<T>.Default;
            }
            return m_Comparer;
        }
    set { m_Comparer = value; }
    }

    public IEnumerator GetEnumerator () {
        return m_List.GetEnumerator ();
    }

    /// <summary>
    /// Writes insert: on a plain list, list[1] = x moves the old item 1 to index 2. On sorted or
    /// unique lists the index is ignored.
    /// </summary>
    public T this[int index, T def = default(T)] {
        get { return (index >= 0 && index < Count) ? m_List[index] : def; }
        set { Add(value, index); }
    }

    public bool Contains(T value) {
        return IndexOf(value) >= 0;
    }

    /// <summary>
    /// On an empty list, First and Last return default(T) instead of throwing.
    /// </summary>
    public T First { get { return this[0]; } }

    public T Last { get { return this[Count - 1]; } }

    /// <summary>
    /// On a sorted list, Index is an existing match or the position where key should be inserted.
    /// On a unique but unsorted list, it is a linear scan with Count as the miss position.
    /// Otherwise the item itself (Equals) is looked for, with Count as the miss position.
    /// </summary>
    public SearchResult BinarySearch(T key) {
        if (IsEmpty) {
            return new SearchResult(0, false);
        }

        // Example with Asc [10,20,30,40] and key 25: neither end matches. Mid 1 gives 25 > 20, so
        // min becomes 2. Mid 2 gives 25 < 30, so max becomes 1 and the loop ends. 25 > 20 at max
        // gives index 2, not equal, and Insert puts 25 before 30.
        if (IsSorted) {
            int min = 0;
            int max = Count - 1;

            // Checking both ends first also settles a one-element list, where the loop never runs.
            if (Comparer.Compare(key, m_List[min]) == 0) {
                return new SearchResult(min, true);
            }

            if (Comparer.Compare(key, m_List[max]) == 0) {
                return new SearchResult(max, true);
            }

            while (min < max) {
                int mid = (min + max) >> 1;

                int result = Comparer.Compare(key, m_List[mid]);
                if (result == 0) {
                    return new SearchResult(mid, true);
                }
                else {				
                    // b means the key orders before the middle item in this list's direction:
                    // smaller for Asc, larger for Desc. The search then keeps the left part.
                    bool b = ((this.SortType == SortType.Asc) && result < 0)
                    || ((this.SortType == SortType.Desc) && result > 0);
                    if (b) {
                        max = mid - 1;
                        // Reached only when mid was 0: the key orders before the first item, so it
                        // belongs at 0.
                        if (max < 0) {
                            return new SearchResult(mid, false);
                        }
                        if (Comparer.Compare(key, m_List[max]) == 0) {
                            return new SearchResult(max, true);
                        }
                    }
                    else {
                        min = mid + 1;
                        if (min >= Count) {
                            return new SearchResult(mid, false);
                        }
                        if (Comparer.Compare(key, m_List[min]) == 0) {
                            return new SearchResult(min, true);
                        }
                    }
                }
            }

            // The key goes either before the item at max or right after it. Key 50 in
            // [10,20,30,40] ends with max 3 and gives 4, which equals Count, so Add appends.
            int result2 = Comparer.Compare(key, m_List[max]);

            if (result2 == 0) {
                return new SearchResult(max, true);
            }

            bool b2 = ((this.SortType == SortType.Asc) && result2 < 0)
            || ((this.SortType == SortType.Desc) && result2 > 0);

            return new SearchResult(max + (b2 ? 0 : 1), false);
        }
        else if (IsUnique) {
            for (int i = 0; i < m_List.Count; i++) {
                if (Comparer.Compare(key, m_List[i]) == 0) {
                    return new SearchResult(i, true);
                }
            }
            return new SearchResult(Count, false);
        }
        // Plain lists use List<T>.IndexOf, where string case does matter.
        int found = m_List.IndexOf(key);
        return new SearchResult(found < 0 ? Count : found, found >= 0);
    }

    /// <summary>
    /// Only an equal match yields an index; an insertion point gives -1.
    /// </summary>
    public int IndexOf(T value) {
        var searchArgs = BinarySearch(value);

        return (searchArgs.Index >= 0 && searchArgs.Index < Count && searchArgs.IsEqual) ? searchArgs.Index : -1;
    }

    internal SearchResult Internal_Add(T value, int index) {
        // A match is overwritten in place even when the list is sorted but not unique, so Add
        // never leaves two items the comparer treats as equal in such a list. The index argument
        // is ignored here.
        if (IsSorted || IsUnique) {
            var searchArgs = BinarySearch(value);
            
            if (searchArgs.IsEqual) {
                m_List[searchArgs.Index] = value;
            }
            else if (searchArgs.Index >= 0 && searchArgs.Index < Count) {
                m_List.Insert(searchArgs.Index, value);
            }
            else {
                m_List.Add(value);
            }
            
            return searchArgs;
        }
        else {
            // Plain list: a negative index becomes 0, and any index at or past Count appends. For
            // example, index 7 on three items puts the value at 3.
            if (index < 0) index = 0;
            if (index >= 0 && index < Count) {
                m_List.Insert(index, value);
                return new SearchResult(index, false);
            }
            else {
                m_List.Add(value);
                return new SearchResult(Count - 1, false);
            }
        }
    }

    public TelvelixList<T> Add(T value, int index) {
        Internal_Add(value, index);
        return this;
    }

    public TelvelixList<T> Add(T value) {
        Internal_Add(value, Count);
        return this;
    }

    /// <summary>
    /// Each item goes through Add(T), so the sort and unique rules apply one item at a time. A null
    /// source adds nothing.
    /// </summary>
    public TelvelixList<T> Add(TelvelixList<T> list) {
        if (list != null) {
            for (int i=0; i < list.Count; i++) {
                Add(list[i]);
            }
        }
        return this;
    }

    public TelvelixList<T> Add(T[] arr) {
        if (arr != null) {
            for (int i = 0; i < arr.Length; i++) {
                Add(arr[i]);
            }
        }
        return this;
    }

    /// <summary>
    /// Finds the item as BinarySearch does: by the comparer in sorted or unique lists, by Equals
    /// in plain ones.
    /// </summary>
    public int Remove(T key) {
        int index = IndexOf(key);
        if (index >= 0) {
            // The found item must also compare as 0 under the comparer. At most one item is
            // removed, and its former index is returned, or -1.
            if (Comparer.Compare(this[index], key) == 0) {
                m_List.RemoveAt(index);
                return index;
            }
        }
        return -1;
    }

    /// <summary>
    /// An index out of range removes nothing and returns def.
    /// </summary>
    public T RemoveAt(int index, T def = default(T)) {
        T obj = this[index, def];
        if (index >= 0 && index < Count) {
            m_List.RemoveAt(index);
            return obj;
        }
        return def;
    }

    public TelvelixList<T> Clear() {
        m_List.Clear();
        return this;
    }

    public T[] ToArray() {
        T[] arr = new T[Count];
        for (int i=0; i < Count; i++) {
            arr[i] = m_List[i];
        }
        return arr;
    }

    public JSONArray ToJSONArray() {
        JSONArray arr = new JSONArray();
        for (int i=0; i < Count; i++) {
            arr.Put(m_List[i]);
        }
        return arr;
    }
}

//==========================================================
// KeyValue
//==========================================================
[System.Serializable]
public class KeyValue<K, V> : TelvelixObject {
    /// <summary>
    /// Key stays default(K) for good, since its setter is private.
    /// </summary>
    public KeyValue() {
        Key = default(K);
        Value = default(V);
    }

    public KeyValue(K k, V v) {
        Key = k;
        Value = v;
    }

    public K Key { get; private set; }

    public V Value { get; set; }

    /// <summary>
    /// A null Value reads as an empty string; the encoders read values through this property.
    /// </summary>
    public String StringValue { get { return Value != null ? Value.ToString() : String.Empty; } }

    /// <summary>
    /// Example: key " a " with value 1 gives "a:1", since the key is trimmed. A CR LF pair inside
    /// the text is written as escaped backslash sequences.
    /// </summary>
    public override string ToString() {
        return TelvelixEncoding.EncodeLine(this, ":", WordCase.None);
    }
}
}
