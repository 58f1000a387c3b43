/*
 * Converts object graphs to and from JSON-style text by reflecting over instance fields. Serialise
 * writes into a pooled, growable char buffer: SerialiseClassInternal writes each object's braces
 * and, when references are preserved, an "$id" or "$ref" entry, and SerialiseInternal writes each
 * field value by its runtime type. Deserialise walks the text with one read index passed by ref
 * through every reader. DeserialiseInternal chooses a branch from the first character of each
 * token, assigns fields through the SetProperty overloads, and hands arrays, dictionaries and
 * nested objects to their own readers. A pooled JSONObject holds the reference tables and nesting
 * depth for one call, while field lookups, accessors and constructors are cached in static
 * dictionaries shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Reflection;
using System.Reflection.Emit;
using System.IO;
using System.Globalization;
using System.Runtime.Serialization;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using UnityEngine;

namespace Dalrolin.Serialisation
{
    // Makes use of caching to avoid expensive reflection and pooling to reduce GC
    public static class JSONFormatter
    {
        /// <summary>
        /// Selects whether Serialise passes each finished string to the callback installed by
        /// SetOut.
        /// </summary>
        public enum DebugLevels
        {
            None,
            OutputSerialisedToConsole
        }

        /// <summary>
        /// Read once per Serialise call. It starts at None, the enum's first member, so nothing is
        /// output until it is set.
        /// </summary>
        public static DebugLevels DebugLevel
        {
            get;
            set;
        }

        /// <summary>
        /// A null argument installs an empty delegate, so Serialise can invoke outputCallback
        /// without checking for null.
        /// </summary>
        public static void SetOut(Action<string> output)
        {
            if (output == null)
            {
                outputCallback = delegate {};
                return;
            }

            outputCallback = output;
        }

        /// <summary>
        /// Starts as a no-op so output is silent until SetOut supplies a target.
        /// </summary>
        static Action<string> outputCallback = delegate {};

        /// <summary>
        /// Returns false for structs, meaning value types that are neither primitive nor enum.
        /// Returns true for primitives and enums, and for reference types returns whether a public
        /// parameterless constructor exists. New.Create treats false as the cue to build the
        /// instance without running a constructor.
        /// </summary>
        static bool HasDefaultConstructor(this Type t)
        {
            if (t.IsValueType && !t.IsPrimitive && !t.IsEnum)
            {
                return false;
            }

            if (t.IsValueType) {
                return true;
            }

            return t.GetConstructor(Type.EmptyTypes) != null;
        }

        /// <summary>
        /// Same test as the first branch of HasDefaultConstructor. FieldGetSetProvider uses it to
        /// choose plain reflection over compiled accessors.
        /// </summary>
        static bool IsStruct(Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum;
        }

        /// <summary>
        /// Builds one factory delegate per type and caches it, so compiling an expression tree is
        /// paid once per type rather than once per object.
        /// </summary>
        static class New
        {
            static Dictionary<Type, Func<object>> cachedNew = new Dictionary<Type, Func<object>>();

            public static T Create<T>()
            {
                return (T)Create(typeof(T));
            }

            /// <summary>
            /// string gets a factory returning the empty string, because string has no
            /// parameterless constructor. Types with one are built through a compiled
            /// Expression.New. All others, structs included, come from
            /// FormatterServices.GetUninitializedObject, which runs no constructor and leaves every
            /// field at its default.
            /// </summary>
            public static object Create(Type t)
            {
                Func<object> lambda;

                if (!cachedNew.TryGetValue(t, out lambda))
                {
                    if (t == typeof(string))
                    {
                        lambda = Expression.Lambda<Func<object>>(
                            Expression.Constant(string.Empty)
                        ).Compile();
                    }
                    else if (HasDefaultConstructor(t))
                    {
                        lambda = Expression.Lambda<Func<object>>(
                            Expression.New(t)
                        ).Compile();
                    }
                    else
                    {
                        // The lambda captures t, so the cached delegate keeps producing instances
                        // of this exact type.
                        lambda = () => FormatterServices.GetUninitializedObject(t);
                    }

                    cachedNew.Add(t, lambda);
                }

                // Each call runs the cached factory, so every call except the string case yields a
                // new instance.
                return lambda();
            }
        }

        /// <summary>
        /// Typed as object rather than written as a literal null, so SetProperty(ref, name,
        /// nullReference) binds to the object overload and stores null without passing through
        /// Convert.
        /// </summary>
        static readonly object nullReference = null;

        /// <summary>
        /// Matched by exact declared field type through HashSet.Contains, so a field typed as a
        /// base class or interface of a listed type is still written.
        /// </summary>
        static HashSet<Type> unserialisableTypes = new HashSet<Type>();

        // Classes with custom serialisation methods
        static Dictionary<Type, Func<string, object>> customDeserialisers = new Dictionary<Type, Func<string, object>>();
        /// <summary>
        /// Both tables are keyed on the exact type. SerialiseInternal consults customSerialisers
        /// only after strings, numbers, bools, enums and DateTime have been ruled out. Convert
        /// consults customDeserialisers only in its final branch.
        /// </summary>
        static Dictionary<Type, Func<object, string>> customSerialisers = new Dictionary<Type, Func<object, string>>();

        // Caches for more efficient field access
        static Dictionary<Type, Dictionary<string, FieldInfo>> cachedFieldInfoByName = new Dictionary<Type, Dictionary<string, FieldInfo>>();
        /// <summary>
        /// Holds the arrays returned by GetFields. These include the type's own private fields and
        /// inherited non-private ones, but not private fields declared in base classes.
        /// </summary>
        static Dictionary<Type, FieldInfo[]> cachedFieldInfo = new Dictionary<Type, FieldInfo[]>();
        /// <summary>
        /// One accessor pair per field, shared by reading and writing.
        /// </summary>
        static Dictionary<FieldInfo, FieldGetSetProvider> getSetProviders = new Dictionary<FieldInfo, FieldGetSetProvider>();

        // Buffer pooling
        static Stack<char[]> characterBufferPool = new Stack<char[]>(4);
        /// <summary>
        /// Lists and dictionaries are cleared by ReleaseObjectBuffer before they are pooled, so a
        /// caller must copy their contents out before releasing them.
        /// </summary>
        static Stack<List<object>> listObjectBufferPool = new Stack<List<object>>(4);
        static Stack<Dictionary<object, object>> dictionaryObjectBufferPool = new Stack<Dictionary<object, object>>(4);

		/// <summary>
		/// Initial length of a new char buffer and initial capacity of a new pooled list or
		/// dictionary.
		/// </summary>
		const int startingBufferSize = 16;
        /// <summary>
        /// Limit on how many class objects SerialiseClassInternal may nest inside one another.
        /// Lists and dictionaries do not count toward it.
        /// </summary>
        const int maxSerialisationDepth = 16;
        /// <summary>
        /// One indentation step, used by AppendTabs.
        /// </summary>
        const string tabSpaces = "    ";
        const string nullToken = "null";
        const string trueToken = "true";
        const string falseToken = "false";
		/// <summary>
		/// When references are preserved, an object's first property is "$id" on its first visit
		/// and "$ref" on any later visit.
		/// </summary>
		const string idToken = "$id";
		const string referenceToken = "$ref";

        // Int holder
        static int[] intBuffer = new int[6];

        /// <summary>
        /// Reflects over a type once and serves every later request from cachedFieldInfo.
        /// </summary>
        static FieldInfo[] GetFieldsForType(Type type)
        {
            FieldInfo[] fields;

            if (!cachedFieldInfo.TryGetValue(type, out fields))
            {
                fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                cachedFieldInfo.Add(type, fields);
            }

            return fields;
        }

        /// <summary>
        /// Builds a name-to-field map per type on first use. The map uses ordinal, case-sensitive
        /// comparison. Returns null for a name the type has no field for, which SetProperty and
        /// DeserialiseInternal treat as a property to skip.
        /// </summary>
        static FieldInfo GetFieldForType(Type type, string fieldName)
        {
            Dictionary<string, FieldInfo> fields;
            FieldInfo field;

            if (!cachedFieldInfoByName.TryGetValue(type, out fields))
            {
                var allFields = GetFieldsForType(type);
                fields = new Dictionary<string, FieldInfo>(allFields.Length, StringComparer.Ordinal);

                for (int i = 0; i < allFields.Length; ++i)
                {
                    var f = allFields[i];
                    fields.Add(f.Name, f);
                }

                cachedFieldInfoByName.Add(type, fields);
            }

            fields.TryGetValue(fieldName, out field);
            return field;
        }

        /// <summary>
        /// Creates the accessor pair for a field on first request and serves the cached one
        /// afterwards.
        /// </summary>
        static FieldGetSetProvider GetFieldGetterSetter(FieldInfo field)
        {
            FieldGetSetProvider provider;

            if (!getSetProviders.TryGetValue(field, out provider))
            {
                provider = new FieldGetSetProvider(field);
                getSetProviders.Add(field, provider);
            }

            return provider;
        }

        /// <summary>
        /// Pops a pooled buffer when one is free, otherwise allocates 16 characters. Because a
        /// popped buffer leaves the pool, nested calls such as ReadPropertyData inside a read never
        /// share a buffer.
        /// </summary>
        static char[] AllocateCharacterBuffer()
        {
            if (characterBufferPool.Count == 0)
            {
                return new char[startingBufferSize];
            }

            return characterBufferPool.Pop();
        }

        static List<object> AllocateListObjectBuffer()
        {
            if (listObjectBufferPool.Count == 0)
            {
                return new List<object>(startingBufferSize);
            }

            return listObjectBufferPool.Pop();
        }

        static Dictionary<object, object> AllocateDictionaryObjectBuffer()
        {
            if (dictionaryObjectBufferPool.Count == 0)
            {
                return new Dictionary<object, object>(startingBufferSize);
            }

            return dictionaryObjectBufferPool.Pop();
        }

        /// <summary>
        /// The buffer goes back uncleared. The caller must have copied what it needs, as Serialise
        /// and ReadPropertyData do with new string(...) first.
        /// </summary>
        static void ReleaseCharacterBuffer(char[] buffer)
        {
            characterBufferPool.Push(buffer);
        }

        /// <summary>
        /// Clearing here is why DeserialiseInternal must finish SetProperty before releasing the
        /// list it read.
        /// </summary>
        static void ReleaseObjectBuffer(List<object> buffer)
        {
            buffer.Clear();
            listObjectBufferPool.Push(buffer);
        }

        static void ReleaseObjectBuffer(Dictionary<object, object> buffer)
        {
            buffer.Clear();
            dictionaryObjectBufferPool.Push(buffer);
        }

        /// <summary>
        /// Returns unchanged while desiredBufferIndex is below the length. Otherwise it resizes to
        /// Maths.NextPowerOfTwo of that index, keeping the existing contents. Callers pass their
        /// write index plus the most characters they may add.
        /// </summary>
        static void ResizeBuffer<T>(ref T[] buffer, int desiredBufferIndex)
        {
            if (desiredBufferIndex < buffer.Length)
            {
                return;
            }

            Array.Resize(ref buffer, Maths.NextPowerOfTwo(desiredBufferIndex));
        }

        /// <summary>
        /// Reserves room for two quotes plus twice the string length, the worst case where every
        /// character gains a backslash. For example, the 3-character text a"b reserves 8 and writes
        /// the 6 characters "a\"b" including the quotes.
        /// </summary>
        static void AppendEscapedStringToBuffer(string value, bool asPropertyValue, ref char[] buffer, ref int bufferIndex)
        {
            ResizeBuffer(ref buffer, bufferIndex + 2 + value.Length * 2);

            if (asPropertyValue)
            {
                buffer[bufferIndex++] = '"';
            }
            
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                // Only CR, LF, the double quote and the backslash are escaped. ReadPropertyData
                // turns \r and \n back into control characters and reads \" and \\ as themselves.
                switch (c)
                {
                    case '\r':
                        buffer[bufferIndex++] = '\\';
                        buffer[bufferIndex++] = 'r';
                        break;

                    case '\n':
                        buffer[bufferIndex++] = '\\';
                        buffer[bufferIndex++] = 'n';
                        break;

                    case '"':
                    case '\\':
                        buffer[bufferIndex++] = '\\';
                        buffer[bufferIndex++] = c;
                        break;

                    default:
                        buffer[bufferIndex++] = c;
                        break;
                }
            }
            
            if (asPropertyValue)
            {
                buffer[bufferIndex++] = '"';
            }
        }

        /// <summary>
        /// Reserves room for one character, then writes it and advances the index.
        /// </summary>
        static void AppendToBuffer(char character, ref char[] buffer, ref int bufferIndex)
        {
            ResizeBuffer(ref buffer, bufferIndex + 1);
            buffer[bufferIndex++] = character;
        }

        /// <summary>
        /// Reserves room for the whole text before copying, because String.CopyTo does not grow the
        /// target.
        /// </summary>
        static void AppendToBuffer(string text, ref char[] buffer, ref int bufferIndex)
        {
            ResizeBuffer(ref buffer, bufferIndex + text.Length);
            text.CopyTo(0, buffer, bufferIndex, text.Length);
            bufferIndex += text.Length;
        }

        /// <summary>
        /// Writes count copies of the four-space step. A count of zero writes nothing.
        /// </summary>
        static void AppendTabs(int count, ref char[] buffer, ref int bufferIndex)
        {
            ResizeBuffer(ref buffer, bufferIndex + tabSpaces.Length * count);

            for (int i = 0; i < count; i++)
            {
                tabSpaces.CopyTo(0, buffer, bufferIndex, tabSpaces.Length);
                bufferIndex += tabSpaces.Length;
            }
        }

        /// <summary>
        /// Writes the name in quotes followed by a colon and a space. The extra 4 reserved
        /// characters are those two quotes, the colon and the space. A name hp becomes "hp":
        /// followed by a space, six characters in all. The name is copied as it is, without
        /// escaping.
        /// </summary>
        static void AppendPropertyNameToBuffer(string name, ref char[] buffer, ref int bufferIndex)
        {
            ResizeBuffer(ref buffer, bufferIndex + name.Length + 4);

            buffer[bufferIndex++] = '"';

            name.CopyTo(0, buffer, bufferIndex, name.Length);
            bufferIndex += name.Length;

            buffer[bufferIndex++] = '"';
            buffer[bufferIndex++] = ':';
            buffer[bufferIndex++] = ' ';
        }

        /// <summary>
        /// Wraps the value in quotes without escaping it. Used for enum names and custom-serialiser
        /// output.
        /// </summary>
        static void AppendPropertyValueToBuffer(string value, ref char[] buffer, ref int bufferIndex)
        {
            ResizeBuffer(ref buffer, bufferIndex + value.Length + 2);

            buffer[bufferIndex++] = '"';

            value.CopyTo(0, buffer, bufferIndex, value.Length);
            bufferIndex += value.Length;

            buffer[bufferIndex++] = '"';
        }

        /// <summary>
        /// Per-call state taken from ObjectPool. Serialising uses ReferenceToId, lastId and Depth.
        /// Deserialising uses IdToReference. Clear resets everything except Depth, which
        /// SerialiseClassInternal returns to zero by undoing each increment on its normal path.
        /// </summary>
        class JSONObject
        {
            public object Target;
            public bool PreserveReferences;

            public Dictionary<int, object> IdToReference = new Dictionary<int, object>();

            /// <summary>
            /// How many objects are being written inside one another.
            /// </summary>
            public int Depth;
            /// <summary>
            /// Keyed by the object's Equals and GetHashCode through the default comparer, so
            /// objects that compare equal are given the same id.
            /// </summary>
            public Dictionary<object, int> ReferenceToId = new Dictionary<object, int>();

            /// <summary>
            /// Counts ids registered while deserialising. It stays zero until the first object is
            /// registered, which lets CreateObjectOrGetReference skip its look-ahead.
            /// </summary>
            public int ReferenceCount
            {
                get
                {
                    return IdToReference.Count;
                }
            }

            int lastId;

            /// <summary>
            /// Returns true with the stored id for an object already seen. Otherwise it assigns the
            /// next id, starting at 0, and returns false. For example, a root that refers back to
            /// itself gets 0 on its first visit, and the second visit finds 0 and is written as a
            /// "$ref".
            /// </summary>
            public bool GetReferenceIdForObject(object obj, out int id)
            {
                if (!ReferenceToId.TryGetValue(obj, out id))
                {
                    id = lastId++;
                    ReferenceToId.Add(obj, id);
                    return false;
                }

                return true;
            }

            public bool TryGetReference(int id, out object obj)
            {
                return IdToReference.TryGetValue(id, out obj);
            }

            /// <summary>
            /// Dictionary.Add throws on a repeated id, so both callers check TryGetReference first.
            /// </summary>
            public void RegisterObject(int id, object obj)
            {
                IdToReference.Add(id, obj);
            }

            /// <summary>
            /// Returns null for an id that was never registered.
            /// </summary>
            public object GetObjectForReferenceId(int id)
            {
                object obj = null;
                IdToReference.TryGetValue(id, out obj);
                return obj;
            }

            /// <summary>
            /// Resets the id counter as well as both tables, so the next call taken from the pool
            /// numbers its objects from 0 again.
            /// </summary>
            public void Clear()
            {
                lastId = 0;

                Target = null;
                PreserveReferences = false;

                IdToReference.Clear();
                ReferenceToId.Clear();
            }
        }

        /// <summary>
        /// Writes one object as a brace block. With preserved references, the first visit writes
        /// "$id" and then the fields, and any later visit writes only {"$ref": n}, so a shared or
        /// cyclic object is stored once. A root with one int field hp of 5 gives {"$id": 0,"hp":
        /// 5}. Fields follow the order GetFieldsForType returns, each passed to SerialiseInternal
        /// under its field name.
        /// </summary>
        static void SerialiseClassInternal(object data, JSONObject jsonObj, ref char[] buffer, ref int bufferIndex)
        {
            var dataType = data.GetType();

            // Can't serialise abstract classes
            if (dataType.IsAbstract)
            {
                return;
            }

            // Class isn't serialisable
            if (dataType.IsDefined(typeof(NonSerializedAttribute), inherit: false))
            {
                return;
            }

            AppendToBuffer('{', ref buffer, ref bufferIndex);

            var fields = GetFieldsForType(dataType);

            if (jsonObj.PreserveReferences)
            {
                int id = 0;
                var isReference = jsonObj.GetReferenceIdForObject(data, out id);

                AppendPropertyNameToBuffer(isReference ? referenceToken : idToken, ref buffer, ref bufferIndex);
                AppendToBuffer(id.ToString(), ref buffer, ref bufferIndex);

                // A back-reference closes immediately and returns before the depth check, so
                // revisits never count toward the nesting limit.
                if (isReference)
                {
                    AppendToBuffer('}', ref buffer, ref bufferIndex);
                    return;
                }

                // The comma after the id is written only when the type has fields, so a type with
                // no fields becomes {"$id": 0}.
                if (fields.Length > 0)
                {
                    AppendToBuffer(',', ref buffer, ref bufferIndex);
                }
            }

            // Without preserved references a cyclic graph would recurse until the stack overflows.
            if (jsonObj.Depth >= maxSerialisationDepth)
            {
                throw new InvalidOperationException("Objects are nested deeper than " + maxSerialisationDepth + " levels; the graph may be cyclic.");
            }

            // The root runs at depth 0. An object sixteen class levels below the root is reached
            // with Depth 16 and throws.
            jsonObj.Depth++;

            // Serialise object fields as properties
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];

                // Skip the field if it doesn't fulfil the [Serialized] attribute requirements 
                // specified by the serializer
                if (field.IsDefined(typeof(NonSerializedAttribute), inherit: false) ||
                    unserialisableTypes.Contains(field.FieldType))
                {
                    continue;
                }

                // Serialise this property, but write a comma if there are more to follow
                var fieldGetterSetter = GetFieldGetterSetter(field);
                object fieldValue;

                if (fieldGetterSetter == null)
                {
                    fieldValue = field.GetValue(data);
                }
                else
                {
                    fieldValue = fieldGetterSetter.Get(data);
                }
                
                // Recursion into SerialiseInternal writes the field name and then its value, which
                // may nest further objects through this method.
                SerialiseInternal(fieldValue, jsonObj, field.Name, ref buffer, ref bufferIndex);

                // The comma is placed by position in the field array, after every index except the
                // last.
                if (i < fields.Length - 1)
                {
                    AppendToBuffer(',', ref buffer, ref bufferIndex);
                }
            }

            jsonObj.Depth--;
            AppendToBuffer('}', ref buffer, ref bufferIndex);
        }

        /// <summary>
        /// Serialises a serialisable object to a string.
        /// </summary>
        /// <param name="serialisableObject">The object to serialise.</param>
        public static string Serialise<TSerialisable>(this TSerialisable serialisableObject, bool preserveReferences = true) where TSerialisable : class
        {
            // The root always goes straight to SerialiseClassInternal, so it is written from its
            // fields even when it is a list or dictionary. preserveReferences defaults to true,
            // which adds "$id" entries and turns repeated objects into "$ref" entries.
            if (serialisableObject == null)
            {
                throw new ArgumentNullException("Object is null.");
            }

            var jsonObj = ObjectPool<JSONObject>.Pop();
            jsonObj.Target = serialisableObject;
            jsonObj.PreserveReferences = preserveReferences;

            char[] buffer = AllocateCharacterBuffer();
            int bufferIndex = 0;

            SerialiseClassInternal(serialisableObject, jsonObj, ref buffer, ref bufferIndex);

            // Copies only the written prefix, since the pooled buffer may be longer than the text.
            string result = new string(buffer, 0, bufferIndex);

            var debugLevel = DebugLevel;
            if (debugLevel == DebugLevels.OutputSerialisedToConsole)
            {
                outputCallback(result);
            }

            // The buffer and the JSONObject return to their pools only after the result string has
            // been copied out.
            ReleaseCharacterBuffer(buffer);

            jsonObj.Clear();
            ObjectPool<JSONObject>.Push(jsonObj);

            return result;
        }

        // Make some simple helper methods to convert from char to int and vice versa.
        // This is done instead of using the char.GetNumericValue(), char.ToString() 
        // in order to reduce any garbage side effcets
        static char ToDigit(int value)
        {
            // Valid only for 0 to 9. Callers split larger values into digits first.
            return (char)(value + '0');
        }

        static int FromDigit(char value)
        {
            return value - '0';
        }

        /// <summary>
        /// Writes exactly two digits without reserving space, so the caller must have resized the
        /// buffer. A value of 7 becomes 07. Values must lie between 0 and 99.
        /// </summary>
        static void AppendTwoDigitIntegerToBuffer(int value, ref char[] buffer, ref int bufferIndex)
        {
            buffer[bufferIndex++] = ToDigit(value / 10);
            buffer[bufferIndex++] = ToDigit(value % 10);
        }

        /// <summary>
        /// Writes 14 digits in the order second, minute, hour, day, month, then the year split into
        /// Year / 100 and Year % 100. A year of 987 is written as 09 then 87. Milliseconds, ticks
        /// below a second and Kind are not written.
        /// </summary>
        static void SerialiseDateTimeToBuffer(DateTime dateTime, ref char[] buffer, ref int bufferIndex)
        {
            // All 14 digits are reserved at once because AppendTwoDigitIntegerToBuffer never
            // resizes.
            ResizeBuffer(ref buffer, bufferIndex + 14);

            AppendTwoDigitIntegerToBuffer(dateTime.Second, ref buffer, ref bufferIndex);
            AppendTwoDigitIntegerToBuffer(dateTime.Minute, ref buffer, ref bufferIndex);
            AppendTwoDigitIntegerToBuffer(dateTime.Hour, ref buffer, ref bufferIndex);
            AppendTwoDigitIntegerToBuffer(dateTime.Day, ref buffer, ref bufferIndex);
            AppendTwoDigitIntegerToBuffer(dateTime.Month, ref buffer, ref bufferIndex);
            AppendTwoDigitIntegerToBuffer(dateTime.Year / 100, ref buffer, ref bufferIndex);
            AppendTwoDigitIntegerToBuffer(dateTime.Year % 100, ref buffer, ref bufferIndex);
        }

        /// <summary>
        /// Reverses SerialiseDateTimeToBuffer by reading each digit as its offset from '0'. The
        /// result has DateTimeKind.Unspecified. A component outside its valid range makes the
        /// DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        static DateTime DeserialiseDateTime(string value)
        {
            // Faster value reserving and less GC - at the cost of maintainability.
            // The format is SSmmhhddMMyyyy
            if (value.Length != 14)
            {
                throw new Exception("DateTime value must be 14 characters.");
            }

            int second = FromDigit(value[0]) * 10;
            second += FromDigit(value[1]);

            int minute = FromDigit(value[2]) * 10;
            minute += FromDigit(value[3]);

            int hour = FromDigit(value[4]) * 10;
            hour += FromDigit(value[5]);

            int day = FromDigit(value[6]) * 10;
            day += FromDigit(value[7]);

            int month = FromDigit(value[8]) * 10;
            month += FromDigit(value[9]);

            // The four year digits rebuild the full year, so 0987 gives 987.
            int year = FromDigit(value[10]) * 1000;
            year += FromDigit(value[11]) * 100;
            year += FromDigit(value[12]) * 10;
            year += FromDigit(value[13]);

            return new DateTime(year: year, month: month, day: day, hour: hour, minute: minute, second: second);
        }

        /// <summary>
        /// Writes the property name when one is given, then the value by its runtime type, checking
        /// the types in the order below. List elements and dictionary values are passed with no
        /// name, so only the value is written. Primitives not listed here, such as short, byte,
        /// char or decimal, pass none of the early checks and reach the final branch as value
        /// types.
        /// </summary>
        static void SerialiseInternal(object data, JSONObject jsonObj, string propertyName, ref char[] buffer, ref int bufferIndex)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                AppendPropertyNameToBuffer(propertyName, ref buffer, ref bufferIndex);
            }

            // Without a type, it's a null value
            if (data == null)
            {
                // A null value is written as the bare null token, which DeserialiseInternal turns
                // back into a null field.
                AppendToBuffer(nullToken, ref buffer, ref bufferIndex);
                return;
            }

            Type dataType = data.GetType();

            // Simple value types are serialised first to avoid unnecessary logic being performed 
            // on simple types or conversions
            if (data is string)
            {
                // Strings are escaped and quoted, and ReadPropertyData undoes the escapes when
                // reading.
                AppendEscapedStringToBuffer((string)data, true, ref buffer, ref bufferIndex);
                return;
            }

            if (data is int)
            {
                AppendToBuffer(((int)data).ToString(), ref buffer, ref bufferIndex);
                return;
            }

            if (data is float)
            {
                // Invariant culture keeps the decimal point a dot whatever the machine's locale,
                // matching the invariant parse in Convert.
                AppendToBuffer(((float)data).ToString(CultureInfo.InvariantCulture), ref buffer, ref bufferIndex);
                return;
            }

            if (data is bool)
            {
                AppendToBuffer((bool)data ? trueToken : falseToken, ref buffer, ref bufferIndex);
                return;
            }

            if (data is ulong)
            {
                AppendToBuffer(((ulong)data).ToString(CultureInfo.InvariantCulture), ref buffer, ref bufferIndex);
                return;
            }

            if (data is long)
            {
                AppendToBuffer(((long)data).ToString(CultureInfo.InvariantCulture), ref buffer, ref bufferIndex);
                return;
            }

            if (data is double)
            {
                // The R format round-trips, so the text parses back to the same double.
                AppendToBuffer(((double)data).ToString("R", CultureInfo.InvariantCulture), ref buffer, ref bufferIndex);
                return;
            }
            
            if (dataType.IsEnum)
            {
                // An enum is written as its name in quotes and parsed back by name in Convert.
                AppendPropertyValueToBuffer(EnumExtensions.GetName(data), ref buffer, ref bufferIndex);
                return;
            }
            
            // A DateTime is written as a quoted 14-digit string in the layout DeserialiseDateTime
            // expects.
            if (data is DateTime)
            {
                var dateTime = (DateTime)data;
                
                AppendToBuffer('"', ref buffer, ref bufferIndex);
                SerialiseDateTimeToBuffer(dateTime, ref buffer, ref bufferIndex);
                AppendToBuffer('"', ref buffer, ref bufferIndex);
                return;
            }

            // Is it a registered custom type?
            Func<object, string> customSerialiser;
            // The custom serialiser is called up to twice: once to test for null or empty, and
            // again to produce the text. A null or empty result is written as the null token.
            if (customSerialisers.TryGetValue(dataType, out customSerialiser))
            {
                if (string.IsNullOrEmpty(customSerialiser(data)))
                {
                    AppendToBuffer(nullToken, ref buffer, ref bufferIndex);
                    return;
                }

                AppendPropertyValueToBuffer(customSerialiser(data), ref buffer, ref bufferIndex);
                return;
            }

            // If data is a list, serialise it as an array
            if (data is IList)
            {
                IList collection = (IList)data;

                AppendToBuffer('[', ref buffer, ref bufferIndex);

                for (int i = 0; i < collection.Count; i++)
                {
                    SerialiseInternal(collection[i], jsonObj, propertyName: null, buffer: ref buffer, bufferIndex: ref bufferIndex);
                    if (i < collection.Count - 1)
                    {
                        AppendToBuffer(',', ref buffer, ref bufferIndex);
                    }
                }

                AppendToBuffer(']', ref buffer, ref bufferIndex);
                return;
            }

            // If data is a dictionary, serialise it as a class
            if (data is IDictionary)
            {
                IDictionary collection = (IDictionary)data;

                AppendToBuffer('{', ref buffer, ref bufferIndex);

                int count = collection.Count;
                foreach (object key in collection.Keys)
                {
                    object value = collection[key];

                    AppendPropertyNameToBuffer(key.ToString(), ref buffer, ref bufferIndex);
                    SerialiseInternal(value, jsonObj, propertyName: null, buffer: ref buffer, bufferIndex: ref bufferIndex);

                    count--;
                    if (count != 0)
                    {
                        AppendToBuffer(',', ref buffer, ref bufferIndex);
                    }
                }

                AppendToBuffer('}', ref buffer, ref bufferIndex);
                return;
            }

            // If data is anything else, serialise as a class
            if (dataType.IsClass || (dataType.IsValueType && !dataType.IsEnum))
            {
                SerialiseClassInternal(data, jsonObj, ref buffer, ref bufferIndex);
            }
        }

        /// <summary>
        /// Reads one value starting at readIndex, which sits just past the opening quote for quoted
        /// text. Quoted text stops at the closing quote and leaves readIndex on it. Unquoted text
        /// stops at a comma, space, } or ], leaving readIndex one before it so the caller's
        /// increment lands on that character. For 5, starting at index 10, the comma at 11 sends
        /// readIndex back to 10 and the method returns 5. If no terminator appears, it reads to the
        /// end of the data.
        /// </summary>
        static string ReadPropertyData(string data, bool outsideQuotes, ref int readIndex) 
        {
            char[] buffer = AllocateCharacterBuffer();
            int bufferIndex = 0;

            while (readIndex < data.Length)
            {
                char c = data[readIndex];

                // Is it a valid escape?
                if (c == '\\' && readIndex + 1 < data.Length)
                {
                    char next = data[readIndex + 1];
                    switch (next)
                    {
                        case 'n':
                            c = '\n';
                            break;

                        case 'r':
                            c = '\r';
                            break;

                        // Any other escaped character is kept as itself, so \" gives a quote and
                        // \t gives the letter t.
                        default:
                            c = next;
                            break;
                    }

                    // Skips the backslash here. The increment after the append then moves past the
                    // escaped character.
                    readIndex++;
                }
                else if (c == '"') // We're at the end of the string
                {
                    break;
                }
                else if (outsideQuotes) // Is the char out of quotes?
                {
                    // Check whether we've hit a break character
                    if (c == ',' || c == ' ' || c == '}' || c == ']')
                    {
                        --readIndex;
                        break;
                    }
                }

                AppendToBuffer(c, ref buffer, ref bufferIndex);
                readIndex++;
            }

            string result = new string(buffer, 0, bufferIndex);
            ReleaseCharacterBuffer(buffer); 
            return result;
        }

        /// <summary>
        /// Turns text into a value of the target type. int and float fall back to 0 when parsing
        /// fails. Failed bool, ulong, long, double and enum parses fall through to
        /// InvalidCastException. Custom deserialisers are consulted only for types not matched
        /// above.
        /// </summary>
        static object Convert(Type toType, string propertyValue)
        {
            // Is it a string?
            if (toType == typeof(string))
            {
                return propertyValue;
            }

            // Is it a primitive type?
            if (toType == typeof(int))
            {
                int result;
                // Parsing uses the invariant culture, matching how SerialiseInternal writes
                // numbers.
                if (int.TryParse(propertyValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }

                return 0;
            }

            if (toType == typeof(float))
            {
                float result;
                if (float.TryParse(propertyValue, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }

                return 0f;
            }

            if (toType == typeof(bool))
            {
                bool result;
                if (bool.TryParse(propertyValue, out result))
                {
                    return result;
                }
            }
            else if (toType == typeof(ulong))
            {
                ulong result;
                if (ulong.TryParse(propertyValue, out result))
                {
                    return result;
                }
            }
            else if (toType == typeof(long))
            {
                long result;
                if (long.TryParse(propertyValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
            }
            else if (toType == typeof(double))
            {
                double result;
                if (double.TryParse(propertyValue, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
            }
            else if (toType == typeof(DateTime))
            {
                // Throws when the text is not exactly 14 characters long.
                return DeserialiseDateTime(propertyValue);
            }
            else if (toType.IsEnum) // Is it an enum?
            {
                object value;
                if (EnumExtensions.TryParse(toType, propertyValue, true, out value))
                {
                    return value;
                }
            }
            else
            {
                // Is it a registered custom type?
                Func<string, object> customDeserialiser;
                if (customDeserialisers.TryGetValue(toType, out customDeserialiser))
                {
                    return customDeserialiser(propertyValue);
                }
            }
            
            throw new InvalidCastException("Type " + toType + " not supported.");
        }

        /// <summary>
        /// Handles number and quoted-string values, converting the text to the field's declared
        /// type. A name the type has no field for is ignored. A field whose type Convert cannot
        /// handle makes Convert throw InvalidCastException.
        /// </summary>
        static void SetProperty(ref object obj, string propertyName, string propertyValue)
        {
            var objType = obj.GetType();
            var isNullReference = (propertyValue == null);

            var propertyInfo = GetFieldForType(objType, propertyName);
            if (propertyInfo == null)
            {
                return;
            }

            Type propertyType = propertyInfo.FieldType;

            var fieldGetterSetter = GetFieldGetterSetter(propertyInfo);
            if (fieldGetterSetter == null)
            {
                propertyInfo.SetValue(obj, isNullReference ? null : Convert(propertyType, propertyValue));
                return;
            }

            fieldGetterSetter.Set(obj, isNullReference ? null : Convert(propertyType, propertyValue));
        }

        /// <summary>
        /// The caller has already found the field. A field already holding a dictionary has that
        /// same instance cleared and refilled, so anything else holding it sees the new entries.
        /// Otherwise a new instance is created through New.Create. Entries arrive already converted
        /// by DeserialiseDictionaryInternal. Only fields typed exactly as Dictionary&lt;,&gt; are
        /// assigned.
        /// </summary>
        static void SetProperty(object obj, string propertyName, Dictionary<object, object> propertyValue)
        {
            var propertyInfo = GetFieldForType(obj.GetType(), propertyName);

            Type dictionaryType = propertyInfo.FieldType;
            Type[] genericArgs = dictionaryType.GetGenericArguments();
            
            Type fromKeyType = genericArgs[0];
            Type fromValueType = genericArgs[1];

            if (dictionaryType.IsGenericType &&
                dictionaryType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary newDictionary = (IDictionary)propertyInfo.GetValue(obj);

                if (newDictionary != null)
                {
                    newDictionary.Clear();
                }
                else
                {
                    newDictionary = (IDictionary)New.Create(dictionaryType);
                }

                foreach (var pair in propertyValue)
                {
                    newDictionary.Add(pair.Key, pair.Value);
                }

                propertyInfo.SetValue(obj, newDictionary);
            }
        }

        /// <summary>
        /// An array field gets a new array of exactly the element count. A List&lt;T&gt; field
        /// reuses its existing list after clearing it, or gets a new one. Elements go through the
        /// IList indexer or Add, which reject values of the wrong type. Fields of other types are
        /// left unchanged.
        /// </summary>
        static void SetProperty(object obj, string propertyName, List<object> propertyValue)
        {
            Type objType = obj.GetType();

            var propertyInfo = GetFieldForType(objType, propertyName);
            Type propertyType = (propertyInfo == null ? objType : propertyInfo.FieldType);

            if (propertyType.HasElementType)
            {
                IList newList = Array.CreateInstance(propertyType.GetElementType(), propertyValue.Count);

                for (int i = 0; i < propertyValue.Count; ++i)
                {
                    newList[i] = propertyValue[i];
                }

                propertyInfo.SetValue(obj, newList);
            }
            else if (propertyType.IsGenericType && 
                     propertyType.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList newList = (IList)propertyInfo.GetValue(obj);

                if (newList != null)
                {
                    newList.Clear();
                }
                else
                {
                    newList = (IList)New.Create(propertyType);
                }

                for (int i = 0; i < propertyValue.Count; ++i)
                {
                    newList.Add(propertyValue[i]);
                }

                propertyInfo.SetValue(obj, newList);
            }
        }

        /// <summary>
        /// Stores an already-built value such as a bool, null or nested object as it is. The
        /// compiled setter casts it to the field type, so a boxed bool fits a bool field and a
        /// mismatched value throws InvalidCastException.
        /// </summary>
        static void SetProperty(ref object obj, string propertyName, object propertyValue)
        {
            var propertyInfo = GetFieldForType(obj.GetType(), propertyName);
            if (propertyInfo == null)
            {
                return;
            }

            var fieldGetterSetter = GetFieldGetterSetter(propertyInfo);
            if (fieldGetterSetter == null)
            {
                propertyInfo.SetValue(obj, propertyValue);
                return;
            }

            fieldGetterSetter.Set(obj, propertyValue);
        }

        /// <summary>
        /// Reads entries starting just past the opening brace. currentKey alternates roles: a
        /// quoted string or object read while it is null becomes the key, converted to the key
        /// type, and the next value is added under that key. For Dictionary&lt;string,int&gt;,
        /// reading {"a": 1} converts "a" to the key and "1" to the int 1. Colons, commas and spaces
        /// fall through to the increment. Booleans and nulls are added without conversion, and a
        /// repeated key makes Dictionary.Add throw.
        /// </summary>
        static Dictionary<object, object> DeserialiseDictionaryInternal<TSerialisable>(TSerialisable deserialisedObject, JSONObject jsonObj, string propertyName, string data, ref int readIndex) 
            where TSerialisable : class
        {
            Dictionary<object, object> collection = AllocateDictionaryObjectBuffer();

            var propertyInfo = GetFieldForType(deserialisedObject.GetType(), propertyName);

            Type dictionaryType = propertyInfo.FieldType;
            Type[] genericArgs = dictionaryType.GetGenericArguments();

            Type fromKeyType = genericArgs[0];
            Type fromValueType = genericArgs[1];

            // Deserialise values
            object currentKey = null;

            while (readIndex < data.Length)
            {
                char readChar = data[readIndex];

                // Null
                if (readChar == 'n')
                {
                    if (currentKey == null)
                    {
                        throw new Exception("Null token encountered outside of property value.");
                    }

                    if (!IsNullValue(data, ref readIndex))
                    {
                        throw new Exception("Expected null token, found something else.");
                    }

                    collection.Add(currentKey, nullReference);
                    currentKey = null;
                }
                // Boolean
                else if (readChar == 'f' || readChar == 't')
                {
                    if (currentKey == null)
                    {
                        throw new Exception("Boolean encountered outside of property value.");
                    }

                    bool boolean;
                    if (!TryGetBoolean(data, ref readIndex, out boolean))
                    {
                        throw new Exception("Expected boolean, found something else.");
                    }

                    collection.Add(currentKey, boolean);
                    currentKey = null;
                }
                // Numbers
                else if ((readChar >= '0' && readChar <= '9') || readChar == '-')
                {
                    if (currentKey == null)
                    {
                        throw new Exception("Number encountered outside of property value.");
                    }

                    string number = ReadPropertyData(data, true, ref readIndex);

                    collection.Add(currentKey, Convert(fromValueType, number));
                    currentKey = null;
                }
                // Strings
                else if (readChar == '"')
                {
                    if (currentKey == null)
                    {
                        ++readIndex;
                        currentKey = Convert(fromKeyType, ReadPropertyData(data, false, ref readIndex));
                    }
                    else
                    {
                        ++readIndex;
                        string value = ReadPropertyData(data, false, ref readIndex);

                        collection.Add(currentKey, Convert(fromValueType, value));
                        currentKey = null;
                    }
                }
                // Array value
                else if (readChar == '[')
                {
                    if (currentKey == null)
                    {
                        throw new Exception("Array encountered outside of property value.");
                    }

                    readIndex++;
                    collection.Add(currentKey, DeserialiseInnerListInternal(fromValueType, jsonObj, data, ref readIndex));
                    currentKey = null;
                }
                // Class
                else if (readChar == '{')
                {
                    readIndex++;

                    if (currentKey == null)
                    {
                        currentKey = DeserialiseObjectInternal(fromKeyType, jsonObj, data, ref readIndex);
                    }
                    else
                    {
                        // The nested reader returns with readIndex on its own closing brace, and
                        // the increment below skips it, so the dictionary never mistakes it for
                        // its own end.
                        object value = DeserialiseObjectInternal(fromValueType, jsonObj, data, ref readIndex);
                        collection.Add(currentKey, value);
                        currentKey = null;
                    }
                }
                // End of class
                else if (readChar == '}')
                {
                    // Returns with readIndex on the closing brace. The returned pooled dictionary
                    // now belongs to the caller, which must release it.
                    return collection;
                }

                readIndex++;
            }

            // The buffer goes back to the pool before the throw, because the caller never receives
            // it.
            ReleaseObjectBuffer(collection);
            throw new Exception("Dictionary deserialisation failed.");
        }

        /// <summary>
        /// Reads elements starting just past the opening bracket. The element type comes from the
        /// named field: an array's element type, otherwise the first generic argument, otherwise
        /// the type itself. When the name matches no field, as with string.Empty from
        /// DeserialiseInnerListInternal, the owner's own type is used instead. An owner of type
        /// List&lt;int&gt; therefore converts the text 3 to the int 3.
        /// </summary>
        static List<object> DeserialiseListInternal<TSerialisable>(TSerialisable deserialisedObject, JSONObject jsonObj, string propertyName, string data, ref int readIndex)
            where TSerialisable : class
        {
            List<object> collection = AllocateListObjectBuffer();

            var propertyInfo = GetFieldForType(deserialisedObject.GetType(), propertyName);
            Type propertyType = (propertyInfo == null ? deserialisedObject.GetType() : propertyInfo.FieldType);

            // Deserialise values
            Type toType = null;
            if (propertyType.HasElementType)
            {
                toType = propertyType.GetElementType();
            }
            else if (propertyType.IsGenericType)
            {
                toType = propertyType.GetGenericArguments()[0];
            }
            else
            {
                toType = propertyType;
            }

            while (readIndex < data.Length) 
            {
                char readChar = data[readIndex];

                // Null
                if (readChar == 'n')
                {
                    if (!IsNullValue(data, ref readIndex))
                    {
                        throw new Exception("Expected null token, found something else.");
                    }

                    // Nulls and booleans are added untyped. The final SetProperty or list copy
                    // casts them to the element type.
                    collection.Add(nullReference);
                }
                // Boolean
                else if (readChar == 'f' || readChar == 't')
                {
                    bool boolean;
                    if (!TryGetBoolean(data, ref readIndex, out boolean))
                    {
                        throw new Exception("Expected boolean, found something else.");
                    }

                    collection.Add(boolean);
                }
                // Numbers
                else if ((readChar >= '0' && readChar <= '9') || readChar == '-')
                {
                    string number = ReadPropertyData(data, true, ref readIndex);

                    collection.Add(Convert(toType, number));
                }
                // Strings
                else if (readChar == '"')
                {
                    readIndex++;
                    string value = ReadPropertyData(data, false, ref readIndex);

                    collection.Add(Convert(toType, value));
                }
                // Inner array
                else if (readChar == '[')
                {
                    readIndex++;
                    collection.Add(DeserialiseInnerListInternal(toType, jsonObj, data, ref readIndex));
                }
                // Class
                else if (readChar == '{')
                {
                    readIndex++;
                    object value = DeserialiseObjectInternal(toType, jsonObj, data, ref readIndex);
                    collection.Add(value);
                }
                // End of array
                else if (readChar == ']')
                {
                    // Returns with readIndex on the closing bracket, leaving the caller's
                    // increment to step past it.
                    return collection;
                }

                readIndex++;
            }

            ReleaseObjectBuffer(collection);
            throw new Exception("List deserialisation failed.");
        }

        /// <summary>
        /// Reads an array held in a list or a dictionary into a new list or array of listType. An
        /// empty one stands in as the owner, whose own type gives the element type.
        /// </summary>
        static IList DeserialiseInnerListInternal(Type listType, JSONObject jsonObj, string data, ref int readIndex)
        {
            // For arrays, a zero-length placeholder only supplies the element type to
            // DeserialiseListInternal. It is replaced once the element count is known.
            IList list = listType.IsArray ? Array.CreateInstance(listType.GetElementType(), 0) : (IList)New.Create(listType);
            List<object> elements = DeserialiseListInternal(list, jsonObj, string.Empty, data, ref readIndex);

            if (listType.IsArray)
            {
                list = Array.CreateInstance(listType.GetElementType(), elements.Count);
            }

            for (int i = 0; i < elements.Count; ++i)
            {
                if (listType.IsArray)
                {
                    list[i] = elements[i];
                }
                else
                {
                    list.Add(elements[i]);
                }
            }

            // The pooled element list is released only after every element has been copied into
            // the result.
            ReleaseObjectBuffer(elements);
            return list;
        }

        /// <summary>
        /// The caller guarantees the field exists. The field's declared type is the type created,
        /// since the text carries no type name. A back-reference is returned directly, and anything
        /// else is read through the Type overload.
        /// </summary>
        static object DeserialiseObjectInternal<TSerialisable>(TSerialisable deserialisedObject, JSONObject jsonObj, string propertyName, string data, ref int readIndex) 
            where TSerialisable : class
        {
            var propertyInfo = GetFieldForType(deserialisedObject.GetType(), propertyName);
            Type propertyType = propertyInfo.FieldType;

            object obj;
            if (CreateObjectOrGetReference(propertyType, data, jsonObj, ref readIndex, out obj))
            {
                return obj;
            }

            return DeserialiseObjectInternal(propertyType, jsonObj, data, ref readIndex);
        }

        /// <summary>
        /// Either resolves a registered "$ref", in which case readIndex already sits on that
        /// block's closing brace, or creates a fresh instance and fills its fields from the text.
        /// </summary>
        static object DeserialiseObjectInternal(Type type, JSONObject jsonObj, string data, ref int readIndex)
        {
            object obj;
            if (CreateObjectOrGetReference(type, data, jsonObj, ref readIndex, out obj))
            {
                return obj;
            }
            
            DeserialiseInternal(ref obj, jsonObj, data, ref readIndex);
            return obj;
        }

        /// <summary>
        /// Entry point for the root object. It follows the same steps as the Type overload, typed
        /// to TSerialisable.
        /// </summary>
        static TSerialisable DeserialiseObjectInternal<TSerialisable>(string data, JSONObject jsonObj, ref int readIndex)
            where TSerialisable : class
        {
            object obj;
            if (CreateObjectOrGetReference(typeof(TSerialisable), data, jsonObj, ref readIndex, out obj))
            {
                return (TSerialisable)obj;
            }
            
            DeserialiseInternal(ref obj, jsonObj, data, ref readIndex);
            return (TSerialisable)obj;
        }

        /// <summary>
        /// Looks ahead with a local index, so readIndex moves only when a reference resolves. Only
        /// a block whose first property is "$ref", holding an id already registered, returns true.
        /// Every other case creates a fresh instance and returns false, leaving DeserialiseInternal
        /// to read the same text, "$id" and "$ref" included. For "$ref": 0} with id 0 registered,
        /// the name is read, the colon and space are skipped, 0 is read, and the registered object
        /// is returned.
        /// </summary>
        static bool CreateObjectOrGetReference(Type type, string data, JSONObject jsonObj, ref int readIndex, out object obj)
        {
            obj = null;

            // Don't bother resolving references if we haven't got any
            if (jsonObj.ReferenceCount == 0 || type.IsPrimitive)
            {
                obj = New.Create(type);
                return false;
            }

            var propertyName = string.Empty;
            var referenceId = -1;

            for (int i = readIndex; i < data.Length; ++i)
            {
                var readChar = data[i];

                if (char.IsWhiteSpace(readChar))
                {
                    continue;
                }

                switch (readChar)
                {
                    // Reaching a brace before any "$ref" name means this block does not begin with
                    // a reference.
                    case '{':
                    case '}':
                        obj = New.Create(type);
                        return false;
                    
                    case '"':
                        if (string.IsNullOrEmpty(propertyName))
                        {
                            ++i;
                            // ReadPropertyData leaves i on the closing quote, and the loop's
                            // increment moves past it.
                            propertyName = ReadPropertyData(data, false, ref i);
                            if (propertyName != referenceToken)
                            {
                                obj = New.Create(type);
                                return false;
                            }
                        }
                        else
                        {
                            obj = New.Create(type);
                            return false;
                        }
                        // The name was "$ref", so the scan continues past the colon and space to
                        // find its number.
                        break;

                    case '0': case '1': case '2': 
                    case '3': case '4': case '5': 
                    case '6': case '7': case '8': 
                    case '9': case '-':
                        if (string.IsNullOrEmpty(propertyName))
                        {
                            obj = New.Create(type);
                            return false;
                        }
                        
                        var number = ReadPropertyData(data, true, ref i);
                        if (propertyName == referenceToken)
                        {
                            referenceId = (int)Convert(typeof(int), number);
                            if (jsonObj.TryGetReference(referenceId, out obj))
                            {
                                // Points readIndex at this block's closing brace. The caller
                                // returns the shared object, and its own increment moves past the
                                // brace.
                                readIndex = data.IndexOf('}', i);
                                return true;
                            }

                            // A "$ref" to an id not yet registered gets a fresh object, and
                            // DeserialiseInternal registers it under that id when it reaches the
                            // closing brace.
                            obj = New.Create(type);
                            return false;
                        }
                        else
                        {
                            obj = New.Create(type);
                            return false;
                        }

                    default:
                        continue;
                }
            }

            obj = New.Create(type);
            return false;
        }

        /// <summary>
        /// On a match, readIndex is left on the final l so the caller's increment moves past the
        /// token. The length check requires at least one character after the token, such as the
        /// comma or brace that follows a value.
        /// </summary>
        static bool IsNullValue(string data, ref int readIndex)
        {
            if (readIndex + nullToken.Length >= data.Length)
            {
                return false;
            }

            for (int j = 0; j < nullToken.Length; j++)
            {
                if (data[readIndex + j] != nullToken[j])
                {
                    return false;
                }
            }

            readIndex += nullToken.Length - 1; // We want to land after the last character of nullToken
            return true;
        }

        /// <summary>
        /// Picks true or false from the first character, then matches the whole token. For true,
        /// starting at index 20, readIndex ends on 23, the final e. Like IsNullValue, it requires
        /// one more character after the token.
        /// </summary>
        static bool TryGetBoolean(string data, ref int readIndex, out bool value)
        {
            value = false;

            if (readIndex >= data.Length)
            {
                return false;
            }

            char read = data[readIndex];
            if (read != trueToken[0] && read != falseToken[0])
            {
                return false;
            }

            string boolToken = falseToken;
            if (read == trueToken[0])
            {
                boolToken = trueToken;
                value = true;
            }

            if (readIndex + boolToken.Length >= data.Length)
            {
                return false;
            }

            for (int j = 0; j < boolToken.Length; j++)
            {
                if (data[readIndex + j] != boolToken[j])
                {
                    return false;
                }
            }

            readIndex += boolToken.Length - 1; // We want to land after the last character of boolToken
            return true;
        }

        /// <summary>
        /// Fills the fields of deserialisedObject, starting just past its opening brace. An empty
        /// propertyName means a name is expected next: a quoted string becomes the name, and the
        /// value token that follows is assigned to that field, which clears the name again. Colons,
        /// commas, whitespace and any other characters fall through to the increment. The method
        /// returns on the object's closing brace and throws if the text ends first.
        /// </summary>
        static void DeserialiseInternal<TSerialisable>(ref TSerialisable deserialisedObject, JSONObject jsonObj, string data, ref int readIndex) 
            where TSerialisable : class
        {
            string propertyName = string.Empty;
            int referenceId = -1;

            while (readIndex < data.Length) 
            {
                char readChar = data[readIndex];

                // Null
                if (readChar == 'n')
                {
                    if (string.IsNullOrEmpty(propertyName))
                    {
                        throw new Exception("Null token encountered outside of property value.");
                    }

                    if (!IsNullValue(data, ref readIndex))
                    {
                        throw new Exception("Expected null token, found something else.");
                    }

                    // Copying into an object local allows the ref SetProperty overload to be
                    // called, and the result is cast back afterwards.
                    object __deserialisedObject__ = deserialisedObject;
                    SetProperty(ref __deserialisedObject__, propertyName, nullReference);
                    deserialisedObject = __deserialisedObject__ as TSerialisable;

                    propertyName = string.Empty;
                }
                // Boolean
                else if (readChar == 'f' || readChar == 't')
                {
                    if (string.IsNullOrEmpty(propertyName))
                    {
                        throw new Exception("Boolean encountered outside of property value.");
                    }

                    bool boolean;
                    if (!TryGetBoolean(data, ref readIndex, out boolean))
                    {
                        throw new Exception("Expected boolean, found something else.");
                    }

                    object __deserialisedObject__ = deserialisedObject;
                    // Boxing to object selects the object overload, so the bool is stored directly
                    // without passing through Convert.
                    SetProperty(ref __deserialisedObject__, propertyName, (object)boolean);
                    deserialisedObject = __deserialisedObject__ as TSerialisable;

                    propertyName = string.Empty;
                }
                // Numbers
                else if ((readChar >= '0' && readChar <= '9') || readChar == '-')
                {
                    if (string.IsNullOrEmpty(propertyName))
                    {
                        throw new Exception("Number encountered outside of property value.");
                    }

                    string number = ReadPropertyData(data, true, ref readIndex);

                    // "$id" and "$ref" are bookkeeping rather than fields. Their number is kept as
                    // referenceId and never written to the object. An object is registered when
                    // its "$id" is read, so the objects inside it can refer back to it.
                    if (propertyName == idToken || propertyName == referenceToken)
                    {
                        // Convert gives 0 when the id text does not parse as an int.
                        referenceId = (int)Convert(typeof(int), number);

                        object registered;
                        if (propertyName == idToken && !jsonObj.TryGetReference(referenceId, out registered))
                        {
                            jsonObj.RegisterObject(referenceId, deserialisedObject);
                        }
                    }
                    else
                    {
                        object __deserialisedObject__ = deserialisedObject;
                        // Passing the text as a string selects the overload that converts it to
                        // the field type, so 1.5 becomes a float for a float field and stays text
                        // for a string field.
                        SetProperty(ref __deserialisedObject__, propertyName, number);
                        deserialisedObject = __deserialisedObject__ as TSerialisable;
                    }

                    propertyName = string.Empty;
                }
                // Strings
                else if (readChar == '"')
                {
                    if (string.IsNullOrEmpty(propertyName))
                    {
                        ++readIndex;
                        // The name is read with readIndex left on its closing quote. The increment
                        // then moves past it.
                        propertyName = ReadPropertyData(data, false, ref readIndex);
                    }
                    else
                    {
                        ++readIndex;
                        string value = ReadPropertyData(data, false, ref readIndex);

                        object __deserialisedObject__ = deserialisedObject;
                        SetProperty(ref __deserialisedObject__, propertyName, value);
                        deserialisedObject = __deserialisedObject__ as TSerialisable;

                        propertyName = string.Empty;
                    }
                }
                // Start array
                else if (readChar == '[')
                {
                    readIndex++;

                    // The list must be copied into the field by SetProperty before release,
                    // because ReleaseObjectBuffer clears it.
                    var list = DeserialiseListInternal(deserialisedObject, jsonObj, propertyName, data, ref readIndex);
                    SetProperty(deserialisedObject, propertyName, list);
                    ReleaseObjectBuffer(list);
                    
                    propertyName = string.Empty;
                }
                // Class
                else if (readChar == '{')
                {
                    readIndex++;
                    var fieldInfo = GetFieldForType(deserialisedObject.GetType(), propertyName);

                    // Dictionaries and objects are both written with braces, so the field's
                    // declared type decides which reader runs. An object for a field the type no
                    // longer has is read and dropped.
                    if (fieldInfo == null)
                    {
                        // Creates a plain object as the target and reads the block's text past its
                        // closing brace without storing anything.
                        DeserialiseObjectInternal(typeof(object), jsonObj, data, ref readIndex);
                    }
                    else if (typeof(IDictionary).IsAssignableFrom(fieldInfo.FieldType))
                    {
                        var dictionary = DeserialiseDictionaryInternal(deserialisedObject, jsonObj, propertyName, data, ref readIndex);
                        // The dictionary is copied into the field before ReleaseObjectBuffer
                        // clears it.
                        SetProperty(deserialisedObject, propertyName, dictionary);
                        ReleaseObjectBuffer(dictionary);
                    }
                    else
                    {
                        // Either a new object filled from the text or a shared one resolved
                        // through "$ref". Either way, it is stored in the field.
                        object value = DeserialiseObjectInternal(deserialisedObject, jsonObj, propertyName, data, ref readIndex);

                        object __deserialisedObject__ = deserialisedObject;
                        SetProperty(ref __deserialisedObject__, propertyName, value);
                        deserialisedObject = __deserialisedObject__ as TSerialisable;
                    }

                    propertyName = string.Empty;
                }
                // End of class
                else if (readChar == '}')
                {
                    // An object with an "$id" is registered already; this registers one whose
                    // "$ref" was not found. The first registration of an id wins.
                    object obj;
                    if (referenceId >= 0 && !jsonObj.TryGetReference(referenceId, out obj))
                    {
                        jsonObj.RegisterObject(referenceId, deserialisedObject);
                    }

                    // Returns with readIndex on the closing brace, so an enclosing reader's
                    // increment moves past it.
                    return;
                }

                readIndex++;
            }

            // Reached only when the text ends before this object's closing brace.
            throw new Exception("Object deserialisation failed.");
        }

        /// <summary>
        /// Deserialises a string to a serialisable object.
        /// </summary>
        /// <param name="data">The serialised object as a string.</param>
        public static TSerialisable Deserialise<TSerialisable>(string data) where TSerialisable : class
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException("Data is null.");
            }
            
            int readIndex = data.IndexOf('{');
            if (readIndex < 0)
            {
                throw new InvalidDataException("Deserialisation failed.");
            }

            readIndex++;

            // A fresh reference table for this call. It is cleared before going back to the pool,
            // so ids never carry over between calls.
            var jsonObj = ObjectPool<JSONObject>.Pop();

            var result = DeserialiseObjectInternal<TSerialisable>(data, jsonObj, ref readIndex);

            jsonObj.Clear();
            ObjectPool<JSONObject>.Push(jsonObj);
            return result;
        }

        public static void RegisterCustomSerialisationMethods<T>(Func<object, string> serialise, Func<string, object> deserialise)
        {
            RegisterCustomSerialisationMethods(typeof(T), serialise, deserialise);
        }

        /// <summary>
        /// Both tables use Dictionary.Add, so registering a type a second time throws
        /// ArgumentException from the first Add and keeps the earlier pair.
        /// </summary>
        public static void RegisterCustomSerialisationMethods(Type type, Func<object, string> serialise, Func<string, object> deserialise)
        {
            customSerialisers.Add(type, serialise);
            customDeserialisers.Add(type, deserialise);
        }

        public static void RegisterUnserialisableType<T>()
        {
            RegisterUnserialisableType(typeof(T));
        }

        /// <summary>
        /// HashSet.Add ignores a type that is already registered.
        /// </summary>
        public static void RegisterUnserialisableType(Type type)
        {
            unserialisableTypes.Add(type);
        }

        /// <summary>
        /// Holds a getter and a setter for one field, both taking the target as object. Fields of
        /// struct type, or fields declared on a struct, use plain FieldInfo calls. Other fields use
        /// an expression-compiled getter and an IL setter, avoiding reflection on every access.
        /// </summary>
        class FieldGetSetProvider
        {
            public readonly Func<object, object> Get;
            public readonly Action<object, object> Set;

            FieldGetSetProvider()
            {

            }

            static void SetField<TValue>(ref TValue field, object value)
            {
                field = (TValue)value;
            }

            /// <summary>
            /// Emits a method taking a target and a value. It casts the target to the declaring
            /// type, then converts the value with castclass for class types and unbox.any
            /// otherwise, and stores it. For interface types IsClass is false, and unbox.any on a
            /// reference type behaves like castclass. The final constructor argument skips
            /// visibility checks, which lets the method write private fields.
            /// </summary>
            static Action<object, object> CompileSetter(FieldInfo field)
            {
                var method = new DynamicMethod(
                    field.ReflectedType.FullName + ".set_" + field.Name, 
                    null,
                    new Type[] { typeof(object), typeof(object) }, 
                    true
                );

                var generator = method.GetILGenerator();

                if (field.IsStatic)
                {
                    generator.Emit(OpCodes.Ldarg_1);
                    // A static field ignores the target argument and stores into the type itself.
                    generator.Emit(field.FieldType.IsClass ? OpCodes.Castclass : OpCodes.Unbox_Any, field.FieldType);
                    generator.Emit(OpCodes.Stsfld, field);
                }
                else
                {
                    generator.Emit(OpCodes.Ldarg_0);
                    // The target is cast to the declaring type, so passing an object of an
                    // unrelated type throws InvalidCastException.
                    generator.Emit(OpCodes.Castclass, field.DeclaringType);
                    generator.Emit(OpCodes.Ldarg_1);
                    generator.Emit(field.FieldType.IsClass ? OpCodes.Castclass : OpCodes.Unbox_Any, field.FieldType);
                    generator.Emit(OpCodes.Stfld, field);
                }
                
                generator.Emit(OpCodes.Ret);

                // The delegate is built once here and reused for every later set of this field.
                return (Action<object, object>)method.CreateDelegate(typeof(Action<object, object>));
            }

            public FieldGetSetProvider(FieldInfo field)
            {
                Type fieldType = field.FieldType;
                Type declaringType = field.DeclaringType;

                // We can't use lambda's to define struct setters
                if (JSONFormatter.IsStruct(fieldType) || JSONFormatter.IsStruct(declaringType))
                {
                    // FieldInfo.SetValue on a boxed struct writes into that box, which is the
                    // object the deserialising code holds.
                    Get = target => field.GetValue(target);
                    Set = (target, value) => field.SetValue(target, value);
                    return;
                }

                var sourceExpr = Expression.Parameter(typeof(object), "source");

                // Builds the expression (object)((DeclaringType)source).field. Value-type fields
                // that reach this branch, primitives and enums, are boxed by the outer conversion.
                var getterExpr = Expression.Convert(
                        Expression.Field(
                            Expression.Convert(
                                sourceExpr, 
                                field.DeclaringType
                            ), 
                            field
                        ), 
                    typeof(object)
                );

                var getterLambda = Expression.Lambda(
                    typeof(Func<object, object>), 
                    getterExpr, 
                    sourceExpr
                );

                Get = (Func<object, object>)getterLambda.Compile();
                // Only reference-type fields on reference-type declarers reach this point, because
                // struct cases returned earlier.
                Set = CompileSetter(field);
            }
        }
    }
}
