/*
 * A string-keyed bag of loosely typed values that wraps one private Dictionary and forwards every
 * dictionary and collection member to it. The typed TryGet helpers look a key up once, then cast
 * or convert the stored object to the wanted type. They differ in what they return: the list, bag
 * and string readers report whether a value of that type was found, while the others report only
 * whether the key exists. Every method and accessor is marked NoInlining.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PropertyBag
{
	public class PropertyBag2 : IDictionary<string, Object>
	{
		/// <summary>
		/// The only storage, so key equality, enumeration order and the exception on a null key all
		/// come from Dictionary.
		/// </summary>
		private Dictionary<string, Object> dictionary = new Dictionary<string, Object>();

		#region IDictionary<string,object> implementation

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(string key, Object value)
		{
			// Throws on a duplicate key, unlike the indexer setter, which overwrites.
			dictionary.Add(key, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool ContainsKey(string key)
		{
			return dictionary.ContainsKey(key);
		}

		public ICollection<string> Keys
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// A live view of the keys, not a snapshot, so later adds and removes show through
				// it.
				return dictionary.Keys;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Remove(string key)
		{
			return dictionary.Remove(key);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetList(string key, out List<Object> value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			// A missing key, a null value or a value of another type all give null, and the return
			// comes from value != null rather than from found.
			if (found && orig is List<Object>)
			{
				value = (List<Object>)orig;
			}
			else
			{
				value = null;
			}
			return value != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetBag(string key, out PropertyBag2 value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			if (found && orig is PropertyBag2)
			{
				value = (PropertyBag2)orig;
			}
			else
			{
				value = null;
			}
			return value != null;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetBool(string key, out bool value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			if (found && orig is bool)
			{
				value = (bool)orig;
			}
			else
			{
				value = false;
			}
			// Returns found, so a key holding a non-bool yields true with value false.
			return found;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetTimeSpan(string key, out TimeSpan value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			if (found)
			{
				if (orig is TimeSpan)
				{
					value = (TimeSpan)orig;
				}
				else if (orig is int)
				{
					// An int is read as milliseconds, so 1500 becomes 1.5 seconds.
					value = TimeSpan.FromMilliseconds((int)orig);
				}
				else
				{
					value = default(TimeSpan);
				}
			}
			else
			{
				value = default(TimeSpan);
			}
			return found;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetDateTime(string key, out DateTime value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			if (found)
			{
				if (orig is DateTime)
				{
					value = (DateTime)orig;
				}
				else if (orig is long)
				{
					// A long is read as whole seconds added to this fixed epoch, so 86400 gives
					// the day after it.
					var epoch1904 = new DateTime(1904, 1, 1);
					value = epoch1904.AddSeconds((long)orig);
				}
				else
				{
					value = default(DateTime);
				}
			}
			else
			{
				value = default(DateTime);
			}
			return found;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetLong(string key, out long value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			if (found)
			{
				// An int is widened to long, while a short or double falls through to 0 even
				// though true is returned.
				if (orig is int)
				{
					value = (int)orig;
				}
				else if (orig is long)
				{
					value = (long)orig;
				}
				else
				{
					value = 0L;
				}
			}
			else
			{
				value = 0L;
			}
			return found;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetInt(string key, out int value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			// Only a boxed int matches, so a stored long gives 0 while the method still returns
			// true.
			if (found && orig is int)
			{
				value = (int)orig;
			}
			else
			{
				value = 0;
			}
			return found;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetString(string key, out string value)
		{
			Object orig;
			var found = dictionary.TryGetValue(key, out orig);
			if (found && orig is string)
			{
				value = (string)orig;
			}
			else
			{
				value = null;
			}
			// As in TryGetList, the return reports a string actually found, not just the key.
			return value != null;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool TryGetValue(string key, out object value)
		{
			// Returns the raw object with no type check or conversion.
			var found = dictionary.TryGetValue(key, out value);
			return found;
		}

		public ICollection<Object> Values
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return dictionary.Values;
			}
		}

		public Object this[string index]
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Throws KeyNotFoundException on a missing key; the setter adds or overwrites.
				return dictionary[index];
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				dictionary[index] = value;
			}
		}

		#endregion
		#region ICollection<KeyValuePair<string,object>> implementation
		/// <summary>
		/// The cast is needed because Dictionary implements the pair-based collection members
		/// explicitly.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Add(KeyValuePair<string, Object> item)
		{
			((ICollection<KeyValuePair<string, Object>>)dictionary).Add(item);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			((ICollection<KeyValuePair<string, Object>>)dictionary).Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Contains(KeyValuePair<string, Object> item)
		{
			// Matches only when both the key and the value are equal.
			return ((ICollection<KeyValuePair<string, Object>>)dictionary).Contains(item);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CopyTo(KeyValuePair<string, Object>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<string, Object>>)dictionary).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return dictionary.Count;
			}
		}

		public bool IsReadOnly
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Reports the bag as writable, matching the forwarding setters and removers.
				return false;
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Remove(KeyValuePair<string, Object> item)
		{
			return ((ICollection<KeyValuePair<string, Object>>)dictionary).Remove(item);
		}
		#endregion
		#region IEnumerable<KeyValuePair<string,object>> implementation

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerator<KeyValuePair<string, Object>> GetEnumerator()
		{
			// The enumerator becomes invalid if the bag is changed while it is in use.
			return ((IEnumerable<KeyValuePair<string, Object>>)dictionary).GetEnumerator();
		}

		#endregion
		#region IEnumerable implementation

		[MethodImpl(MethodImplOptions.NoInlining)]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerable)dictionary).GetEnumerator();
		}
		#endregion
	}
}
