/*
 * Acts as an ordered dictionary built from two lists. Add binary-searches the key list; an equal
 * key only has its value replaced. A new key is added to the key list at the index the search
 * reports, and its value goes to that same index in the value list, or to the end when the index
 * is past it. Reads and removals by index check the range and return the caller's default instead
 * of throwing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Telvelix{
	/// <summary>
	/// Keeps keys in a sorted TelvelixList and values in a parallel List; index i of one always
	/// pairs with index i of the other, so every insert or remove must touch both.
	/// </summary>
	public class TelvelixMap<K,V>:TelvelixObject{
		private readonly TelvelixList<K> m_Keys;
		private readonly List<V> m_Values = new List<V>();
		/// <summary>
		/// unique and sortAsc are passed to the key list; a null keyComparer falls back to a
		/// default TelvelixComparer.
		/// </summary>
		public TelvelixMap(bool unique = true,bool sortAsc=true,TelvelixComparer<K> keyComparer=null){
			// The comparer is set here, before any key is added, so the binary search in Add has
			// one to work with.
			m_Keys = new TelvelixList<K>(sortAsc?SortType.Asc:SortType.Desc,unique);
			if(keyComparer!=null){
				m_Keys.Comparer = keyComparer;	
			}else{
				m_Keys.Comparer = new TelvelixComparer<K>();
			}
		}
		public SortType Sort{
			get{
				return m_Keys.SortType;
			}
		}
		public bool IsSort{
			get{
				return Sort!=SortType.None;	
			}
		}
		public int Count{
			get{
				return m_Keys.Count;
			}
		}
		public bool IsEmpty{
			get{
				return Count==0;
			}
		}
		public bool IsKeyUnique{
			get{
				return m_Keys.IsUnique;
			}
		}
		public TelvelixComparer<K> KeyComparer{
			get{
				return m_Keys.Comparer;
			}
			set{
				m_Keys.Comparer = value;						
			}
		}
		public V[] Values{
			get{
				// Returns a new array, so editing it does not alter the map.
				return m_Values.ToArray();		
			}
			
		}
		public K[] Keys{
			get{
				return m_Keys.ToArray();		
			}
			
		}
		public int IndexOfKey(K key){
			return m_Keys.IndexOf(key);
		}
		public int IndexOfValue(V value){
			return m_Values.IndexOf(value);
		}
		public K GetKeyAt(int index,K def=default(K)){
			return m_Keys[index,def];
		}
		public V GetValueAt(int index,V def=default(V)){
			return (index>=0 && index < m_Values.Count)?m_Values[index]:def;	
		}
		public V GetValue(K key, V def=default(V)){
			return GetValueAt(IndexOfKey(key),def);
		}
		public KeyValue<K,V> GetKeyValue(K k,KeyValue<K,V> def=null){
			int i = IndexOfKey(k);
			if(i>=0 && i<Count){
				return new KeyValue<K, V>(m_Keys[i],m_Values[i]);
			}
			return def;
		}
		public KeyValue<K,V> GetKeyValueAt(int index,KeyValue<K,V> def=null){
			if(index>=0 && index < Count){
				return new KeyValue<K, V>(m_Keys[index],m_Values[index]);		
			}
			return def;
		}
		public bool ContainsKey(K key){
			return m_Keys.Contains(key);	
		}
		public bool ContainValue(V value){
			return m_Values.Contains(value);		
		}
		public virtual TelvelixMap<K,V> Add(K key,V value){
			SearchResult result = m_Keys.BinarySearch(key);
			if(result.IsEqual){		//key相等
				// A found key keeps its position and only its value is replaced, whether or not
				// keys are unique.
				m_Values[result.Index] = value;
			}else{
				m_Keys.Add(key,result.Index);
				// Worked case: with values [a,b], a new key reported at index 1 puts its value
				// between a and b, and an index equal to Count appends it.
				if(result.Index>=0 && result.Index<m_Values.Count){
					m_Values.Insert(result.Index,value);
				}else{
					m_Values.Add(value);
				}
			}
			return this;
		}
		public TelvelixMap<K,V> Add(KeyValue<K,V> kv){
			return Add(kv.Key,kv.Value);		
		}
		public TelvelixMap<K,V> Add(TelvelixMap<K,V> list){
			if(list!=null){
				// Each pair goes through Add, so it is placed by this map's comparer, and an
				// existing key has its value overwritten.
				for(int i=0;i<list.Count;i++){
					Add(list.GetKeyAt(i),list.GetValueAt(i));	
				}
			}
			return this;
		}
		public TelvelixMap<K,V> Add(KeyValue<K,V>[] arr){
			if(arr!=null){
				for(int i=0;i<arr.Length;i++){
					Add(arr[i]);
				}
			}
			return this;
		}
		public V Remove(K key,V def=default(V)){
			return RemoveAt(IndexOfKey(key),def);	
		}
		public V RemoveAt(int index,V def=default(V)){
			// Keys and values are removed at the same index so the pairing stays aligned; any
			// index outside [0,Count) returns def and changes nothing.
			if(index>=0 && index<Count){
				m_Keys.RemoveAt(index);
				if(index>=0 && index < m_Values.Count){
					var v = m_Values[index];
					m_Values.RemoveAt(index);
					return v;
				}
			}
			return def;
		}
		public TelvelixMap<K,V> Clear(){
			m_Keys.Clear();
			m_Values.Clear();
			return this;
		}
		public KeyValue<K,V>[] ToArray(){
			KeyValue<K,V>[] arr = new KeyValue<K, V>[Count];
			for(int i=0;i<Count;i++){
				arr[i] = GetKeyValueAt(i);	
			}
			return arr;
		}
		public JSONObject ToJSONObject(){
			JSONObject obj = new JSONObject();
			for(int i=0;i<Count;i++){
				// Keys become JSON names through ToString, so two keys with the same text give the
				// same name.
				obj.Put(m_Keys[i].ToString(),m_Values[i]);      //Key自定义类型不改造，可能会出现问题。
			}
			return obj;
		}
	}
}
