/*
 * Builds a catalogue of filterable fields from records given as string-keyed dictionaries. Each
 * field becomes a FilterAttribute that keeps either the observed Min/Max range of numeric and date
 * values or the set of distinct strings seen. Extract sends each field, by its runtime type, to an
 * Analyze method. A field already in Filters.Attributes is merged in place by widening its range
 * or adding a string. A new field goes to a pending list that AddToCollection appends once the
 * whole record is done. Nested dictionaries and lists of dictionaries become JOIN entries whose
 * Value is a list of nested FilterAttribute objects. Stored values still held as Newtonsoft JArray
 * objects are turned into typed lists before merging. All calls share one Filters object, so
 * repeated Extract calls accumulate across records until Reset or CleanUp replaces it.
 */
using Dorvorio.Shared.Models.Internal.DataManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvorio.Shared.Models.Internal.Filters
{
    /// <summary>
    /// Every Analyze method reads and writes the single Filters catalogue, so what one Extract call
    /// records is what the next call merges into.
    /// </summary>
    public class FilterAttributeExtraction
    {
        /// <summary>
        /// Public and replaced wholesale by Reset and CleanUp; code holding the earlier object
        /// keeps seeing the earlier data.
        /// </summary>
        public FilterAttributes Filters = new FilterAttributes();

        /// <summary>
        /// The enum is stored by its ToString name, so FilterDataType holds the member name rather
        /// than its number; source falls back to "Not Set" when omitted.
        /// </summary>
        public FilterAttributeExtraction(DataType filterDataType, string filterContentType, string source = "Not Set")
        {
            Filters.FilterDataType = filterDataType.ToString();
            Filters.FilterContentType = filterContentType;
            Filters.Source = source;
        }

        /// <summary>
        /// Appends without checking names, so a name can appear twice; every later lookup uses
        /// FindIndex or Any by name and therefore works on the first match only. Values supplied
        /// here may still be JArray objects, which the merge paths convert on demand.
        /// </summary>
        public void SetFilterAttributes(List<FilterAttribute> attributes)
        {
            Filters.Attributes.AddRange(attributes);
        }

        /// <summary>
        /// Handles one record: each key/value pair is merged into or added to the catalogue
        /// according to the runtime type of its value, and pairs of unhandled types are only
        /// reported on the console.
        /// </summary>
        public void Extract(Dictionary<string, object> filterObjects)
        {
            var filterAttributes = new List<FilterAttribute>();

            foreach (var item in filterObjects)
            {
                // A boxed double NaN is dropped before dispatch; a float NaN passes here but is
                // later dropped by the decimal.TryParse in AnalyzeDecimal or SetDecimalData,
                // because its text does not parse as a decimal.
                if (item.Value is double && double.IsNaN((double)item.Value)) continue;
                // Null values are skipped here, before any branch that calls GetType on the value,
                // such as the final console message.
                if (item.Value is null) continue;

                // Arrays and generic lists implement IList, so a string[] lands here and never
                // reaches AnalyzeString.
                if (item.Value is IList) AnalyzeList(item, filterAttributes);

                else if (item.Value is IDictionary) AnalyzeDictionary(item, filterAttributes);

                else if (item.Value is string) AnalyzeString(item, filterAttributes);

                else if (item.Value is int || item.Value is long) AnalyzeInteger(item, filterAttributes);

                else if (item.Value is float || item.Value is double || item.Value is decimal) AnalyzeDecimal(item, filterAttributes);

                else if (item.Value is DateTime) AnalyzeDateTime(item, filterAttributes);

                else if (item.Value is bool)
                {
                    // Only the first record's boolean is kept for a key; later booleans for the
                    // same key change nothing, and no range is stored.
                    if (!Filters.Attributes.Any(i => i.Name == item.Key)) filterAttributes.Add(new FilterAttribute(item.Key, "BOOLEAN", "PRIMITIVE", Convert.ToBoolean(item.Value), null));
                }
                else Console.WriteLine("Unhandled Type! " + item.Value.GetType());
            }

            // New attributes join the catalogue only after the whole record is processed, so every
            // lookup inside the loop sees the catalogue as it stood before this record, plus
            // in-place merges.
            AddToCollection(filterAttributes);
        }

        #region Single Value Objects

        /// <summary>
        /// Widens the stored date range of an existing key, or records a new DATETIME entry whose
        /// range starts at this single value.
        /// </summary>
        private void AnalyzeDateTime(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            var dateTimeValue = Convert.ToDateTime(item.Value);

            // Both extreme values are ignored, so a default(DateTime), which equals
            // DateTime.MinValue, never pulls Min down.
            if (dateTimeValue == DateTime.MinValue || dateTimeValue == DateTime.MaxValue) return;

            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);
                var range = Filters.Attributes[index].Range;
                var comparer = new ValueComparer<DateTime>();
                // Range holds Min and Max as object, so they are converted back with
                // Convert.ToDateTime before each comparison; the new extremes replace the old
                // ones.
                range.Min = comparer.Minimum(dateTimeValue, Convert.ToDateTime(range.Min));
                range.Max = comparer.Maximum(dateTimeValue, Convert.ToDateTime(range.Max));
                Filters.Attributes[index].Range = range;
            }
            else filterAttributes.Add(new FilterAttribute(item.Key, "DATETIME", "PRIMITIVE", dateTimeValue, new Range(dateTimeValue, dateTimeValue)));
        }

        /// <summary>
        /// Routes a nested dictionary to a handler chosen from the runtime types of its non-null
        /// values.
        /// </summary>
        private void AnalyzeDictionary(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // Null values are removed first, so they neither count as a type nor reach a handler.
            var dictionary = (item.Value as Dictionary<string, object>)
                .Where(pair => pair.Value != null).ToDictionary(pair => pair.Key, pair => pair.Value);
            // The pair is rebuilt around the filtered copy so the chosen handler sees only
            // non-null values.
            item = new KeyValuePair<string, object>(item.Key, dictionary);

            // An empty dictionary, or one whose values were all null, adds nothing.
            if (dictionary.Values.Count <= 0) return;

            // Collects the distinct runtime types of the values; for example {a: 1, b: "x"} yields
            // Int32 and String and takes the mixed path, and {a: 1, b: 2L} does too, because int
            // and long count as two types.
            var types = new List<object>();
            foreach (var val in dictionary.Values)
            {
                if (!types.Contains(val.GetType())) types.Add(val.GetType());
            }

            if (types.Count > 1) AnalyzeDictionaryWithMultipleTypes(item, filterAttributes);
            else
            {
                // All values share one type here, so the first value's type stands for all of
                // them; a dictionary of only booleans or DateTimes ends in the console message.
                var listType = dictionary.Values.ElementAt(0).GetType();

                // Floats and Doubles
                if (listType == typeof(float) || listType == typeof(double) || listType == typeof(decimal)) AnalyzeDictionaryOfStringDecimal(item, filterAttributes);

                // Longs and Ints
                else if (listType == typeof(int) || listType == typeof(long)) AnalyzeDictionaryOfStringInteger(item, filterAttributes);

                // String
                else if (listType == typeof(string)) AnalyzeDictionaryOfStringString(item, filterAttributes);

                else Console.WriteLine("Unhandled type! " + listType.ToString());
            }
        }

        /// <summary>
        /// Dispatches on the exact runtime type of the collection, not on its element type, so for
        /// example an int[] or a List&lt;double&gt; only produces the console message.
        /// </summary>
        private void AnalyzeList(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            var objectValueType = item.Value.GetType();

            // Lists and Arrays
            if (objectValueType == typeof(List<string>) || objectValueType == typeof(string[])) AnalyzeListOfString(item, filterAttributes);

            else if (objectValueType == typeof(List<int>) || objectValueType == typeof(List<long>)) AnalyzeListOfInteger(item, filterAttributes);

            else if (objectValueType == typeof(List<Dictionary<string, object>>)) AnalyzeListOfDictionaryOfStringObject(item, filterAttributes);

            else Console.WriteLine("Unhandled Type! " + objectValueType);
        }

        /// <summary>
        /// Gives callers the accumulated catalogue held in Filters.
        /// </summary>
        public FilterAttributes GetFilterAttributeCollection()
        {
            return Filters;
        }

        /// <summary>
        /// Replaces the catalogue with a new FilterAttributes; the data type, content type and
        /// source that the constructor set on the previous object are not carried over.
        /// </summary>
        public void CleanUp()
        {
            Filters = new FilterAttributes();
        }

        #endregion Single Value Objects

        #region Multiple Value Objects

        /// <summary>
        /// Analyzes a dictionary object
        /// </summary>
        /// <param name="obj">The dictionary object to analyze</param>
        /// <param name="filterAttributes">The list of filter attributes to submit the analyzed object to</param>
        private void AnalyzeDictionaryWithMultipleTypes(KeyValuePair<string, object> obj, List<FilterAttribute> filterAttributes)
        {
            // Each entry goes to the scalar handler for its type. The handlers run on an extraction
            // whose catalogue is this group (the one an earlier record stored, if any), so they look
            // up the entry's key inside the group, not in the top-level Filters.
            var dictionary = obj.Value as Dictionary<string, object>;
            // -1 means no earlier record stored a group under this key.
            var index = Filters.Attributes.FindIndex(a => a.Name == obj.Key);
            // A helper extraction is used only for its Filters.Attributes list and its scalar
            // handlers; its data type and content type are left at default and null.
            var group = new FilterAttributeExtraction(default, null);
            if (index >= 0)
            {
                // A stored group may still be a JArray, so it is turned into a
                // List<FilterAttribute> before the cast below.
                JArrayToDictionaryStringObject(index);
                // The cast yields the stored list object itself, so range widening and appends
                // made through the group change the stored entry directly; if the stored value is
                // not such a list, the group keeps its own empty list.
                group.Filters.Attributes = Filters.Attributes[index].Value as List<FilterAttribute> ?? group.Filters.Attributes;
            }

            // Receives only nested keys that are new to the group; keys the group already holds
            // are merged in place by the handlers.
            var jsonReadyDictionary = new List<FilterAttribute>();

            // The lock makes the handlers run one at a time, because they write to the shared
            // jsonReadyDictionary list and to the group. The order of the resulting entries can
            // change from run to run.
            _ = Parallel.ForEach(dictionary, item =>
              {
                  // Values are non-null here because AnalyzeDictionary removed nulls before
                  // routing.
                  var itemType = item.Value.GetType();

                  lock (jsonReadyDictionary)
                  {
                      // Booleans, nested lists and other types fall through to the console message
                      // and are left out of the group.
                      if (itemType == typeof(int) || itemType == typeof(long)) group.AnalyzeInteger(item, jsonReadyDictionary);

                      else if (itemType == typeof(DateTime)) group.AnalyzeDateTime(item, jsonReadyDictionary);

                      else if (itemType == typeof(string)) group.AnalyzeString(item, jsonReadyDictionary);

                      else if (itemType == typeof(float) || itemType == typeof(double) || itemType == typeof(decimal)) group.AnalyzeDecimal(item, jsonReadyDictionary);

                      else Console.WriteLine("Unhandled type! - " + itemType.ToString());
                  }
              });

            // New nested keys join the group; a group no earlier record stored is added as a new entry.
            group.AddToCollection(jsonReadyDictionary);
            // A first-seen group is added with the labels "PRIMITIVE" and "JOIN"; when index is 0
            // or more, nothing is added, because the group's list is already the stored one.
            if (index < 0) filterAttributes.Add(new FilterAttribute(obj.Key, "PRIMITIVE", "JOIN", group.Filters.Attributes, null));
        }

        /// <summary>
        /// Unpacks the dictionary (Assumes values are all strings)
        /// </summary>
        /// <param name="item">The item to unpack</param>
        /// <param name="filterAttributes">The filter attributes to submit to</param>
        private void AnalyzeDictionaryOfStringString(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // Values are turned into their ToString text, so each nested attribute keeps a list of
            // distinct strings.
            var dictionary = (item.Value as Dictionary<string, object>)
                .ToDictionary(pair => pair.Key, pair => pair.Value.ToString());

            // An existing group is merged in place; a new group is built below and handed back
            // through filterAttributes.
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);

                // Converts a JArray group into a List<FilterAttribute>; a value that is already a
                // list is left untouched.
                JArrayToDictionaryStringObject(index);

                var attributes = Filters.Attributes[index].Value as List<FilterAttribute>;

                // Only nested keys already stored in the group are merged; a key seen for the
                // first time inside an existing group is not added here.
                foreach (var attribute in attributes)
                {
                    foreach (var nestedAttribute in dictionary)
                    {
                        if (attribute.Name == nestedAttribute.Key)
                        {
                            // The nested value can still be a JArray after the outer list was
                            // converted, so it is turned into a List<string> in place through ref.
                            JArrayToListStringOnSpot(ref attribute.Value);

                            // Only list values are extended; a nested value of any other type is
                            // left as it is.
                            if (attribute.Value is List<string> list)
                            {
                                // Keeps the list distinct: ["red"] plus "red" stays ["red"], while
                                // plus "blue" becomes ["red", "blue"].
                                if (!list.Contains(nestedAttribute.Value)) list.Add(nestedAttribute.Value);
                            }
                        }
                    }
                }
                // Stores the list back, which also replaces a converted JArray for good.
                Filters.Attributes[index].Value = attributes;
            }
            else
            {
                // Each key becomes a STRING nested attribute holding a one-element list.
                var jsonReadyDictionary = new List<FilterAttribute>();
                foreach (var pair in dictionary)
                {
                    jsonReadyDictionary.Add(new FilterAttribute(pair.Key, "STRING", "PRIMITIVE", new List<string>() { pair.Value.ToString() }, null));
                }
                // The nested list is wrapped in a JOIN entry named after the outer key, with no
                // range.
                filterAttributes.Add(new FilterAttribute(item.Key, "PRIMITIVE", "JOIN", jsonReadyDictionary, null));
            }
        }

        /// <summary>
        /// Converts the stored value at index from a JArray into a List&lt;FilterAttribute&gt; by
        /// deserializing each token on its own; any other value is left untouched, so a second call
        /// changes nothing.
        /// </summary>
        private void JArrayToDictionaryStringObject(int index)
        {
            if (Filters.Attributes[index].Value is JArray)
            {
                JArray attributesArray = JArray.FromObject(Filters.Attributes[index].Value);
                var attributesList = new List<FilterAttribute>();

                foreach (JToken jToken in attributesArray)
                {
                    FilterAttribute attribute = JToken.FromObject(jToken).ToObject<FilterAttribute>();
                    attributesList.Add(attribute);
                }
                Filters.Attributes[index].Value = attributesList;
            }
        }

        /// <summary>
        /// Analyzes and unpacks a dictionary of type string, decimal
        /// </summary>
        /// <param name="item">The item to unpack</param>
        /// <param name="filterAttributes">The collection of filter attributes</param>
        private void AnalyzeDictionaryOfStringDecimal(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // Every value is converted to decimal up front; a double NaN or infinity makes
            // Convert.ToDecimal throw OverflowException, which this method does not catch.
            var dictionary = (item.Value as Dictionary<string, object>)
                .ToDictionary(pair => pair.Key, pair => Convert.ToDecimal(pair.Value));

            // For an existing group, each stored nested attribute whose name matches an incoming
            // key has its range widened.
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);

                JArrayToDictionaryStringObject(index);

                var attributes = Filters.Attributes[index].Value as List<FilterAttribute>;

                foreach (var attribute in attributes)
                {
                    foreach (var nestedAttribute in dictionary)
                    {
                        if (attribute.Name == nestedAttribute.Key)
                        {
                            // Finds the position of the same nested attribute, the first one with
                            // this name, so its Range can be written back.
                            var i = attributes.FindIndex(a => a.Name == nestedAttribute.Key);
                            var range = attributes[i].Range;

                            // Only a stored nested attribute that already has a range is widened.
                            if (range != null)
                            {
                                if (!double.IsNaN((double)nestedAttribute.Value))
                                {
                                    var comparer = new ValueComparer<decimal>();
                                    // For example, a stored range of 1.5 to 4 and an incoming 0.5
                                    // give Min 0.5 and Max 4.
                                    range.Min = comparer.Minimum(Convert.ToDecimal(nestedAttribute.Value), Convert.ToDecimal(range.Min));
                                    range.Max = comparer.Maximum(Convert.ToDecimal(nestedAttribute.Value), Convert.ToDecimal(range.Max));

                                    attributes[i].Range = range;
                                }
                            }
                            else range = new Range(nestedAttribute.Value, nestedAttribute.Value);
                        }
                    }
                }
                // Stores the nested list back under the outer key.
                Filters.Attributes[index].Value = attributes;
            }
            else
            {
                var jsonReadyDictionary = new List<FilterAttribute>();
                foreach (var pair in dictionary)
                {
                    // Each key starts as a DECIMAL nested attribute whose Value and both range
                    // ends are the one observed value.
                    jsonReadyDictionary.Add(new FilterAttribute(pair.Key, "DECIMAL", "PRIMITIVE", Convert.ToDecimal(pair.Value), new Range(Convert.ToDecimal(pair.Value), Convert.ToDecimal(pair.Value))));
                }
                filterAttributes.Add(new FilterAttribute(item.Key, "PRIMITIVE", "JOIN", jsonReadyDictionary, null));
            }
        }

        /// <summary>
        /// Unpacks the dictionary to use in json format
        /// </summary>
        /// <param name="item">The item in question</param>
        /// <param name="filterAttributes">The filter attribute collection</param>
        private void AnalyzeDictionaryOfStringInteger(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // The dispatcher sends only dictionaries whose values are all int or all long.
            var dictionary = item.Value as Dictionary<string, object>;

            var longDictionary = new Dictionary<string, long>();

            try
            {
                // If any value fails Convert.ToInt64, the failure is logged and longDictionary
                // stays empty, so nothing is merged and a new group comes out with no nested
                // entries.
                longDictionary = dictionary
                 .ToDictionary(pair => pair.Key, pair => Convert.ToInt64(pair.Value));
            }
            catch
            {
                Console.WriteLine("couldn't convert to int64");
            }

            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);

                // The stored nested list is used as-is, with no JArray conversion step.
                var attributes = Filters.Attributes[index].Value as List<FilterAttribute>;

                foreach (var attribute in attributes)
                {
                    foreach (var nestedAttribute in longDictionary)
                    {
                        if (attribute.Name == nestedAttribute.Key)
                        {
                            var i = attributes.FindIndex(a => a.Name == nestedAttribute.Key);

                            var range = attributes[i].Range;

                            // The long values widen implicitly to decimal for the comparison, so
                            // the updated Min and Max are stored as decimals; for example, a range
                            // of 10 to 20 and a value 25 gives Max 25.
                            var comparer = new ValueComparer<decimal>();
                            range.Min = comparer.Minimum(Convert.ToInt64(nestedAttribute.Value), Convert.ToInt64(range.Min));
                            range.Max = comparer.Maximum(Convert.ToInt64(nestedAttribute.Value), Convert.ToInt64(range.Max));

                            attributes[i].Range = range;
                        }
                    }
                }
                Filters.Attributes[index].Value = attributes;
            }
            else
            {
                var jsonReadyDictionary = new List<FilterAttribute>();
                foreach (var pair in longDictionary)
                {
                    // Value holds the long, while both range ends are stored as decimal.
                    jsonReadyDictionary.Add(new FilterAttribute(pair.Key, "LONG", "PRIMITIVE", Convert.ToInt64(pair.Value), new Range(Convert.ToDecimal(pair.Value), Convert.ToDecimal(pair.Value))));
                }
                filterAttributes.Add(new FilterAttribute(item.Key, "PRIMITIVE", "JOIN", jsonReadyDictionary, null));
            }
        }

        /// <summary>
        /// Converts the specified data to json attributes and adds it to the filter attribute collection
        /// </summary>
        /// <param name="item">The item to unpack</param>
        /// <param name="filterAttributes">The filter attribute object to submit to</param>
        private void AnalyzeListOfInteger(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // For an existing key, the stored range is widened by every element; an empty list
            // leaves it unchanged.
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);
                var range = Filters.Attributes[index].Range;

                var comparer = new ValueComparer<long>();
                // Iterates through the non-generic IEnumerable so that List<int> and List<long>
                // share one loop.
                foreach (var num in (IEnumerable)item.Value)
                {
                    range.Min = comparer.Minimum(Convert.ToInt64(num), Convert.ToInt64(range.Min));
                    range.Max = comparer.Maximum(Convert.ToInt64(num), Convert.ToInt64(range.Max));
                }
                Filters.Attributes[index].Range = range;
            }
            else
            {
                // An empty list adds nothing, because the range starts from the first element. For
                // example, [5, 2, 9] gives Min 2 and Max 9.
                var range = new Range(null, null);
                // Elements are copied out as objects so the first one can seed both ends of the
                // range.
                var list = ((IEnumerable)item.Value).Cast<object>().ToList();
                if (list.Count == 0) return;

                var comparer = new ValueComparer<long>();
                range.Min = list[0];
                range.Max = list[0];
                foreach (var num in list)
                {
                    range.Min = comparer.Minimum(Convert.ToInt64(num), Convert.ToInt64(range.Min));
                    range.Max = comparer.Maximum(Convert.ToInt64(num), Convert.ToInt64(range.Max));
                }
                // The attribute's Value is the first element only, while the range spans the whole
                // list; the entry uses the labels LONG and ARRAY_CONTAINS.
                filterAttributes.Add(new FilterAttribute(item.Key, "LONG", "ARRAY_CONTAINS", list[0], range));
            }
        }

        /// <summary>
        /// Analyzes a JSON Decimal Object to store
        /// </summary>
        private void AnalyzeDecimal(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // An existing key has its range widened through SetDecimalData; a new key is recorded
            // only when its value's text parses as a decimal.
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = GetExistingNumericalData(item.Key, out Range data);

                SetDecimalData(data, item, index);
            }
            else
            {
                if (decimal.TryParse(item.Value.ToString(), out decimal result))
                {
                    // Value is stored as decimal, while both range ends keep the original boxed
                    // float, double or decimal; later merges convert them with Convert.ToDecimal.
                    filterAttributes.Add(new FilterAttribute(item.Key, "DECIMAL", "PRIMITIVE", Convert.ToDecimal(item.Value), new Range(item.Value, item.Value)));
                }
            }
        }

        /// <summary>
        /// Analyzes a JSON integer Object to store
        /// </summary>
        private void AnalyzeInteger(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // An existing key has its range widened through SetIntegerData; a new key gets a LONG
            // entry.
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = GetExistingNumericalData(item.Key, out Range data);

                SetIntegerData(data, item, index);
            }
            else
            {
                // Value is stored as long, while both range ends keep the original boxed int or
                // long.
                filterAttributes.Add(new FilterAttribute(item.Key, "LONG", "PRIMITIVE", Convert.ToInt64(item.Value), new Range(item.Value, item.Value)));
            }
        }

        /// <summary>
        /// Analyzes a JSON String to store
        /// </summary>
        private void AnalyzeString(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // The key test is a case-sensitive substring check on "Date" or "date"; "LastUpdated"
            // qualifies, while a key that only has "DATE" does not.
            if (item.Key.Contains("Date") || item.Key.Contains("date"))
            {
                // Only the exact pattern yyyy-MM-ddTHH:mm:ss counts as a date; text with
                // fractional seconds or a zone suffix fails and is handled as a plain string
                // below.
                if (DateTime.TryParseExact(item.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    // The text is parsed a second time to get the value, because the first parse
                    // discarded its result.
                    var dateTimeObj = DateTime.ParseExact(item.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                    // An existing date key has its stored range widened; the same Min/Max rule as
                    // AnalyzeDateTime applies.
                    if (Filters.Attributes.Any(i => i.Name == item.Key))
                    {
                        var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);
                        var range = Filters.Attributes[index].Range;

                        var comparer = new ValueComparer<DateTime>();
                        range.Min = comparer.Minimum(dateTimeObj, Convert.ToDateTime(range.Min));
                        range.Max = comparer.Maximum(dateTimeObj, Convert.ToDateTime(range.Max));
                        Filters.Attributes[index].Range = range;
                    }
                    else
                    {
                        filterAttributes.Add(new FilterAttribute(item.Key, "DATETIME", "PRIMITIVE", dateTimeObj, new Range(dateTimeObj, dateTimeObj)));
                    }
                    // Returns so that a date-like value is never also added to a string set.
                    return;
                }
            }

            // Also reached by date-like keys whose text fails the exact date pattern.
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);

                // A stored JArray is turned into a List<string> first, so the cast below can
                // succeed.
                JArrayToListString(index);

                var data = Filters.Attributes[index].Value as List<string>;
                var valueToAdd = item.Value.ToString();
                // Keeps the stored strings distinct; a repeated value changes nothing.
                if (!data.Contains(valueToAdd))
                {
                    data.Add(valueToAdd);
                    Filters.Attributes[index].Value = data;
                }
            }
            else
            {
                // A new key starts a STRING entry with a one-element list and no range.
                filterAttributes.Add(new FilterAttribute(item.Key, "STRING", "PRIMITIVE", new List<string>() { item.Value.ToString() }, null));
            }
        }

        /// <summary>
        /// Replaces a JArray value at index with a List&lt;string&gt; built from each token's
        /// ToString; for a string token this gives the raw text without JSON quotes.
        /// </summary>
        private void JArrayToListString(int index)
        {
            if (Filters.Attributes[index].Value is JArray)
            {
                JArray attributesArray = JArray.FromObject(Filters.Attributes[index].Value);
                var attributesList = new List<string>();

                foreach (JToken jToken in attributesArray)
                {
                    string attribute = jToken.ToString();
                    attributesList.Add(attribute);
                }
                Filters.Attributes[index].Value = attributesList;
            }
        }

        /// <summary>
        /// Same conversion as JArrayToListString, but for any variable passed by ref, so the
        /// caller's field itself is replaced.
        /// </summary>
        private void JArrayToListStringOnSpot(ref object obj)
        {
            if (obj is JArray)
            {
                JArray attributesArray = JArray.FromObject(obj);
                var attributesList = new List<string>();

                foreach (JToken jToken in attributesArray)
                {
                    string attribute = jToken.ToString();
                    attributesList.Add(attribute);
                }
                obj = attributesList;
            }
        }

        /// <summary>
        /// Analyzes the specified item and adds it to a filter attribute collection
        /// </summary>
        /// <param name="item">The item to unpack</param>
        /// <param name="filterAttributes">The filter attribute collection to use for storing it</param>
        private void AnalyzeListOfDictionaryOfStringObject(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            // The list of dictionaries is read into a List, and the dictionaries are merged in
            // order.
            var dictionaryList = (item.Value as IEnumerable<Dictionary<string, object>>).ToList();

            // An existing group is merged key by key; otherwise a fresh group is built from all
            // the dictionaries of this list.
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);
                var filterAttribute = Filters.Attributes[index];

                foreach (var dictionary in dictionaryList)
                {
                    foreach (var kvp in dictionary)
                    {
                        // If the stored value is not yet a List<FilterAttribute> (for example a
                        // JArray), it is rebuilt from its JSON text.
                        var attributes = filterAttribute.Value as List<FilterAttribute>;

                        if (attributes == null) attributes = JsonConvert.DeserializeObject<List<FilterAttribute>>(filterAttribute.Value.ToString());

                        // The deserialized list is null when the stored text is JSON null, and
                        // then the pair is skipped.
                        if (attributes != null)
                        {
                            // A nested key new to the group is added with its type's label; values
                            // of other types, such as booleans, are ignored.
                            if (!attributes.Where(f => f.Name.Equals(kvp.Key)).Any())
                            {
                                if (kvp.Value is int || kvp.Value is long)
                                {
                                    attributes.Add(new FilterAttribute(kvp.Key, "LONG", "PRIMITIVE", Convert.ToInt64(kvp.Value), new Range(Convert.ToInt64(kvp.Value), Convert.ToInt64(kvp.Value))));
                                }
                                else if (kvp.Value is float || kvp.Value is double || kvp.Value is decimal)
                                {
                                    attributes.Add(new FilterAttribute(kvp.Key, "DECIMAL", "PRIMITIVE", Convert.ToDecimal(kvp.Value), new Range(Convert.ToDecimal(kvp.Value), Convert.ToDecimal(kvp.Value))));
                                }
                                else if (kvp.Value is string)
                                {
                                    // The same date rule as AnalyzeString: a "Date" or "date" key
                                    // whose text matches the exact pattern becomes a DATETIME
                                    // entry, and continue skips the string entry.
                                    if (kvp.Key.Contains("Date") || kvp.Key.Contains("date"))
                                    {
                                        if (DateTime.TryParseExact(kvp.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                                        {
                                            attributes.Add(new FilterAttribute(kvp.Key, "DATETIME", "PRIMITIVE", Convert.ToDateTime(kvp.Value), new Range(Convert.ToDateTime(kvp.Value), Convert.ToDateTime(kvp.Value))));
                                            continue;
                                        }
                                    }

                                    attributes.Add(new FilterAttribute(kvp.Key, "STRING", "PRIMITIVE", new List<string>() { kvp.Value.ToString() }, null));
                                }
                                else if (kvp.Value is DateTime)
                                {
                                    attributes.Add(new FilterAttribute(kvp.Key, "DATETIME", "PRIMITIVE", Convert.ToDateTime(kvp.Value), new Range(Convert.ToDateTime(kvp.Value), Convert.ToDateTime(kvp.Value))));
                                }
                            }
                            else
                            {
                                // A nested key already in the group is merged: numeric and date
                                // values widen its range, and strings join its distinct set.
                                if (kvp.Value is int || kvp.Value is long)
                                {
                                    var attributeIndex = attributes.FindIndex(a => a.Name == kvp.Key);
                                    var range = attributes[attributeIndex].Range;
                                    var comparer = new ValueComparer<long>();
                                    // For example, a stored range of 3 to 8 and a value 1 gives
                                    // Min 1 and Max 8.
                                    range.Min = comparer.Minimum(Convert.ToInt64(kvp.Value), Convert.ToInt64(range.Min));
                                    range.Max = comparer.Maximum(Convert.ToInt64(kvp.Value), Convert.ToInt64(range.Max));

                                    attributes[attributeIndex].Range = range;
                                }
                                else if (kvp.Value is float || kvp.Value is double || kvp.Value is decimal)
                                {
                                    // continue skips only this NaN value, so later keys and
                                    // dictionaries of this record are still merged.
                                    if (kvp.Value.Equals(double.NaN)) continue;
                                    var attributeIndex = attributes.FindIndex(a => a.Name == kvp.Key);
                                    var range = attributes[attributeIndex].Range;
                                    var comparer = new ValueComparer<decimal>();
                                    range.Min = comparer.Minimum(Convert.ToDecimal(kvp.Value), Convert.ToDecimal(range.Min));
                                    range.Max = comparer.Maximum(Convert.ToDecimal(kvp.Value), Convert.ToDecimal(range.Max));

                                    attributes[attributeIndex].Range = range;
                                }
                                else if (kvp.Value is string)
                                {
                                    // The literal text "NaN" is skipped for existing keys, as a
                                    // double NaN is.
                                    if (kvp.Value.Equals("NaN")) continue;
                                    if (kvp.Key.Contains("Date") || kvp.Key.Contains("date"))
                                    {
                                        if (DateTime.TryParseExact(kvp.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                                        {
                                            // Matching date text widens the stored date range and
                                            // then moves on to the next pair.
                                            var dateTimeObj = DateTime.ParseExact(kvp.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                                            if (attributes.Any(i => i.Name == kvp.Key))
                                            {
                                                var dateIndex = attributes.FindIndex(a => a.Name == kvp.Key);
                                                var range = attributes[dateIndex].Range;

                                                var comparer = new ValueComparer<DateTime>();
                                                range.Min = comparer.Minimum(dateTimeObj, Convert.ToDateTime(range.Min));
                                                range.Max = comparer.Maximum(dateTimeObj, Convert.ToDateTime(range.Max));
                                                attributes[dateIndex].Range = range;
                                            }
                                            else
                                            {
                                                filterAttributes.Add(new FilterAttribute("", "", kvp.Key, dateTimeObj, new Range(dateTimeObj, dateTimeObj)));
                                            }
                                            continue;
                                        }
                                    }

                                    // Plain strings join the stored set; a stored value that is
                                    // not yet a List<string> is rebuilt from its JSON text first.
                                    var stringIndex = attributes.FindIndex(a => a.Name == kvp.Key);
                                    var data = attributes[stringIndex].Value as List<string>;

                                    if (data == null) data = JsonConvert.DeserializeObject<List<string>>(attributes[stringIndex].Value.ToString());
                                    var valueToAdd = kvp.Value.ToString();
                                    // The set is kept distinct, so a repeated string changes
                                    // nothing.
                                    if (!data.Contains(valueToAdd))
                                    {
                                        data.Add(valueToAdd);
                                        attributes[stringIndex].Value = data;
                                    }
                                }
                                else if (kvp.Value is DateTime)
                                {
                                    // A real DateTime value widens the stored date range in the
                                    // same way as a date string.
                                    var dateTimeVal = (DateTime)kvp.Value;
                                    if (attributes.Any(i => i.Name == kvp.Key))
                                    {
                                        var dateIndex = attributes.FindIndex(a => a.Name == kvp.Key);
                                        var range = attributes[dateIndex].Range;

                                        var comparer = new ValueComparer<DateTime>();
                                        range.Min = comparer.Minimum(dateTimeVal, Convert.ToDateTime(range.Min));
                                        range.Max = comparer.Maximum(dateTimeVal, Convert.ToDateTime(range.Max));
                                        attributes[dateIndex].Range = range;
                                    }
                                    else
                                    {
                                        filterAttributes.Add(new FilterAttribute(kvp.Key, "DATETIME", "PRIMITIVE", dateTimeVal, new Range(dateTimeVal, dateTimeVal)));
                                    }
                                }
                                // Stores the working list on the attribute, so later pairs take
                                // the cast path instead of deserializing again.
                                filterAttribute.Value = attributes;
                            }
                        }
                    }
                }

                // Writes the merged group back to its position in the catalogue.
                Filters.Attributes[index] = filterAttribute;
            }
            else
            {
                // The group is built across all dictionaries: the first sighting of a key creates
                // its entry, and later sightings merge into it.
                var jsonReadyDictionaryList = new List<FilterAttribute>();
                foreach (var dictionary in dictionaryList)
                {
                    foreach (var kvp in dictionary)
                    {
                        // For example, [{n: 3}, {n: 7}] makes n a LONG entry with range 3 to 7.
                        if (!jsonReadyDictionaryList.Where(f => f.Name.Equals(kvp.Key)).Any())
                        {
                            if (kvp.Value is int || kvp.Value is long)
                            {
                                jsonReadyDictionaryList.Add(new FilterAttribute(kvp.Key, "LONG", "PRIMITIVE", Convert.ToInt64(kvp.Value), new Range(Convert.ToInt64(kvp.Value), Convert.ToInt64(kvp.Value))));
                            }
                            else if (kvp.Value is float || kvp.Value is double || kvp.Value is decimal)
                            {
                                // A double NaN on a first sighting adds nothing, so a later
                                // non-NaN value for that key is treated as its first sighting.
                                if (!kvp.Value.Equals(double.NaN)) jsonReadyDictionaryList.Add(new FilterAttribute(kvp.Key, "DECIMAL", "PRIMITIVE", Convert.ToDecimal(kvp.Value), new Range(Convert.ToDecimal(kvp.Value), Convert.ToDecimal(kvp.Value))));
                            }
                            else if (kvp.Value is string)
                            {
                                if (kvp.Key.Contains("Date") || kvp.Key.Contains("date"))
                                {
                                    if (DateTime.TryParseExact(kvp.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                                    {
                                        // A date-like key with matching text becomes a DATETIME
                                        // entry, and continue skips the string entry.
                                        jsonReadyDictionaryList.Add(new FilterAttribute(kvp.Key, "DATETIME", "PRIMITIVE", Convert.ToDateTime(kvp.Value), new Range(Convert.ToDateTime(kvp.Value), Convert.ToDateTime(kvp.Value))));
                                        continue;
                                    }
                                }
                                // A plain string starts a one-element distinct set for the key.
                                jsonReadyDictionaryList.Add(new FilterAttribute(kvp.Key, "STRING", "PRIMITIVE", new List<string>() { kvp.Value.ToString() }, null));
                            }
                            else if (kvp.Value is DateTime)
                            {
                                jsonReadyDictionaryList.Add(new FilterAttribute(kvp.Key, "DATETIME", "PRIMITIVE", Convert.ToDateTime(kvp.Value), new Range(Convert.ToDateTime(kvp.Value), Convert.ToDateTime(kvp.Value))));
                            }
                        }
                        else
                        {
                            // Later sightings merge into the entry created by the first sighting
                            // of the same key.
                            if (kvp.Value is int || kvp.Value is long)
                            {
                                var index = jsonReadyDictionaryList.FindIndex(a => a.Name == kvp.Key);
                                var range = jsonReadyDictionaryList[index].Range;
                                var comparer = new ValueComparer<long>();
                                range.Min = comparer.Minimum(Convert.ToInt64(kvp.Value), Convert.ToInt64(range.Min));
                                range.Max = comparer.Maximum(Convert.ToInt64(kvp.Value), Convert.ToInt64(range.Max));

                                jsonReadyDictionaryList[index].Range = range;
                            }
                            else if (kvp.Value is float || kvp.Value is double || kvp.Value is decimal)
                            {
                                // NaN values are skipped while merging, so they never reach
                                // Convert.ToDecimal.
                                if (!kvp.Value.Equals(double.NaN))
                                {
                                    var index = jsonReadyDictionaryList.FindIndex(a => a.Name == kvp.Key);
                                    var range = jsonReadyDictionaryList[index].Range;
                                    var comparer = new ValueComparer<decimal>();
                                    range.Min = comparer.Minimum(Convert.ToDecimal(kvp.Value), Convert.ToDecimal(range.Min));
                                    range.Max = comparer.Maximum(Convert.ToDecimal(kvp.Value), Convert.ToDecimal(range.Max));

                                    jsonReadyDictionaryList[index].Range = range;
                                }
                            }
                            else if (kvp.Value is string)
                            {
                                if (kvp.Key.Contains("Date") || kvp.Key.Contains("date"))
                                {
                                    if (DateTime.TryParseExact(kvp.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                                    {
                                        var dateTimeObj = DateTime.ParseExact(kvp.Value.ToString(), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

                                        if (jsonReadyDictionaryList.Any(i => i.Name == kvp.Key))
                                        {
                                            var index = jsonReadyDictionaryList.FindIndex(a => a.Name == kvp.Key);
                                            var range = jsonReadyDictionaryList[index].Range;

                                            var comparer = new ValueComparer<DateTime>();
                                            range.Min = comparer.Minimum(dateTimeObj, Convert.ToDateTime(range.Min));
                                            range.Max = comparer.Maximum(dateTimeObj, Convert.ToDateTime(range.Max));
                                            jsonReadyDictionaryList[index].Range = range;
                                        }
                                        else
                                        {
                                            filterAttributes.Add(new FilterAttribute("", "", kvp.Key, dateTimeObj, new Range(dateTimeObj, dateTimeObj)));
                                        }
                                        continue;
                                    }
                                }

                                // Plain strings join the key's set, and a repeated string changes
                                // nothing.
                                var stringIndex = jsonReadyDictionaryList.FindIndex(a => a.Name == kvp.Key);
                                var data = jsonReadyDictionaryList[stringIndex].Value as List<string>;
                                var valueToAdd = kvp.Value.ToString();
                                if (!data.Contains(valueToAdd))
                                {
                                    data.Add(valueToAdd);
                                    jsonReadyDictionaryList[stringIndex].Value = data;
                                }
                            }
                            else if (kvp.Value is DateTime)
                            {
                                var dateTimeVal = (DateTime)kvp.Value;
                                if (jsonReadyDictionaryList.Any(i => i.Name == kvp.Key))
                                {
                                    var index = jsonReadyDictionaryList.FindIndex(a => a.Name == kvp.Key);
                                    var range = jsonReadyDictionaryList[index].Range;

                                    var comparer = new ValueComparer<DateTime>();
                                    range.Min = comparer.Minimum(dateTimeVal, Convert.ToDateTime(range.Min));
                                    range.Max = comparer.Maximum(dateTimeVal, Convert.ToDateTime(range.Max));
                                    jsonReadyDictionaryList[index].Range = range;
                                }
                                else
                                {
                                    filterAttributes.Add(new FilterAttribute(kvp.Key, "DATETIME", "PRIMITIVE", dateTimeVal, new Range(dateTimeVal, dateTimeVal)));
                                }
                            }
                        }
                    }
                }
                // The finished group is added under the outer key with an empty type label and the
                // label "JOIN".
                filterAttributes.Add(new FilterAttribute(item.Key, "", "JOIN", jsonReadyDictionaryList, null));
            }
        }

        /// <summary>
        /// Handles List&lt;string&gt; and string[]: an existing key gets the union of its stored
        /// strings and the incoming ones, and a new key is recorded as an ARRAY_CONTAINS entry.
        /// </summary>
        private void AnalyzeListOfString(KeyValuePair<string, object> item, List<FilterAttribute> filterAttributes)
        {
            if (Filters.Attributes.Any(i => i.Name == item.Key))
            {
                var index = Filters.Attributes.FindIndex(a => a.Name == item.Key);
                // The stored value may be a typed sequence or, for example, a JArray, which is not
                // an IEnumerable<string>.
                var list1 = Filters.Attributes[index].Value as IEnumerable<string>;

                // A value that is not a string sequence is rebuilt from its JSON text.
                if (list1 == null) list1 = JsonConvert.DeserializeObject<List<string>>(Filters.Attributes[index].Value.ToString());

                if (list1 != null)
                {
                    var list2 = item.Value as IEnumerable<string>;
                    // Union keeps first-seen order and drops duplicates: a stored ["a","b"] and an
                    // incoming ["b","c"] give ["a","b","c"].
                    var unionList = list1.ToList().Union(list2.ToList()).ToList();
                    Filters.Attributes[index].Value = unionList;
                }
                else Filters.Attributes[index].Value = (item.Value as IEnumerable<string>).ToList();
            }
            else
            {
                // The incoming list or array itself becomes the Value, with no range.
                filterAttributes.Add(new FilterAttribute(item.Key, "STRING", "ARRAY_CONTAINS", item.Value, null));
            }
        }

        /// <summary>
        /// Widens an existing decimal range when the value's text parses as a decimal; the stored
        /// ends are converted with Convert.ToDecimal, so a double stored by AnalyzeDecimal compares
        /// as decimal. For example, a Min of 2.5 and a value 1.25 give Min 1.25.
        /// </summary>
        private void SetDecimalData(Range data, KeyValuePair<string, object> item, int index)
        {
            var comparer = new ValueComparer<decimal>();

            if (decimal.TryParse(item.Value.ToString(), out decimal resultingValue))
            {
                data.Min = comparer.Minimum(Convert.ToDecimal(item.Value), Convert.ToDecimal(data.Min));
                data.Max = comparer.Maximum(Convert.ToDecimal(item.Value), Convert.ToDecimal(data.Max));

                Filters.Attributes[index].Range = data;
            }
        }

        /// <summary>
        /// Widens an existing long range when the value's text parses as a long; for example, a
        /// range of 4 to 9 and a value 12 give Max 12.
        /// </summary>
        private void SetIntegerData(Range data, KeyValuePair<string, object> item, int index)
        {
            var comparer = new ValueComparer<long>();
            if (long.TryParse(item.Value.ToString(), out long resultingValue))
            {
                data.Min = comparer.Minimum(Convert.ToInt64(item.Value), Convert.ToInt64(data.Min));
                data.Max = comparer.Maximum(Convert.ToInt64(item.Value), Convert.ToInt64(data.Max));

                Filters.Attributes[index].Range = data;
            }
        }

        #endregion Multiple Value Objects

        #region Global Operations

        /// <summary>
        /// Callers check first that the name exists, so index is never -1 here; it returns the
        /// first match's position and its Range.
        /// </summary>
        private int GetExistingNumericalData(string name, out Range data)
        {
            var index = Filters.Attributes.FindIndex(a => a.Name == name);
            data = Filters.Attributes[index].Range;
            return index;
        }

        /// <summary>
        /// Appends pending attributes whose names are not yet in the catalogue; a name already
        /// present is only reported on the console and the new entry is dropped.
        /// </summary>
        private void AddToCollection(List<FilterAttribute> filterAttributes)
        {
            foreach (var filterAttribute in filterAttributes)
            {
                if (!Filters.Attributes.Any(item => item.Name == filterAttribute.Name))
                {
                    Filters.Attributes.Add(filterAttribute);
                }
                else
                {
                    Console.WriteLine("Error!");
                }
            }
        }

        #endregion Global Operations

        /// <summary>
        /// Picks the smaller or larger of two values with Comparer&lt;T&gt;.Default; on a tie, both
        /// Minimum and Maximum return the first argument.
        /// </summary>
        public class ValueComparer<T> where T : new()
        {
            public ValueComparer() { }

            /// <summary>
            /// Stores the pair that the parameterless Maximum and Minimum compare.
            /// </summary>
            public ValueComparer(T a, T b)
            {
                A = a;
                B = b;
            }

            public T Maximum()
            {
                // For example, with A 5 and B 5 the tie returns A, and with A 3 and B 7 the result
                // is B.
                if (IsBiggerThan(A, B) || IsEqualTo(A, B)) return A;
                return B;
            }

            /// <summary>
            /// Overwrites A and B with the arguments, so a later parameterless call compares this
            /// pair.
            /// </summary>
            public T Maximum(T a, T b)
            {
                A = a;
                B = b;
                if (IsBiggerThan(A, B) || IsEqualTo(A, B)) return A;
                return B;
            }

            public T Minimum()
            {
                if (IsLessThan(A, B) || IsEqualTo(A, B)) return A;
                return B;
            }

            /// <summary>
            /// Overwrites A and B like Maximum(a, b); Minimum(3, 7) returns 3.
            /// </summary>
            public T Minimum(T a, T b)
            {
                A = a;
                B = b;
                if (IsLessThan(A, B) || IsEqualTo(A, B)) return A;
                return B;
            }

            public T A { get; set; }
            public T B { get; set; }

            /// <summary>
            /// Tests for the exact results 1, 0 and -1, so each helper below matches only a
            /// comparer result equal to that number.
            /// </summary>
            private bool Compare(T a, T b, int res)
            {
                return Comparer<T>.Default.Compare(a, b) == res;
            }

            private bool IsBiggerThan(T a, T b)
            {
                return Compare(a, b, 1);
            }

            private bool IsEqualTo(T a, T b)
            {
                return Compare(a, b, 0);
            }

            private bool IsLessThan(T a, T b)
            {
                return Compare(a, b, -1);
            }
        }

        /// <summary>
        /// Same effect as CleanUp: a new, empty FilterAttributes replaces the accumulated
        /// catalogue.
        /// </summary>
        public void Reset()
        {
            Filters = new FilterAttributes();
        }

        public void Sync()
        {
        }
    }
}
